/*
 * An object showing a sprite that can be replaced, as ImageState does.
 */
namespace Eldenex.Drawing
{
	public interface ISpriteObject
	{
		Sprite Sprite { get; set; }
	}
}
