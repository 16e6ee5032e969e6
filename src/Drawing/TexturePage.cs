/*
 * Owns a Direct3D texture together with its pixel size, and releases it once, through either an
 * explicit Dispose or the finalizer.
 */
using System;
using System.Drawing;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

namespace Eldenex.Drawing
{
	public class TexturePage : IDisposable
	{
		private Texture _texture = null;
		private Size _textureSize;
		public bool _disposed = false;
		
		public Texture Texture { get { return _texture; } }
		public System.Drawing.Size Size { get { return _textureSize; } }
		
		public TexturePage(Texture texture, System.Drawing.Size size)
		{
			_texture = texture;
			_textureSize = size;
		}

		/// <summary>
		/// dispose the texture
		/// </summary>
		~TexturePage()
		{
			this.Dispose();
		}

		/// <summary>
		/// implementation for IDisposable
		/// </summary>
		public void Dispose()
		{
			// The flag makes repeated calls harmless; after the first call, SuppressFinalize stops
			// the finalizer from disposing again.
			if (_disposed == false) {
				_texture.Dispose();
				_disposed = true;
				System.GC.SuppressFinalize(this);
			}
		}
	}
}
