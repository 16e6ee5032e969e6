/*
 * Which dimension ScaleToEntityAction matches to its target.
 */
namespace Eldenex.Drawing.SceneManagement.States
{
	public enum ScaleType
	{
		Width = 0,
		Height = 1
	}
}
