/*
 * An interpolated channel for colours that blends keyed values per channel through
 * DrawingTools.BlendColors, which truncates each channel.
 */
using System.Drawing;

namespace Eldenex.Drawing.Animation
{
    public class ColorChannel : InterpolatedChannel<Color>
    {
        protected override Color Lerp(Color v1, Color v2, float t)
        {
            return DrawingTools.BlendColors(v1, v2, t);
        }
    }
}
