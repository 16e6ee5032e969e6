/*
 * The extent of a box along X, Y and Z.
 */
namespace Eldenex.Drawing
{
	public struct Size3
	{
		public float Width;
		public float Height;
		public float Depth;

		public Size3(float width, float height, float depth)
		{
			Width = width;
			Height = height;
			Depth = depth;
		}
	}
}
