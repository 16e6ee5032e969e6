/*
 * Where one image of the texture manifest lives: its page, its rectangle on that page, its full
 * size and the offset of the stored part within it.
 */
using System.Drawing;
using System.IO;

namespace Eldenex.Drawing
{
	public class ImageInfo
	{
		public int Page { get; private set; }
		public Rectangle ImageLocation { get; private set; }
		public Size ImageSize { get; private set; }
		public Point TextureOffset { get; private set; }

		/// <summary>
		/// Reads Int32s: the page index, the location's X, Y, Width and Height, the size's Width
		/// and Height, then the offset's X and Y.
		/// </summary>
		public ImageInfo(BinaryReader reader)
		{
			Page = reader.ReadInt32();
			ImageLocation = new Rectangle(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
			ImageSize = new Size(reader.ReadInt32(), reader.ReadInt32());
			TextureOffset = new Point(reader.ReadInt32(), reader.ReadInt32());
		}
	}
}
