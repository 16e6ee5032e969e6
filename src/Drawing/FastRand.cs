/*
 * A small linear congruential generator: the same seed always gives the same sequence, so
 * particles seeded once draw the same values every frame.
 */
namespace Eldenex.Drawing
{
	public class FastRand
	{
		private uint _state;

		public FastRand(int seed)
		{
			_state = (uint)seed;
		}

		/// <summary>
		/// A value from 0 up to, but not including, 1.
		/// </summary>
		public float GetNextValue()
		{
			_state = _state * 214013 + 2531011;
			return ((_state >> 16) & 0x7FFF) / 32768f;
		}

		/// <summary>
		/// A whole number from min up to, but not including, max.
		/// </summary>
		public int GetNextValue(int min, int max)
		{
			return min + (int)(GetNextValue() * (max - min));
		}

		public float GetNextValue(float min, float max)
		{
			return min + GetNextValue() * (max - min);
		}
	}
}
