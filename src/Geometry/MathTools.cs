/*
 * Small numeric helpers.
 */
namespace Eldenex.Geometry
{
	public static class MathTools
	{
		/// <summary>
		/// The smallest power of two at or above n, e.g. 300 gives 512 and 256 gives 256.
		/// </summary>
		public static int NextPowerOfTwo(int n)
		{
			int p = 1;
			while (p < n)
				p <<= 1;
			return p;
		}
	}
}
