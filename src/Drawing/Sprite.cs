/*
 * Draws one image region from a shared texture page and answers pixel-accurate hit tests on it.
 * Each image has a full frame (_imageSize), of which only a visible sub-rectangle (_imageLocation)
 * holds pixels; those pixels sit on the page starting at _textureOffset. Draw clips a source
 * rectangle to that visible region, places and optionally mirrors a scaled quad, and converts the
 * clipped region into normalized texture coordinates. HitTest fills an alpha map from the locked
 * texture on first use and caches it together with a tight bounding box.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Eldenex.Drawing
{
	public class Sprite : TextureElement
	{
		private Size _imageSize;

		private Size _visibleSize;

		//hit testing stuff
		byte[] _hitMap;
		/// <summary>
		/// _hitMap holds one alpha byte per visible pixel, _imageLocation.Width bytes per row.
		/// _hitBound, relative to the visible region, encloses every nonzero byte, or is
		/// Rectangle.Empty if there are none.
		/// </summary>
		Rectangle _hitBound;

		private string _name;



		#region Properties
		public Size VisibleSize
		{
			get
			{
				return _visibleSize;
			}
		}

		public int ImageX
		{
			get
			{
				return _imageLocation.X;
			}
		}

		public int ImageY
		{
			get
			{
				return _imageLocation.Y;
			}
		}

		public Size ImageSize
		{
			get
			{
				return _imageSize;
			}
		}
		#endregion


		#region Constructors
		public Sprite(TexturePage page, ImageInfo info, string strName)
		{
			_texture = page;

			_imageLocation = info.ImageLocation;
			_imageSize = info.ImageSize;
			_visibleSize = new Size(_imageLocation.Width, _imageLocation.Height);
			_textureOffset = info.TextureOffset;

			_name = strName;
		}


		public Sprite(TexturePage page, Rectangle loc, Size imageSize, Point offset, string strName)
		{
			_texture = page;

			_imageLocation = loc;
			_imageSize = imageSize;
			_visibleSize = new Size(_imageLocation.Width, _imageLocation.Height);
			_textureOffset = offset;

			_name = strName;
		}
		#endregion

		public override string ToString()
		{
			return _name;
		}

		public void Draw(Renderer renderer, Matrix mat, Color color, bool mirrorHorizontal, bool mirrorVertical)
		{
			Draw(renderer, mat, color, mirrorHorizontal, mirrorVertical, 
				new Rectangle(0, 0, _imageSize.Width, _imageSize.Height));
		}

		public void Draw(Renderer renderer, Matrix mat, Color color, bool mirrorHorizontal, 
				bool mirrorVertical, Rectangle sourceRect)
		{
			//check for totally outside rect
			if(sourceRect.Right < _imageLocation.Left ||
				sourceRect.Bottom < _imageLocation.Top ||
				sourceRect.Left > _imageLocation.Right ||
				sourceRect.Top > _imageLocation.Bottom)
				return;

			// offx and offy are how far the source starts before the visible region, otherwise 0.
			// Example: a 64x64 frame, visible region (10,5,40,50) and the default
			// source: ssx = -10, so w = 54 and offx = 10, then the right clip cuts w to 40;
			// likewise h ends at 50 and offy at 5, giving a 40x50 quad at (10,5).
			int offx = _imageLocation.Left;
			int offy = _imageLocation.Top;
			int ssx = sourceRect.Left - offx;
			int w = sourceRect.Width;
			int ssy = sourceRect.Top - offy;
			int h = sourceRect.Height;

			//fix sourceRect if it's out of bounds
			if(ssx < 0)
			{
				offx = -ssx;
				w += ssx;
				ssx = 0;
			}
			else
				offx = 0;

			if(ssy < 0)
			{
				offy = -ssy;
				h += ssy;
				ssy = 0;
			}
			else
				offy = 0;

			if(ssx + w > _imageLocation.Width)
				w += _imageLocation.Width - (ssx + w);

			if(ssy + h > _imageLocation.Height)
				h += _imageLocation.Height - (ssy + h);


			//build and fill vertex information
			Matrix smat = Matrix.Multiply(Matrix.Scaling(w, h, 1),
				Matrix.Translation(offx, offy, 0));

			// Scaling by -1 and then translating by the frame width maps x to Width - x, mirroring
			// within the full frame; a region spanning 10..50 in a 64-wide frame lands at 14..54.
			if(mirrorHorizontal)
			{
				smat = Matrix.Multiply(smat, Matrix.Scaling(-1, 1, 1));
				smat = Matrix.Multiply(smat, Matrix.Translation(_imageSize.Width, 0, 0));
			}

			if(mirrorVertical)
			{
				smat = Matrix.Multiply(smat, Matrix.Scaling(1, -1, 1));
				smat = Matrix.Multiply(smat, Matrix.Translation(0, _imageSize.Height, 0));
			}


			//Transformations must be in this order, this places the sprite where we want
			//it to go and then moves the rendering since the directx sprite implementation
			//is offset by a half pixel x and y.
			Matrix tmat = smat * mat;
			tmat *= Matrix.Translation(-0.5f, -0.5f, 0);


			//get and set texture rect
			RectangleF texRect = new RectangleF(
				(float)(ssx + _textureOffset.X) / _texture.Size.Width,
				(float)(ssy + _textureOffset.Y) / _texture.Size.Height,
				(float)w / _texture.Size.Width,
				(float)h / _texture.Size.Height);

			//draw the sprite
			renderer.DrawTexturedSprite(_texture.Texture, tmat, color, texRect);
		}



		#region hit testing
		public bool HitTest(Point localPoint)
		{
			return HitTest(localPoint, false);
		}

		/// <summary>
		/// localPoint is in frame coordinates. The hit map is built for any point inside the frame,
		/// but points outside the visible region or the alpha bound still return false; with
		/// onlycheckbound the bound test decides. An empty _hitBound has Right and Bottom of zero,
		/// so a fully transparent sprite never hits.
		/// </summary>
		public bool HitTest(Point localPoint, bool onlycheckbound)
		{
			Point localPos = localPoint;

			Rectangle localRect = new Rectangle(0, 0, _imageSize.Width, _imageSize.Height);
			if(localRect.Contains(localPos))
			{
				if(_hitMap == null)
					BuildHitMap();

				//get rect relative to hit map bounds
				if(localPoint.X < _imageLocation.Left ||
					localPoint.X >= _imageLocation.Right ||
					localPoint.Y < _imageLocation.Top ||
					localPoint.Y >= _imageLocation.Bottom)
					return false;

				//check outer bounds quickly
				if(localPoint.X - _imageLocation.Left < _hitBound.Left ||
					localPoint.X - _imageLocation.Left >= _hitBound.Right ||
					localPoint.Y - _imageLocation.Top < _hitBound.Top ||
					localPoint.Y - _imageLocation.Top >= _hitBound.Bottom)
					return false;

				if(onlycheckbound)
					return true;

				//check exact hit map test
				return (_hitMap[(localPos.Y - _imageLocation.Top) * _imageLocation.Width +
					(localPos.X - _imageLocation.Left)] != 0);
			}
			
			return false;
		}

		/// <summary>
		/// Locks the sprite's region of texture level 0 read-only and keeps the top byte of each
		/// 32-bit pixel as alpha. Rows advance by the returned pitch, since a row can be longer
		/// than Width * 4 bytes. Example: nonzero alpha at x 3..7 and y 2..4 gives _hitBound (3, 2,
		/// 5, 3).
		/// </summary>
		private unsafe void BuildHitMap()
		{
			//create hit map byte array
			_hitMap = new byte[_imageLocation.Width * _imageLocation.Height];


			//lock texture bits
			int pitch;
			Rectangle location = new Rectangle(
				new Point(_textureOffset.X, _textureOffset.Y), 
				_imageLocation.Size);
			
			GraphicsStream str = _texture.Texture.LockRectangle(0, location, LockFlags.ReadOnly, out pitch);

			//do size tests, store in hit map
			int left = int.MaxValue;
			int right = int.MinValue;
			int top = int.MaxValue;
			int bottom = int.MinValue;
			bool hit = false;

			int width = _imageLocation.Width;	//precache to make for loop faster

			byte* spriteStart = (byte*)str.InternalDataPointer;

			//BE AWARE!  THIS CODE IS NOT PIXEL FORMAT PORTABLE!!!!
			for(int y = 0; y < _imageLocation.Height; ++y)
			{
				//get row pointer
				uint* row = (uint*)(spriteStart + pitch * y);

				int hitMapIndex = width * y;

				//populate and test
				for(int x = 0; x < width; x++)
				{
					_hitMap[hitMapIndex + x] = (byte)
						((row[x] & 0xFF000000) >> 24);

					if(_hitMap[hitMapIndex + x] != 0)
					{
						hit = true;

						if(x < left)
							left = x;

						if(x > right)
							right = x;

						if(y < top)
							top = y;

						if(y > bottom)
							bottom = y;
					}
				}
			} //for y

			if(hit)
				_hitBound = new Rectangle(left, top, right - left + 1, bottom - top + 1);
			else
				_hitBound = Rectangle.Empty;
			
			_texture.Texture.UnlockRectangle(0);
		}
		#endregion
	}
}
