/*
 * Stand-in for Managed Direct3D's resources: Texture, Surface, VertexBuffer and SurfaceLoader.
 * Written from what the Eldenex sources call. A texture keeps its 32-bit pixels in memory (one
 * level, rows of Width * 4 bytes), a surface is a view onto such pixels, and a vertex buffer keeps
 * the bytes written to it. Dispose marks the managed object disposed; the memory goes with the
 * last reference, as a device keeps its own reference to a bound target.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.DirectX.Direct3D
{
	public class Surface : IDisposable
	{
		internal readonly NativeMemory Memory;
		internal readonly int Width;
		internal readonly int Height;

		internal Surface(NativeMemory memory, int width, int height)
		{
			Memory = memory;
			Width = width;
			Height = height;
		}

		public bool Disposed { get; private set; }

		/// <summary>
		/// A bitmap over the surface's own pixels (not a copy). GDI+ reads them as they are, but
		/// draws straight into them only when told they are premultiplied by alpha (the same for
		/// opaque and fully clear pixels), so a bitmap for drawing says so.
		/// </summary>
		internal Bitmap GetBitmap(bool forDrawing)
		{
			return new Bitmap(Width, Height, Width * 4,
				forDrawing ? PixelFormat.Format32bppPArgb : PixelFormat.Format32bppArgb, Memory.Pointer);
		}

		/// <summary>
		/// GDI+ drawing straight onto the surface's pixels. The bitmap is kept with the pixels, so
		/// it lives as long as the Graphics drawing through it.
		/// </summary>
		public Graphics GetGraphics()
		{
			if (Memory.Bitmap == null)
			{
				Memory.Bitmap = GetBitmap(true);
			}
			return Graphics.FromImage((Bitmap)Memory.Bitmap);
		}

		public void Dispose()
		{
			Disposed = true;
		}
	}

	public class Texture : IDisposable
	{
		readonly NativeMemory _pixels;
		readonly int _width;
		readonly int _height;

		/// <summary>
		/// Only level 0 is kept; every format the callers use is 32 bits a pixel.
		/// </summary>
		public Texture(Device device, int width, int height, int numLevels, Usage usage, Format format, Pool pool)
		{
			_width = width;
			_height = height;
			_pixels = new NativeMemory(width * height * 4);
		}

		public bool Disposed { get; private set; }

		public Surface GetSurfaceLevel(int level)
		{
			return new Surface(_pixels, _width, _height);
		}

		/// <summary>
		/// The stream starts at the rectangle's top-left pixel; rows are pitch bytes apart.
		/// </summary>
		public GraphicsStream LockRectangle(int level, Rectangle rect, LockFlags flags, out int pitch)
		{
			pitch = _width * 4;
			if (rect.Left < 0 || rect.Top < 0 || rect.Right > _width || rect.Bottom > _height)
			{
				throw new InvalidCallException("The rectangle lies outside the texture");
			}
			int length = rect.Height == 0 ? 0 : (rect.Height - 1) * pitch + rect.Width * 4;
			return new GraphicsStream(_pixels, rect.Top * pitch + rect.Left * 4, length, (flags & LockFlags.ReadOnly) != 0);
		}

		public void UnlockRectangle(int level)
		{
		}

		public void Dispose()
		{
			Disposed = true;
		}
	}

	public class VertexBuffer : IDisposable
	{
		readonly NativeMemory _data;

#pragma warning disable 67
		/// <summary>
		/// Raised when a device re-creates its default-pool resources, which the stand-in never
		/// has to do.
		/// </summary>
		public event EventHandler Created;
#pragma warning restore 67

		public VertexBuffer(Type vertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
		{
			_data = new NativeMemory(numVerts * Marshal.SizeOf(vertexType));
		}

		public bool Disposed { get; private set; }

		/// <summary>
		/// A size of 0 locks from the offset to the end of the buffer.
		/// </summary>
		public GraphicsStream Lock(int offsetToLock, int sizeToLock, LockFlags flags)
		{
			int length = sizeToLock == 0 ? _data.Size - offsetToLock : sizeToLock;
			return new GraphicsStream(_data, offsetToLock, length, (flags & LockFlags.ReadOnly) != 0);
		}

		public void Unlock()
		{
		}

		public void Dispose()
		{
			Disposed = true;
		}
	}

	public static class SurfaceLoader
	{
		public static GraphicsStream SaveToStream(ImageFileFormat format, Surface surface)
		{
			byte[] bytes;
			using (Bitmap bitmap = surface.GetBitmap(false))
			using (MemoryStream stream = new MemoryStream())
			{
				bitmap.Save(stream, ImageFormat.Bmp);
				bytes = stream.ToArray();
			}
			NativeMemory memory = new NativeMemory(bytes.Length);
			Marshal.Copy(bytes, 0, memory.Pointer, bytes.Length);
			return new GraphicsStream(memory, 0, bytes.Length, true);
		}

		/// <summary>
		/// Copies sourceRect of source scaled into destRect of dest. Colour keying is not done: the
		/// callers pass a colorKey of 0, which turns it off.
		/// </summary>
		public static void FromSurface(Surface dest, Rectangle destRect, Surface source, Rectangle sourceRect,
			Filter filter, int colorKey)
		{
			using (Bitmap from = source.GetBitmap(false))
			using (Bitmap to = dest.GetBitmap(true))
			using (Graphics g = Graphics.FromImage(to))
			{
				g.CompositingMode = CompositingMode.SourceCopy;
				g.InterpolationMode = InterpolationMode.Bilinear;
				g.DrawImage(from, destRect, sourceRect, GraphicsUnit.Pixel);
			}
		}
	}
}
