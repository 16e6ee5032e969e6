/*
 * Picks one sprite from an ordered array according to how far a time lies into a fixed total time.
 */
using System;

namespace Eldenex.Drawing
{
    /// <summary>
    /// A Series of sprites that flip over time, to animate motion.
    /// </summary>
    public class FlipBook
    {
        private Sprite[] _sprites;
        private TimeSpan _totalTime;

        public TimeSpan TotalTime
        {
            get { return _totalTime; }
            set { _totalTime = value; }
        }

        public FlipBook(Sprite[] sprites, TimeSpan totalTime)
        {
            _sprites = sprites;
            _totalTime = totalTime;
        }

        public Sprite GetSprite(TimeSpan time)
        {
            // With 4 sprites and a 1 s total, a time of 0.6 s gives 0.6 * 4 = 2.4, which is index
            // 2. Times at or past the total are clamped to the last sprite.
            float zeroToOne = (float)(time.TotalSeconds / _totalTime.TotalSeconds);
            int index = (int) (zeroToOne * _sprites.Length);
            if (index >= _sprites.Length)
                index = _sprites.Length - 1;
            return _sprites[index];
        }

        public static FlipBook Reverse(FlipBook book)
        {
            // The array is cloned before it is reversed, so the original book keeps its order
            // while both books share the same sprites.
            Sprite[] rev = (Sprite[])book._sprites.Clone();
			System.Array.Reverse(rev);
            return new FlipBook(rev, book._totalTime);
        }
    }
}
