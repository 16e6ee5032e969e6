/*
 * Interpolates float keys linearly.
 */
namespace Eldenex.Drawing.Animation
{
	/// <summary>
	/// Linear float blending: a t of 0.25 from 2 to 6 gives 3.
	/// </summary>
	public class FloatChannel : InterpolatedChannel<float>
	{
		protected override float Lerp(float v1, float v2, float t)
		{
			return v1 + (v2 - v1) * t;
		}
	}
}
