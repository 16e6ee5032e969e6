/*
 * How Polygon2DEntity combines its fill and outline colors with the entity color.
 */
namespace Eldenex.Drawing
{
	public enum BlendModes
	{
		Override,
		Modulate,
		ModulateAlphaOverrideColor,
		ModulateColorOverrideAlpha
	}
}
