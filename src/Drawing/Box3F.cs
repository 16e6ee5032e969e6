/*
 * An axis-aligned box given by its minimum corner and its size along each axis.
 */
using Microsoft.DirectX;

namespace Eldenex.Drawing
{
	public struct Box3F
	{
		public static readonly Box3F Empty = new Box3F();

		private float _x, _y, _z;
		private float _width, _height, _depth;

		public Box3F(float x, float y, float z, float width, float height, float depth)
		{
			_x = x;
			_y = y;
			_z = z;
			_width = width;
			_height = height;
			_depth = depth;
		}

		public Box3F(Vector3 position, Vector3 size)
			: this(position.X, position.Y, position.Z, size.X, size.Y, size.Z)
		{
		}

		public float Left { get { return _x; } }
		public float Top { get { return _y; } }
		public float Bottom { get { return _y + _height; } }
		/// <summary>
		/// The far side along Z, the minimum Z plus the depth.
		/// </summary>
		public float Back { get { return _z + _depth; } }
		public float Width { get { return _width; } }
		public float Height { get { return _height; } }

		public Vector3 Center
		{
			get { return new Vector3(_x + _width / 2, _y + _height / 2, _z + _depth / 2); }
		}

		public Size3 Size
		{
			get { return new Size3(_width, _height, _depth); }
		}
	}
}
