/*
 * Describes a rectangular region of a texture page and turns it into normalized texture
 * coordinates by dividing by the page's pixel size.
 */
using System.Drawing;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

namespace Eldenex.Drawing
{
	/// <summary>
	/// Represents a texture attached to a region in tiled texture space.  The 
	/// unit length of this space is the texture width.  The entire texture 
	/// takes up a value 1 by the aspect ratio.
	/// </summary>
	public class TextureElement
	{
		protected TexturePage _texture = null;
		protected Rectangle _imageLocation;
		protected Point _textureOffset;
		
		public TexturePage TexturePage { get { return _texture; } }
		public Rectangle TextureLocation { get { return _imageLocation; } }
		
		/// <summary>
		/// Gets the rectangle that covers the portion of the texture that 
		/// this texture element covers.  The unit length in this space is 
		/// the texture width.  The entire texture takes up a value 1 by the 
		/// aspect ratio.
		/// </summary>
		public RectangleF UVSpace { 
			get {
				// Each value is divided by the page size on its own axis, and the origin is
				// shifted back half a texel. The origin comes from _textureOffset, not from the
				// corner of the location rectangle. Offset (0,0) with a 32x16 region on a 256x128
				// page gives (-0.5/256, -0.5/128, 0.125, 0.125).
				RectangleF result = new RectangleF(
					(_textureOffset.X - .5f) / _texture.Size.Width, 
					(_textureOffset.Y - .5f) / _texture.Size.Height,
					((float) _imageLocation.Width)  / _texture.Size.Width, 
					((float) _imageLocation.Height) / _texture.Size.Height
				);

				return result;
			}
		}
		
		public TextureElement() {}
		/// <summary>
		/// The location is measured in page pixels, since UVSpace divides it by the page size; its
		/// corner is the element's offset on the page.
		/// </summary>
		public TextureElement(TexturePage Texture, Rectangle location)
		{
			_texture  = Texture;
			_imageLocation = location;
			_textureOffset = location.Location;
		}
	}
}
