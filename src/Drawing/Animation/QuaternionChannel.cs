/*
 * Interpolates rotation keys by spherical interpolation between quaternions instead of blending
 * components.
 */
using Microsoft.DirectX;

namespace Eldenex.Drawing.Animation
{
	public class QuaternionChannel : InterpolatedChannel<Quaternion>
	{
		protected override Quaternion Lerp(Quaternion v1, Quaternion v2, float t)
		{
			return Quaternion.Slerp(v1, v2, t);
		}
	}
}
