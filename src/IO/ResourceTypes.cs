/*
 * The kinds of resource ResourceManager caches; with the path they make up a ResourceID.
 */
namespace Eldenex.IO
{
	public enum ResourceTypes
	{
		WordHelpDB,
		SoundBank,
		TextBank,
		Sound,
		Font,
		TexturePage,
		Sprite,
		AmpChannel,
		ModelAnimation
	}
}
