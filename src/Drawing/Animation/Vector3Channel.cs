/*
 * Interpolates 3D vector keys linearly, component by component; the channel can start empty or
 * from an initial key array.
 */
using Microsoft.DirectX;

namespace Eldenex.Drawing.Animation
{
	public class Vector3Channel : InterpolatedChannel<Vector3>
	{
		protected override Vector3 Lerp(Vector3 v1, Vector3 v2, float t) {
			return Vector3.Lerp(v1, v2, t);
		}
		
		public Vector3Channel() : base()
		{
		}
		
		public Vector3Channel(Key[] keys) : base(keys) {}
	}
}
