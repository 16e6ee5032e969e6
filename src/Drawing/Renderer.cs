/*
 * Queues 2D sprites, filled rectangles and lines during a frame, then at the end of the frame
 * sorts and batches them into Direct3D draw calls. The device and its two dynamic vertex buffers
 * are built from a Windows Forms control. After BeginScene registers the solid draw mode at index
 * 0, each Draw call turns its input into Primative records that hold a draw-mode index and a
 * depth. EndScene splits the records into opaque and blended groups. Opaque records are grouped by
 * mode and blended ones are drawn back to front, and then the per-frame lists are cleared. Device
 * loss, window/full-screen switching, render-target changes and texture uploads all release and
 * rebuild the same shared device resources.
 */
using System;
using Eldenex.Geometry;
using Eldenex.IO;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using T=Microsoft.DirectX.Direct3D;
using Eldenex.Drawing.Drawing2D;
using Eldenex.Runtime.InteropServices.Win32;

namespace Eldenex.Drawing
{
	/// <summary>
	/// Owns one Direct3D device for one control, and the per-frame queues and draw-mode tables that
	/// are filled between BeginScene and EndScene.
	/// </summary>
	public class Renderer
	{

		/// <summary>
		/// These bounds are the near and far planes of every orthographic projection built here, so
		/// depths from -32768 to 32767 map onto the 0 to 1 depth-buffer range; values outside are
		/// clipped.
		/// </summary>
		const float _MinDepth= -32768f;
		const float _MaxDepth =  32767f;
		public delegate void Callback();
		public const float MinDepthUnit = 0.01f;
		
		/// <summary>
		/// MaxPolyCount is in triangles, so the polygon buffer holds 4096 * 3 = 12288 vertices; the
		/// point buffer holds MaxPointCount vertices, which is exactly MaxLineCount * 2, so one
		/// full batch of 2048 lines fills it.
		/// </summary>
		const int MaxPolyCount = 4096;
		const int MaxPointCount = 4096;
		const int MaxLineCount = 2048;

		/// <summary>
		/// Controls depth testing and depth writes, and SetRenderState also uses it to switch the
		/// alpha test on.
		/// </summary>
		const bool UseZBuffering = true;


		/// <summary>
		/// Invoked at the end of DeviceLost so callers can release their own default-pool
		/// resources, such as textures from CreateOffsceenSurface, before the device is reset.
		/// </summary>
		public Callback RegisteredDeviceLost = null;
		
		/// <summary>
		/// A list of primative arrays which get drawn when show is called
		/// </summary>
		List<Primative> _drawList = new List<Primative>();
		
		/// <summary>
		/// Represents a primative. Which is a generic collection of verts_stored
		/// along with modes it is to be drawn in
		/// </summary>
		abstract class Primative
		{
			/// <summary>
			/// Index into _drawModes. It is only valid for the current frame, because DoDrawLists
			/// clears the mode table after drawing.
			/// </summary>
			public int DrawModeID;
			/// <summary>
			/// ObjectDepth - how deep in the Z-Buffer we place an item
			/// compared to other items. 
			/// </summary>
			public float Depth;
			/// <summary>
			/// indicates if any part of this primative requires alpha blending
			/// this is essentially only true for colored primatives where
			/// color.a is not 255
			/// </summary>
			public bool HasAlpha = true;
			/// <summary>
			/// Depth is not set here; each subclass sets it from its vertices' Z after this base
			/// constructor runs.
			/// </summary>
			public Primative(int drawModeID, bool hasAlpha)
			{
				DrawModeID = drawModeID;
				HasAlpha = hasAlpha;
			}
			public override string ToString()
			{
				return (Depth.ToString("F010"));
			}
		}
		
		/// <summary>
		/// One queued triangle whose three vertices are copied by value. Depth is their mean Z, so
		/// Z values of 1, 2 and 6 give a depth of 3.
		/// </summary>
		class TriangleP : Primative
		{
			public CustomVertex.PositionColoredTextured A;
			public CustomVertex.PositionColoredTextured B;
			public CustomVertex.PositionColoredTextured C;
			public TriangleP(int drawModeID, CustomVertex.PositionColoredTextured a, CustomVertex.PositionColoredTextured b, CustomVertex.PositionColoredTextured c,
				bool hasAlpha)
				: base(drawModeID, hasAlpha)
			{
				A = a;
				B = b;
				C = c;
				Depth = (A.Z + B.Z + C.Z)/3f;
			}
			public override int GetHashCode()
			{
				return (A.GetHashCode() ^ B.GetHashCode() ^ C.GetHashCode());
			}
		}

		/// <summary>
		/// One queued line segment. Its depth is the midpoint Z of its two ends.
		/// </summary>
		class LineP : Primative
		{
			public CustomVertex.PositionColored Start;
			public CustomVertex.PositionColored End;
			public LineP(int drawModeID, CustomVertex.PositionColored start, CustomVertex.PositionColored end, bool hasAlpha)
				: base(drawModeID, hasAlpha)
			{
				Start = start;
				End = end;
				Depth = (Start.Z + End.Z) * 0.5f;
			}
		}

		class PointP : Primative
		{
			public CustomVertex.PositionColored Vert;
			public PointP(int drawModeID, CustomVertex.PositionColored vert, bool hasAlpha)
				: base(drawModeID, hasAlpha)
			{
				Vert = vert;
				Depth = Vert.Z;
			}

		}
		
		
		/// <summary>
		/// Texture-stage setup that DrawTriangles and DrawLines apply before each batch. The base
		/// DrawModeID of a batch selects which subclass runs.
		/// </summary>
		abstract class DrawMode
		{
			public abstract void Setup(Device device);
		}

		class SolidPolyMode : DrawMode
		{
			public SolidPolyMode()
			{}
			
			/// <summary>
			/// Output color and alpha come from the vertex diffuse color alone, so any texture
			/// still bound on stage 0 from an earlier batch is ignored.
			/// </summary>
			public override void Setup(Device device)
			{
				device.TextureState[0].ColorOperation = TextureOperation.SelectArg1;
				device.TextureState[0].ColorArgument1 = TextureArgument.Diffuse;
				device.TextureState[0].AlphaOperation = TextureOperation.SelectArg1;
				device.TextureState[0].AlphaArgument1 = TextureArgument.Diffuse;
			}
		}

		class TexturedPolyMode : DrawMode
		{
			public Texture Texture { set; get; }

			public TexturedPolyMode(Texture texture)
			{
				this.Texture = texture;
			}

			/// <summary>
			/// Multiplies texture color and alpha by the vertex diffuse color, so a white opaque
			/// vertex color shows the texture unchanged, and binds this mode's texture to stage 0.
			/// </summary>
			public override void Setup(Device device)
			{
				device.TextureState[0].ColorOperation = TextureOperation.Modulate;
				device.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
				device.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
				device.TextureState[0].AlphaOperation = TextureOperation.Modulate;
				device.TextureState[0].AlphaArgument1 = TextureArgument.TextureColor;
				device.TextureState[0].AlphaArgument2 = TextureArgument.Diffuse;
				device.SetTexture(0, this.Texture);

			}
		}

		List<DrawMode> _drawModes = new List<DrawMode>();
		Dictionary<Texture, int> _texturedDrawModeLookup = new Dictionary<Texture, int>();
		/// <summary>
		/// Returns the draw-mode index for a texture for the current frame. A null texture maps to
		/// 0, the solid mode that BeginScene adds first, so calls must come after BeginScene. The
		/// first distinct texture in a frame gets index 1 and the next gets 2, and a repeated
		/// texture reuses its index.
		/// </summary>
		int GetTexturedPolyMode(Texture t)
		{
			if (t == null)
			{
				return (0);
			}
			else
			{
				int mode;
				if (!_texturedDrawModeLookup.TryGetValue(t, out mode))
				{
					TexturedPolyMode tpm = new TexturedPolyMode(t);
					_drawModes.Add(tpm);
					mode = _drawModes.Count - 1;
					_texturedDrawModeLookup[t] = mode;
				}
				return (mode);
			}
		}
				
		public float MinZ
		{
			get{return(_MinDepth);}
		}

		public float MaxZ
		{
			get{return(_MaxDepth);}
		}
		
		Device _device;
		VertexBuffer _polygonVertexBuffer;
		VertexBuffer _pointVertexBuffer;
		T.Caps _caps;
		Size _texturePageSize;
		Control _owner;
		bool _deviceLost = false;
		PresentParameters _presentParams;
		bool _windowed = true;
		Surface _orginalRenderTarget = null;
		Matrix _projection;
		FormBorderStyle _oldStyle = FormBorderStyle.Sizable;

		/// <summary>
		/// Assigning a value different from the current state runs ToggleFullScreen, which resets
		/// the device; assigning the same value does nothing.
		/// </summary>
		public bool Windowed
		{
			set
			{
				if (_windowed != value)
				{
					ToggleFullScreen();
				}
			}
			get
			{
				return(_windowed);
			}
		}
		
		bool _alphaBlendEnabled = true;
		
		/// <summary>
		/// Read by SetRenderState during BeginScene and by DoDrawLists during EndScene. A change in
		/// the middle of a frame therefore affects only how that frame's primitives are split.
		/// </summary>
		public bool AlphaBlendEnable
		{
			set
			{
				_alphaBlendEnabled = value;
			}
			get
			{
				return(_alphaBlendEnabled);
			}
		}
		
		/// <summary>
		/// Searches for the best way to make a Renderable surface suitable
		/// for this device
		/// </summary>
		/// <param name="s">The preferred dimensions</param>
		/// <returns>an adjusted value of 's' with legal dimensions</returns>
		Size AdjustTextureSize(Size s)
		{
			// apr is the longer side divided by the shorter. With a 300x100 or 100x300 request the
			// ratio is 3, and if that exceeds MaxTextureAspectRatio or the card needs square
			// textures, the smaller side is raised to give 300x300 before any power-of-two rounding.
			float apr = Math.Max(s.Width, s.Height) / (float)Math.Min(s.Width, s.Height);
			T.TextureCaps textureCaps = _caps.TextureCaps;
			//Many of the GeForce4 variants and the ATI Radeon 9700 are square only...
			bool squareOnly = textureCaps.SupportsSquareOnly;
			//G04 also has a max texture aspect ratio ... well later drivers anyway
			if (squareOnly ||
				(apr > this._caps.MaxTextureAspectRatio))
			{
				if (s.Width > s.Height)
					s.Height = s.Width;
				else
					s.Width = s.Height;
			}
			//G04 Only supports power of 2 too
			if (this._caps.TextureCaps.SupportsPower2)
			{
				s.Width = MathTools.NextPowerOfTwo(s.Width);
				s.Height = MathTools.NextPowerOfTwo(s.Height);
			}
			return (s);
		}
		
		/// <summary>
		/// The texture is a render target in the default pool, so it must be released through
		/// RegisteredDeviceLost before a reset. The returned page records the adjusted size, not
		/// the requested one.
		/// </summary>
		public TexturePage CreateOffsceenSurface(Size size)
		{
			Size newSize = AdjustTextureSize(size);
			Texture texture = new Texture(_device, newSize.Width, newSize.Height, 1,
				Usage.RenderTarget, Format.A8R8G8B8, Pool.Default);
			return (new TexturePage(texture, newSize));
		}

		
		/// <summary>
		/// Builds present parameters for the control's client area, creates the device on the
		/// control's parent, then creates the vertex buffers and records the back buffer as the
		/// original render target.
		/// </summary>
		public Renderer(System.Windows.Forms.Control control)
		{
			int adapter = 0;
			_owner = control;
			//Sometimes the GeForce MX requires the WaitForVSync flag to be set
			if (Manager.Adapters[adapter].Information.Description.Contains("GeForce4 MX"))
				_WaitForVSync = true;

			_caps = Manager.GetDeviceCaps(adapter, DeviceType.Hardware);
			// Creation fails unless the device supports textures at least 1024 wide and 512 high.
			if ((_caps.MaxTextureWidth < 1024) || (_caps.MaxTextureHeight < 512))
			{
				throw new Exception("Device cannot make large enough textures");
			}


			// Pages are 1024 wide and as tall as the hardware allows up to 1024; a
			// MaxTextureHeight of 512 gives 1024x512.
			_texturePageSize = new Size(1024, 1024 < _caps.MaxTextureHeight ? 1024 : _caps.MaxTextureHeight);

			_presentParams = new PresentParameters();
			_presentParams.BackBufferCount = 1;
			_presentParams.PresentationInterval = 
				_WaitForVSync ? 
				PresentInterval.One :
				PresentInterval.Immediate;
			_presentParams.EnableAutoDepthStencil = true;
			_presentParams.AutoDepthStencilFormat = DepthFormat.D24S8;
			_presentParams.SwapEffect = SwapEffect.Flip;
			// The back buffer uses adapter 0's current display format.
			DisplayMode mode = Manager.Adapters[0].CurrentDisplayMode;
			_presentParams.BackBufferFormat = mode.Format;
			if (_windowed)
			{
				_presentParams.Windowed = true;
				_presentParams.BackBufferWidth = control.ClientRectangle.Width;
				_presentParams.BackBufferHeight = control.ClientRectangle.Height;
				_presentParams.DeviceWindowHandle = control.Handle;
			}
			else
			{
				Form f = _owner.FindForm();
				_oldStyle = f.FormBorderStyle;
				f.FormBorderStyle = FormBorderStyle.None;
				_presentParams.Windowed = false;
				_presentParams.BackBufferWidth = 1024;
				_presentParams.BackBufferHeight = 768;
				_presentParams.DeviceWindowHandle = control.Parent.Handle;

				control.Parent.Size = new Size(1024, 768);
				control.Parent.Location = new Point(0, 0);
			}

			// The device's automatic lost/reset event wiring is switched off; this class calls
			// DeviceLost and DeviceReset itself around every Reset.
			T.Device.IsUsingEventHandlers = false;
			// FpuPreserve keeps Direct3D from lowering floating-point precision for the rest of
			// the process.
			this._device = new T.Device(adapter, DeviceType.Hardware,
				control.Parent, /* must create args from parent to allow full screen exclusive*/
				CreateFlags.SoftwareVertexProcessing |
				CreateFlags.FpuPreserve,
				_presentParams.Clone() as PresentParameters);
			this._device.DeviceResizing += new System.ComponentModel.CancelEventHandler(DeviceResizing);
			SetupDevice();
			if (!_windowed)
			{
				ConstrainMouse();
			}
		}

		/// <summary>
		/// Captures the mouse for the owner control and clips the cursor to its client area in
		/// screen coordinates. UnConstrainMouse undoes both.
		/// </summary>
		public void ConstrainMouse()
		{
			this._owner.Capture = true;
			Cursor.Clip = this._owner.RectangleToScreen(_owner.ClientRectangle);
		}

		public void UnConstrainMouse()
		{
			this._owner.Capture = false;
			Cursor.Clip = Rectangle.Empty;
		}



		/// <summary>
		/// Runs at construction and after every reset to recreate what DeviceLost released. Both
		/// vertex buffers are dynamic default-pool buffers, and their Created handlers fill them
		/// with empty data.
		/// </summary>
		void SetupDevice()
		{
			/// Point buffer
			_pointVertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionColored),
				MaxPointCount, _device, Usage.Dynamic, VertexFormats.Diffuse | VertexFormats.Position, Pool.Default);
			_pointVertexBuffer.Created += new EventHandler(PointBufferCreated);

			/// Poly Buffer
			_polygonVertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionColoredTextured),
				MaxPolyCount*3, _device, Usage.Dynamic, VertexFormats.Texture1 | VertexFormats.Position | VertexFormats.Diffuse, Pool.Default);
			_polygonVertexBuffer.Created += new EventHandler(PolyBufferCreated);

			/// Force viewport to the same size as the backbuffer
			Viewport vp = new Viewport();
			vp.Height = _presentParams.BackBufferHeight;
			vp.Width = _presentParams.BackBufferWidth;
			vp.X=0; 
			vp.Y=0;
			vp.MinZ = 0.0F; 
			vp.MaxZ = 1.0F;
			_device.Viewport = vp;
			// Releases the previously held back-buffer reference before taking a new one.
			// RestoreTarget later returns to this surface after drawing into a texture.
			if (_orginalRenderTarget != null)
			{
				_orginalRenderTarget.Dispose();
			}
			_orginalRenderTarget = _device.GetRenderTarget(0);

		}

		/// <summary>
		/// Sends later drawing to level 0 of the page's texture. The projection maps pixel
		/// coordinates with y pointing down, but BeginScene only applies it, so this call must come
		/// before BeginScene. Disposing the local surface releases only this reference; the device
		/// keeps its own reference to the bound target.
		/// </summary>
		public void SetTarget(TexturePage texture)
		{
			if (!texture.Texture.Disposed)
			{
				_projection = Matrix.OrthoOffCenterLH(
					0, texture.Size.Width, texture.Size.Height, 0, 
					_MinDepth, _MaxDepth);			

				Surface target = texture.Texture.GetSurfaceLevel(0);
				this._device.SetRenderTarget(0, target);
				target.Dispose();
			}			
		}

		/// <summary>
		/// Rebinds the saved back buffer and rebuilds the pixel projection for its size. Until this
		/// or SetTarget runs, _projection keeps its default value.
		/// </summary>
		public void RestoreTarget()
		{

			if ((_orginalRenderTarget != null) && (!_orginalRenderTarget.Disposed))
			{
				_projection = Matrix.OrthoOffCenterLH(
					0, _presentParams.BackBufferWidth, _presentParams.BackBufferHeight, 0,
					_MinDepth, _MaxDepth);

				this._device.SetRenderTarget(0, _orginalRenderTarget);
			}
		}


		/// <summary>
		/// Saves the back buffer as a BMP into a memory stream that the Bitmap keeps using for its
		/// lifetime. If anything fails, it returns a black 1024x768 bitmap instead.
		/// </summary>
		public Bitmap GetScreenShot()
		{
			try
			{

				Surface surface = _device.GetBackBuffer(0, 0, BackBufferType.Mono);
				GraphicsStream gs = SurfaceLoader.SaveToStream(ImageFileFormat.Bmp, surface);
				surface.Dispose();
				MemoryStream ms = new MemoryStream((int)gs.Length);
				StreamTools.CopyStream(ms, gs, gs.Length);
				ms.Position = 0;
				gs.Close();
				return ((Bitmap)Image.FromStream(ms));
			}
			catch
			{
				Bitmap bmp = new Bitmap(1024, 768, PixelFormat.Format24bppRgb);
				using (Graphics g = Graphics.FromImage(bmp))
				{
					g.Clear(Color.Black);
				}
				return (bmp);
			}
		}
		
		/// <summary>
		/// Loads an image file into a texture page and wraps the whole image as a sprite whose name
		/// is the path.
		/// </summary>
		public Sprite CreateSpriteFromScreenshot(string path)
		{
			Bitmap bmp = this.LoadBitmapFile(path);
			TexturePage tp = this.LoadTexturePage(bmp);
			Sprite res = new Sprite(tp, new Rectangle(0, 0, bmp.Width, bmp.Height), 
				new Size(bmp.Width, bmp.Height), new Point(0, 0), path);
			bmp.Dispose();
			return (res);
		}
		
		/// <summary>
		/// Scales the whole back buffer with linear filtering into the
		/// top-left spriteSize area of a new managed texture. The texture is sized by
		/// AdjustTextureSize, so it may be larger than the sprite rectangle.
		/// </summary>
		public Sprite GetScreenToSprite(Size spriteSize)
		{
			Size imageSize = this.AdjustTextureSize(spriteSize);

			try
			{

				//This approach throws trash back sometimes. I have no idea why.
				Surface surface = _device.GetBackBuffer(0, 0, BackBufferType.Mono);
				Texture spriteTexture = new Texture(_device, imageSize.Width, imageSize.Height,
					1, Usage.None, Format.A8R8G8B8, Pool.Managed);
				Surface spriteSurface = spriteTexture.GetSurfaceLevel(0);
				SurfaceLoader.FromSurface(spriteSurface, new Rectangle(0, 0, spriteSize.Width, spriteSize.Height),
					surface, new Rectangle(0, 0, _presentParams.BackBufferWidth, _presentParams.BackBufferHeight), Filter.Linear, 0);
				spriteSurface.Dispose();
				surface.Dispose();


				TexturePage newTexturePage = new TexturePage(spriteTexture, imageSize);
				Sprite newSprite = new Sprite(
						newTexturePage,
						new Rectangle(0, 0, spriteSize.Width, spriteSize.Height),
						new Size(spriteSize.Width, spriteSize.Height),
						new Point(0, 0),
						"ScreenShot");
				return (newSprite);
			}
			catch
			{
				// If the copy fails, the caller still gets a sprite of the requested size, filled
				// with black.
				Texture spriteTexture = new Texture(_device, imageSize.Width, imageSize.Height,
					1, Usage.None, Format.A8R8G8B8, Pool.Managed);
				Surface spriteSurface = spriteTexture.GetSurfaceLevel(0);
				using (Graphics g = spriteSurface.GetGraphics())
				{
					g.Clear(Color.Black);
				}
				TexturePage newTexturePage = new TexturePage(spriteTexture, imageSize);
				Sprite newSprite = new Sprite(
						newTexturePage,
						new Rectangle(0, 0, spriteSize.Width, spriteSize.Height),
						new Size(spriteSize.Width, spriteSize.Height),
						new Point(0, 0),
						"ScreenShot");
				return (newSprite);
			}
		}

		/// <summary>
		/// The file is copied into a memory stream that the Bitmap keeps using for its lifetime, so
		/// the file stream can be closed when this method returns.
		/// </summary>
		public Bitmap LoadBitmapFile(string path)
		{
			using (FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				MemoryStream ms = new MemoryStream((int)fs.Length);
				StreamTools.CopyStream(ms, fs, fs.Length);
				ms.Position = 0;
				return (Bitmap)Bitmap.FromStream(ms);
			}
		}

		/// <summary>
		/// Creates an accelerated texture page from a bitmap
		/// used to quickly get textures into the device
		/// </summary>
		/// <param name="bitmap">The bitmap holding the texture</param>
		/// <returns>A TexturePage, ready to rock and roll</returns>
		public unsafe TexturePage LoadTexturePage(Bitmap bitmap)
		{
			// The texture can be larger than the bitmap after adjustment; only the bitmap's
			// rectangle is locked and filled, and the rest of the texture is left as allocated.
			Size bitmapSize = new Size(bitmap.Width, bitmap.Height);
			Size textureSize = this.AdjustTextureSize(bitmapSize);

			Rectangle r = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
			// Locking as 32bpp ARGB gives one uint per pixel in the same byte order as A8R8G8B8,
			// so pixels can be copied without conversion.
			BitmapData bd = bitmap.LockBits(r, ImageLockMode.ReadOnly,
				PixelFormat.Format32bppArgb);


			Texture newTexture = new Texture(this._device,
				textureSize.Width,
				textureSize.Height,
				1,
				Usage.None,
				Format.A8R8G8B8,
				Pool.Managed);

			int pitch;
			GraphicsStream gs = newTexture.LockRectangle(0, r, LockFlags.None, out pitch);
			unsafe
			{
				byte* imageBytes = (byte*)gs.InternalDataPointer.ToPointer();
				byte* lockedBytes = (byte*)bd.Scan0.ToPointer();
				// Copies row by row because the texture pitch and the bitmap stride can differ.
				// For a 300-pixel-wide bitmap, 300 uints are copied per row, and each source row
				// starts at y * Stride while each target row starts at y * pitch.
				for (int y = 0; y < r.Height; ++y)
				{
					uint* texturePixels = (uint*)(imageBytes + (uint)((uint)pitch * y));
					uint* pixels = (uint*)(lockedBytes + ((r.Top + y) * bd.Stride));
					for (int x = 0; x < r.Width; ++x)
					{
						texturePixels[x] = pixels[r.Left + x];
					}
				}
			}


			bitmap.UnlockBits(bd);
			newTexture.UnlockRectangle(0);

			TexturePage tp = new TexturePage(newTexture, textureSize);
			return (tp);
		}

		/// <summary>
		/// The decoded bitmap is disposed after upload because its pixels now live in the managed
		/// texture.
		/// </summary>
		public TexturePage LoadTexturePage(System.IO.Stream stream)
		{
			using (Bitmap bitmap = (Bitmap)Bitmap.FromStream(stream))
			{
				return (LoadTexturePage(bitmap));
			}
		}

		/// <summary>
		/// Like the stream overload, the loaded bitmap is disposed after upload.
		/// </summary>
		public TexturePage LoadTexturePage(string path)
		{
			using (Bitmap bitmap = LoadBitmapFile(path))
			{
				return (LoadTexturePage(bitmap));
			}
		}
		
		bool _WaitForVSync = false;

		/// <summary>
		/// Resets the display to full screen and visa versa
		/// </summary>
		void ToggleFullScreen()
		{
			Form f = _owner.FindForm();
			_windowed = !_windowed;
			_presentParams.Windowed = _windowed;
			if (_windowed)
			{
				_presentParams.Windowed = true;
				_presentParams.BackBufferWidth = _owner.ClientRectangle.Width;
				_presentParams.BackBufferHeight = _owner.ClientRectangle.Height;
				_presentParams.DeviceWindowHandle = _owner.Handle;
				f.FormBorderStyle = _oldStyle;
				this.UnConstrainMouse();
			}
			else
			{
				_oldStyle = f.FormBorderStyle;
				f.FormBorderStyle = FormBorderStyle.None;
				_presentParams.Windowed = false;
				_presentParams.BackBufferWidth = 1024;
				_presentParams.BackBufferHeight = 768;
				_presentParams.DeviceWindowHandle = _owner.Parent.Handle;

				_owner.Parent.Size = new Size(_presentParams.BackBufferWidth, _presentParams.BackBufferHeight);
				_owner.Parent.Location = new Point(0, 0);

			}
			try
			{
				this.DeviceLost(this, new EventArgs());
				_device.Reset(_presentParams.Clone() as PresentParameters);
				this.DeviceReset(this, new EventArgs());
			}
			catch (InvalidCallException ex)
			{
				if (!_windowed)
				{
					ToggleFullScreen();
					return;
				}
				else
				{
					throw (ex);
				}
			}
			catch (DirectXException )
			{
				// The buffers are released; CanRender resets the device once it can.
				_deviceLost = true;
			}
			// The mouse is clipped only in full-screen mode; leaving full screen already called
			// UnConstrainMouse.
			if (!_windowed)
			{
				ConstrainMouse();
			}
		}

		/// <summary>
		/// Cancels a resize while the device is in full-screen mode.
		/// </summary>
		void DeviceResizing(
			object sender,
			System.ComponentModel.CancelEventArgs e)
		{
            if (!_device.PresentationParameters.Windowed)
				e.Cancel = true;
		}

		void DeviceReset(object sender, EventArgs e)
		{
			this.SetupDevice();
		}

		/// <summary>
		/// Releases the back-buffer reference and both default-pool vertex buffers, which must be
		/// freed before Reset can succeed. Then it lets the registered callback release its
		/// resources. The forced collection finalizes any device objects that are no longer
		/// referenced, and Sleep(0) yields the rest of the time slice.
		/// </summary>
		public void DeviceLost(object sender, EventArgs e)
		{
			if (this._orginalRenderTarget != null)
			{
				this._orginalRenderTarget.Dispose();
			}
			if (this._pointVertexBuffer != null)
			{
				this._pointVertexBuffer.Dispose();
				this._pointVertexBuffer = null;
			}
			if (this._polygonVertexBuffer != null)
			{
				this._polygonVertexBuffer.Dispose();
				this._polygonVertexBuffer = null;
			}
			if (RegisteredDeviceLost != null)
			{
				RegisteredDeviceLost();
			}
            GC.Collect();
			System.Threading.Thread.Sleep(0); // surrender timeslice
        }

		/// <summary>
		/// Called when the buffer is created. With an empty point list, the buffer is only locked
		/// with Discard and unlocked, and nothing is written.
		/// </summary>
		void PointBufferCreated(object sender, EventArgs e)
		{
			SetupPointBuffer((VertexBuffer)sender, new Vector3[0], 0, Color.Black);
		}

		void PolyBufferCreated(object sender, EventArgs e)
		{
			SetupPolyBuffer((VertexBuffer)sender, new CustomVertex.PositionColoredTextured[0], 0, Color.White);
		}

		/// <summary>
		/// Writes at most MaxPointCount vertices starting at start and returns how many were
		/// written, so callers advance by that amount and loop. 10000 points go in batches of 4096,
		/// 4096 and 1808. colors must have at least as many entries as points.
		/// </summary>
		int SetupPointBuffer(VertexBuffer vb, IList<Vector3> points, int start, IList<Color> colors)
		{
			int remaining = points.Count - start;
			GraphicsStream gs = vb.Lock(0, 0, LockFlags.Discard);
			int count = remaining < MaxPointCount ? remaining : MaxPointCount;
			CustomVertex.PositionColored[] verts = new CustomVertex.PositionColored[count];
			for (int i = 0; i < count; ++i)
			{
				verts[i].X = points[start + i].X;
				verts[i].Y = points[start + i].Y;
				verts[i].Z = points[start + i].Z;
				verts[i].Color = colors[start + i].ToArgb();
			}
			gs.Write(verts);
			vb.Unlock();
			return (count);
		}

		int SetupPointBuffer(VertexBuffer vb, IList<Vector3> points, int start, Color color)
		{
			int remaining = points.Count - start;
			GraphicsStream gs = vb.Lock(0, 0, LockFlags.Discard);
			int count = remaining < MaxPointCount ? remaining : MaxPointCount;
			CustomVertex.PositionColored[] verts = new CustomVertex.PositionColored[count];
			for (int i = 0; i < count; ++i)
			{
				verts[i].X = points[start + i].X;
				verts[i].Y = points[start + i].Y;
				verts[i].Z = points[start + i].Z;
				verts[i].Color = color.ToArgb();
			}
			gs.Write(verts);
			vb.Unlock();
			return (count);
		}

		/// <summary>
		/// Writes up to MaxLineCount lines as vertex pairs; 2048 lines use 4096 vertices, the whole
		/// point buffer.
		/// </summary>
		int SetupLineBuffer(VertexBuffer vb, LineF3D[] lines, int start, Color color)
		{
			int remaining = lines.Length - start;
			GraphicsStream gs = vb.Lock(0, 0, LockFlags.Discard);
			int count = remaining < MaxLineCount ? remaining : MaxLineCount;
			CustomVertex.PositionColored[] verts = new CustomVertex.PositionColored[count * 2];
			for (int i = 0; i < count; ++i)
			{
				verts[i * 2].X = lines[start + i].Start.X;
				verts[i * 2].Y = lines[start + i].Start.Y;
				verts[i * 2].Z = lines[start + i].Start.Z;
				verts[i * 2].Color = color.ToArgb();
				verts[i * 2 + 1].X = lines[start + i].End.X;
				verts[i * 2 + 1].Y = lines[start + i].End.Y;
				verts[i * 2 + 1].Z = lines[start + i].End.Z;
				verts[i * 2 + 1].Color = color.ToArgb();
			}
			gs.Write(verts);
			vb.Unlock();
			return (count);
		}

		/// <summary>
		/// Overwrites the Color of every vertex in the caller's array, not just the written range,
		/// and then writes the vertices one at a time from start.
		/// </summary>
		int SetupPolyBuffer(VertexBuffer vb, CustomVertex.PositionColoredTextured[] verts, int start, Color color)
		{
			for (int i = 0; i < verts.Length; ++i)
			{
				verts[i].Color = color.ToArgb();
			}
			int remaining = verts.Length - start;
			GraphicsStream gs = vb.Lock(0, 0, LockFlags.Discard);
			int count = remaining < MaxPolyCount ? remaining : MaxLineCount;
			for (int i = start; i < start + count; ++i)
			{
				gs.Write(verts[i]);
			}
			vb.Unlock();
			return (count);
		}

		/// <summary>
		/// 2D lines are placed at Z 0, the middle of the depth range.
		/// </summary>
		int SetupLineBuffer(VertexBuffer vb, LineF2D[] lines, int start, Color color)
		{
			int remaining = lines.Length - start;
			GraphicsStream gs = vb.Lock(0, 0, LockFlags.Discard);
			int count = remaining < MaxLineCount ? remaining : MaxLineCount;
			CustomVertex.PositionColored[] verts = new CustomVertex.PositionColored[count * 2];
			for (int i = 0; i < count; ++i)
			{
				verts[i * 2].X = lines[start + i].Start.X;
				verts[i * 2].Y = lines[start + i].Start.Y;
				verts[i * 2].Z = 0f;
				verts[i * 2].Color = color.ToArgb();
				verts[i * 2 + 1].X = lines[start + i].End.X;
				verts[i * 2 + 1].Y = lines[start + i].End.Y;
				verts[i * 2 + 1].Z = 0f;
				verts[i * 2 + 1].Color = color.ToArgb();
			}
			gs.Write(verts);
			vb.Unlock();
			return (count);
		}

		int SetupLineBuffer(VertexBuffer vb, LineF2D[] lines, int start, Color[] colors)
		{
			int remaining = lines.Length - start;
			GraphicsStream gs = vb.Lock(0, 0, LockFlags.Discard);
			int count = remaining < MaxLineCount ? remaining : MaxLineCount;
			CustomVertex.PositionColored[] verts = new CustomVertex.PositionColored[count * 2];
			for (int i = 0; i < count; ++i)
			{
				verts[i * 2].X = lines[start + i].Start.X;
				verts[i * 2].Y = lines[start + i].Start.Y;
				verts[i * 2].Z = 0f;
				verts[i * 2].Color = colors[start + i].ToArgb();
				verts[i * 2 + 1].X = lines[start + i].End.X;
				verts[i * 2 + 1].Y = lines[start + i].End.Y;
				verts[i * 2 + 1].Z = 0f;
				verts[i * 2 + 1].Color = colors[start + i].ToArgb();
			}
			gs.Write(verts);
			vb.Unlock();
			return (count);
		}

		/// <summary>
		/// Clears the device target to a specific color
		/// </summary>
		/// <param name="color">The color to use</param>
		public void Clear(Color color)
		{
			this._device.Clear(
				ClearFlags.Target | ClearFlags.ZBuffer,
				color,
				1.0f, 0);
		}

		/// <summary>
		/// With LessEqual depth testing, a later primitive at the same depth draws over an earlier
		/// one. Blending uses source alpha over inverse source alpha. The alpha test reference is 0
		/// while blending, which passes every pixel with GreaterEqual; otherwise it is 0xff - 0x01
		/// = 254, so only pixels with alpha 254 or 255 are drawn. Border addressing stops UVs
		/// outside 0 to 1 from wrapping onto the opposite edge.
		/// </summary>
		public void SetRenderState()
		{
			_device.RenderState.ShadeMode = ShadeMode.Gouraud;
			_device.RenderState.ZBufferEnable = UseZBuffering;
            _device.RenderState.ZBufferWriteEnable = UseZBuffering;
            _device.RenderState.ZBufferFunction = Compare.LessEqual;
			_device.RenderState.Lighting = false;
			_device.RenderState.Clipping = true;
			_device.RenderState.CullMode = Cull.Clockwise;
			_device.RenderState.FillMode = FillMode.Solid;
			_device.RenderState.AlphaBlendEnable = _alphaBlendEnabled;
			_device.RenderState.SourceBlend = Blend.SourceAlpha;
			_device.RenderState.DestinationBlend = Blend.InvSourceAlpha;

			_device.RenderState.AlphaTestEnable = UseZBuffering;
			_device.RenderState.AlphaFunction = Compare.GreaterEqual;
			if (_alphaBlendEnabled)
			{
				_device.RenderState.ReferenceAlpha = 0;
			}
			else
			{
				_device.RenderState.ReferenceAlpha = 0xff - 0x01;
			}
			_device.SamplerState[0].MinFilter = TextureFilter.Linear;
			_device.SamplerState[0].MagFilter = TextureFilter.Linear;
			_device.SamplerState[0].AddressU = TextureAddress.Border;
			_device.SamplerState[0].AddressV = TextureAddress.Border;
		}
		
		/// <summary>
		/// Returns true without asking the device unless EndScene has flagged a loss. While the
		/// device is still lost it returns false. When the device can be reset, it releases
		/// resources, resets with the current parameters, rebuilds through DeviceReset and clears
		/// the flag.
		/// </summary>
		public bool CanRender()
		{
			if (!_deviceLost)
			{
				return (true);
			}
			int res;

			_device.CheckCooperativeLevel(out res);

			ResultCode cooperativeLevel = (ResultCode)res;

			switch (cooperativeLevel)
			{
			case ResultCode.DeviceLost:
				return (false);
			case ResultCode.DeviceNotReset:
				try
				{
					this.DeviceLost(this, new EventArgs());
					_device.Reset(_presentParams.Clone() as PresentParameters);
					this.DeviceReset(this, new EventArgs());
					_deviceLost = false;
					return (true);
				}
				catch (DirectXException)
				{
					return (false);
				}
			case ResultCode.Success:
				_deviceLost = false;
				return (true);
			}
			return (false);
		}

		public bool IsReady
		{
			get
			{
				return (CanRender());
			}
		}

		/// <summary>
		/// Begins a scene
		/// 
		/// Do all your big rendering in here
		/// </summary>
		public bool BeginScene()
		{
			if (!CanRender())
			{
				return (false);
			}
			Clear(Color.FromArgb(0, 0, 0, 0));
			this._device.BeginScene();
			this._drawModes.Add(new SolidPolyMode());
			this.SetRenderState();
			
			_device.SetTransform(Microsoft.DirectX.Direct3D.TransformType.View, Matrix.Identity);
			_device.SetTransform(Microsoft.DirectX.Direct3D.TransformType.Projection, _projection);
			return (true);
		}

		public void DrawTexturedTris(
			Texture texture, CustomVertex.PositionColoredTextured[] verts)
		{
			DrawTexturedTris(texture, verts, Color.White);
		}

		/// <summary>
		/// Expects a multiple of three vertices, one triangle per three. It writes the tint into
		/// the caller's array. Triangles go to the blended pass unless they are untextured and
		/// fully opaque.
		/// </summary>
		public void DrawTexturedTris(
			Texture texture,
			CustomVertex.PositionColoredTextured[] verts, Color color)
		{
			if (verts.Length < 3)
			{
				return;
			}
			int colCast = color.ToArgb();
			int polyMode = GetTexturedPolyMode(texture);
			bool alphaTest = true;
			if ((polyMode == 0) && (color.A == 0xff))
			{
				alphaTest = false;
			}
			for (int i = 0; i < verts.Length; i += 3)
			{
				verts[i + 2].Color = verts[i + 1].Color = verts[i].Color = colCast;
				_drawList.Add(new TriangleP(polyMode, verts[i], verts[i + 1], verts[i + 2], alphaTest));
			}
		}
		/// <summary>
		/// Scratch vertices reused by the sprite and rectangle methods; TriangleP copies the struct
		/// values, so reusing the array does not change primitives already queued.
		/// </summary>
		CustomVertex.PositionColoredTextured[] SpriteVerts = new CustomVertex.PositionColoredTextured[6];
		/// <summary>
		/// Maps the unit square through m and splits it into the triangles (0,0)-(1,0)-(0,1) and
		/// (1,0)-(1,1)-(0,1), with the UV rectangle's corners on the matching corners. Sprites
		/// always go to the blended pass.
		/// </summary>
		public void DrawTexturedSprite(Texture texture, Matrix m, Color color, RectangleF uvSpace)
		{
			int polyMode = GetTexturedPolyMode(texture);

			Vector3 v1 = Vector3.TransformCoordinate(new Vector3(0, 0, 0),  m);
			Vector3 v2 = Vector3.TransformCoordinate(new Vector3(1, 0, 0), m);
			Vector3 v3 = Vector3.TransformCoordinate(new Vector3(1, 1, 0), m);
			Vector3 v4 = Vector3.TransformCoordinate(new Vector3(0, 1, 0), m);

			SpriteVerts[0].X = v1.X; SpriteVerts[0].Y = v1.Y; SpriteVerts[0].Z = v1.Z;
			SpriteVerts[0].Color = color.ToArgb();
			SpriteVerts[0].Tu = uvSpace.Left;
			SpriteVerts[0].Tv = uvSpace.Top;

			SpriteVerts[1].X = v2.X; SpriteVerts[1].Y = v2.Y; SpriteVerts[1].Z = v2.Z;
			SpriteVerts[1].Color = color.ToArgb();
			SpriteVerts[1].Tu = uvSpace.Right;
			SpriteVerts[1].Tv = uvSpace.Top;

			SpriteVerts[2].X = v4.X; SpriteVerts[2].Y = v4.Y; SpriteVerts[2].Z = v4.Z;
			SpriteVerts[2].Color = color.ToArgb();
			SpriteVerts[2].Tu = uvSpace.Left;
			SpriteVerts[2].Tv = uvSpace.Bottom;

			SpriteVerts[3].X = v2.X; SpriteVerts[3].Y = v2.Y; SpriteVerts[3].Z = v2.Z;
			SpriteVerts[3].Color = color.ToArgb();
			SpriteVerts[3].Tu = uvSpace.Right;
			SpriteVerts[3].Tv = uvSpace.Top;

			SpriteVerts[4].X = v3.X; SpriteVerts[4].Y = v3.Y; SpriteVerts[4].Z = v3.Z;
			SpriteVerts[4].Color = color.ToArgb();
			SpriteVerts[4].Tu = uvSpace.Right;
			SpriteVerts[4].Tv = uvSpace.Bottom;

			SpriteVerts[5].X = v4.X; SpriteVerts[5].Y = v4.Y; SpriteVerts[5].Z = v4.Z;
			SpriteVerts[5].Color = color.ToArgb();
			SpriteVerts[5].Tu = uvSpace.Left;
			SpriteVerts[5].Tv = uvSpace.Bottom;
			_drawList.Add(new TriangleP(polyMode, SpriteVerts[0], SpriteVerts[1], SpriteVerts[2], true));
			_drawList.Add(new TriangleP(polyMode, SpriteVerts[3], SpriteVerts[4], SpriteVerts[5], true));
		}

		/// <summary>
		/// Only the transformed (0,0,0) and (1,1,1) corners are used, so the result is the
		/// rectangle between them at the first corner's Z. Rotation or skew in m is not carried
		/// over.
		/// </summary>
		public void FillRectangle(Matrix m, Color color)
		{
			Vector3 v1 = Vector3.TransformCoordinate(new Vector3(0, 0, 0), m);
			Vector3 v2 = Vector3.TransformCoordinate(new Vector3(1, 1, 1), m);

			SpriteVerts[0].X = v1.X; SpriteVerts[0].Y = v1.Y; SpriteVerts[0].Z = v1.Z; SpriteVerts[0].Color = color.ToArgb();
			SpriteVerts[1].X = v2.X; SpriteVerts[1].Y = v1.Y; SpriteVerts[1].Z = v1.Z; SpriteVerts[1].Color = color.ToArgb();
			SpriteVerts[2].X = v1.X; SpriteVerts[2].Y = v2.Y; SpriteVerts[2].Z = v1.Z; SpriteVerts[2].Color = color.ToArgb();

			SpriteVerts[3].X = v2.X; SpriteVerts[3].Y = v1.Y; SpriteVerts[3].Z = v1.Z; SpriteVerts[3].Color = color.ToArgb();
			SpriteVerts[4].X = v2.X; SpriteVerts[4].Y = v2.Y; SpriteVerts[4].Z = v1.Z; SpriteVerts[4].Color = color.ToArgb();
			SpriteVerts[5].X = v1.X; SpriteVerts[5].Y = v2.Y; SpriteVerts[5].Z = v1.Z; SpriteVerts[5].Color = color.ToArgb();
			_drawList.Add(
				new TriangleP(0, SpriteVerts[0], SpriteVerts[1], SpriteVerts[2], color.A != 255));
			_drawList.Add(
				new TriangleP(0, SpriteVerts[3], SpriteVerts[4], SpriteVerts[5], color.A != 255));
		}

		/// <summary>
		/// For a rect at (10,20) sized 30x40 at depth 5, the matrix maps (0,0,0) to (10,20,5) and
		/// (1,1,1) to (40,60,6), and the fill is drawn at Z 5.
		/// </summary>
		public void FillRectangle(Rectangle rect, Color color, float depth)
		{
			Matrix scale = Matrix.Scaling(rect.Width, rect.Height, 1);
			Matrix translate = Matrix.Translation(rect.Left, rect.Top, depth);
			Matrix mat = Matrix.Multiply(scale, translate);
			FillRectangle(mat, color);
		}

		/// <summary>
		/// Builds one textured quad of six vertices for each segment of the polyline and passes all
		/// of them to DrawTexturedTris with the line texture. A single point yields an empty array,
		/// which DrawTexturedTris ignores.
		/// </summary>
		public void DrawTexturedLine(LineStyle style, Vector3[] points, Color color, FastRand rand, float LineWeight)
		{
			Vector3 start = points[0];
			//Assume each line is 6 verts.
			CustomVertex.PositionColoredTextured[] bits = new CustomVertex.PositionColoredTextured[(points.Length-1) * 6];

			/// Generate a width adjustment value based on the line 
			/// weight and the with proportion of the basic line
			/// This is so when a line texture uses the entire height of the texture
			/// A Weight of 1 fills the entire texture.
			/// A Weight of 0.5 on this line would use the latter half of the texture
			float height = LineWeight * style.LineTexture.TextureLocation.Height;
		
			// The quad is never thinner than one unit. With a texture location 16 high and
			// LineWeight 0.5, height is 8, the half-width is 4 and MinLineLen is 1.
			if (height < 1)
			{
				height = 1;
			}
			float halfHeight = height / 2f;

			//watch for cut in texture
			float MinLineLen = height / 8;

			RectangleF UVSpace = style.LineTexture.UVSpace;
			// UV width per texel of the line texture. For a location 256 wide with UV width 0.5,
			// this is about 0.00195.
			float uOnPixel = UVSpace.Width / style.LineTexture.TextureLocation.Width;
			int packedcolor = color.ToArgb();
			int Tri = 0;
			for (int i = 1; i < points.Length; ++i)
			{
				//calculate our heading in both directions
				Vector3 point = points[i];
				// Points from the current point back toward the previous one. After normalizing,
				// moving along it from start and against it from point lengthens the quad by
				// MinLineLen at each end, so neighbouring segments overlap.
				Vector3 heading = new Vector3(start.X - point.X, start.Y - point.Y, 0);
				//try and keep the zoom ratio intact
				//magnitude of the normal may be greater than one, we dont really care.
				//but leaving the magnitude allows texture zooming ;)
				float magnitude = heading.Length();
				if (magnitude != 0)
				{
                    heading.Multiply(1.0f / magnitude);
				}
				// A 100-unit segment with the numbers above gives uLen of about 0.195 and uMax of
				// about 0.305. uStart is UVSpace.Left plus rand.GetNextValue() times uMax, so each
				// segment shows a randomly offset stretch of the texture.
				float uLen = uOnPixel * magnitude;
				float uMax = UVSpace.Width - uLen;
				float uStart = UVSpace.Left + rand.GetNextValue() * uMax;

				float uLeft = uStart;
				float uRight = uStart + uLen;


				// Perpendicular to the heading and scaled to half the line height; adding and
				// subtracting it gives the quad's two long edges.
				Vector3 normal = new Vector3(-heading.Y * halfHeight, heading.X * halfHeight, 0);
				heading *= MinLineLen;
				Vector3 cutStart = start + heading;
				Vector3 cutEnd = point - heading;
			

								
				bits[Tri].X = cutStart.X - normal.X;
				bits[Tri].Y = cutStart.Y - normal.Y;
				bits[Tri].Z = cutStart.Z;
				bits[Tri].Tu = uLeft;
				bits[Tri].Tv = UVSpace.Bottom;
				bits[Tri].Color = packedcolor;
				
				bits[Tri+1].X = cutStart.X + normal.X;
				bits[Tri+1].Y = cutStart.Y + normal.Y;
				bits[Tri+1].Z = cutStart.Z;
				bits[Tri+1].Tu = uLeft;
				bits[Tri+1].Tv = UVSpace.Top;
				bits[Tri+1].Color = packedcolor;
				
				bits[Tri+2].X = cutEnd.X + normal.X;
				bits[Tri+2].Y = cutEnd.Y + normal.Y;
				bits[Tri+2].Z = cutEnd.Z;
				bits[Tri+2].Tu = uRight;
				bits[Tri+2].Tv = UVSpace.Top;
				bits[Tri+2].Color = packedcolor;

				// The second triangle reuses the first triangle's third and first vertices,
				// closing the quad with the corner at cutEnd minus the normal.
				bits[Tri+3] = bits[Tri+2];
				bits[Tri+4].X = cutEnd.X - normal.X;
				bits[Tri+4].Y = cutEnd.Y - normal.Y;
				bits[Tri+4].Z = cutEnd.Z;
				bits[Tri+4].Tu = uRight;
				bits[Tri+4].Tv = UVSpace.Bottom;
				bits[Tri+4].Color = packedcolor;

				bits[Tri+5] = bits[Tri];
				Tri += 6;

				start = point;
			}

			DrawTexturedTris(style.LineTexture.TexturePage.Texture, bits, color);
		}
		
		/// <summary>
		/// Queues a connected polyline at one depth, one segment per pair of neighbouring points;
		/// fewer than two points queue nothing.
		/// </summary>
		public void DrawLines(System.Drawing.PointF[] linePoints, Color color, float depth)
		{
			for (int i = 0; i < linePoints.Length - 1; i++)
			{
				CustomVertex.PositionColored start;
				start = new CustomVertex.PositionColored();
				start.X = linePoints[i].X;
				start.Y = linePoints[i].Y;
				start.Z = depth;
				start.Color = color.ToArgb();

				CustomVertex.PositionColored end;
				end = new CustomVertex.PositionColored();
				end.X = linePoints[i+1].X;
				end.Y = linePoints[i+1].Y;
                end.Z = depth;
				end.Color = color.ToArgb();

				// Lines use the solid mode 0 and go to the blended pass only when the color is not
				// fully opaque.
				this._drawList.Add(new LineP(0, start, end, color.A != 255));
			}
		}

		public void DrawLines(LineF3D[] lines, Color color)
		{
			for (int i = 0; i < lines.Length; i++)
			{
				CustomVertex.PositionColored start;
				start = new CustomVertex.PositionColored();
				start.X = lines[i].Start.X;
				start.Y = lines[i].Start.Y;
                start.Z = lines[i].Start.Z;
				start.Color = color.ToArgb();

				CustomVertex.PositionColored end;
				end = new CustomVertex.PositionColored();
				end.X = lines[i].End.X;
				end.Y = lines[i].End.Y;
                end.Z = lines[i].End.Z;
				end.Color = color.ToArgb();

				this._drawList.Add(new LineP(0, start, end, color.A != 255));
			}
		}

        public void DrawLines(LineF2D[] lines, Color color, float depth)
        {
            for (int i = 0; i < lines.Length; i++)
            {
                CustomVertex.PositionColored start;
                start = new CustomVertex.PositionColored();
                start.X = lines[i].Start.X;
                start.Y = lines[i].Start.Y;
                start.Z = depth;
                start.Color = color.ToArgb();

                CustomVertex.PositionColored end;
                end = new CustomVertex.PositionColored();
                end.X = lines[i].End.X;
                end.Y = lines[i].End.Y;
                end.Z = depth;
                end.Color = color.ToArgb();

                this._drawList.Add(new LineP(0, start, end, color.A != 255));
            }
        }

        /// <summary>
        /// Each line takes its color, and its blended or opaque pass, from colors at the same
        /// index.
        /// </summary>
        public void DrawLines(LineF2D[] lines, Color[] colors, float depth)
        {
            for (int i = 0; i < lines.Length; i++)
            {
                CustomVertex.PositionColored start;
                start = new CustomVertex.PositionColored();
                start.X = lines[i].Start.X;
                start.Y = lines[i].Start.Y;
                start.Z = depth;
                start.Color = colors[i].ToArgb();

                CustomVertex.PositionColored end;
                end = new CustomVertex.PositionColored();
                end.X = lines[i].End.X;
                end.Y = lines[i].End.Y;
                end.Z = depth;
                end.Color = colors[i].ToArgb();

                this._drawList.Add(new LineP(0, start, end, colors[i].A != 255));
            }
        }

		/// <summary>
		/// Unlike the other Draw methods, points are drawn at once with solid diffuse states rather
		/// than queued, so this must run inside a scene, and they land before everything drawn at
		/// EndScene.
		/// </summary>
		public void DrawPoints(IList<Vector3> points, Color color)
		{
			int oPos = 0;
			while (oPos < points.Count)
			{
				int bufferSize = SetupPointBuffer(_pointVertexBuffer, points, oPos, color);
				_device.SetStreamSource(0, _pointVertexBuffer, 0);
				_device.VertexFormat = VertexFormats.Position | VertexFormats.Diffuse;
				_device.TextureState[0].ColorOperation = TextureOperation.SelectArg1;
				_device.TextureState[0].ColorArgument1 = TextureArgument.Diffuse;
				_device.TextureState[0].AlphaOperation = TextureOperation.SelectArg1;
				_device.TextureState[0].AlphaArgument1 = TextureArgument.Diffuse;
				_device.SetTransform(Microsoft.DirectX.Direct3D.TransformType.View, Matrix.Identity);
				Debug.Assert(bufferSize <= MaxPointCount);
				_device.DrawPrimitives(PrimitiveType.PointList,
					0, bufferSize);
				oPos += bufferSize;
			}
		}

		public void DrawPoints(IList<Vector3> points, IList<Color> colors)
		{
			int oPos = 0;
			while (oPos < points.Count)
			{
				int bufferSize = SetupPointBuffer(_pointVertexBuffer, points, oPos, colors);
				_device.SetStreamSource(0, _pointVertexBuffer, 0);
				_device.VertexFormat = VertexFormats.Position | VertexFormats.Diffuse;
				_device.TextureState[0].ColorOperation = TextureOperation.SelectArg1;
				_device.TextureState[0].ColorArgument1 = TextureArgument.Diffuse;
				_device.TextureState[0].AlphaOperation = TextureOperation.SelectArg1;
				_device.TextureState[0].AlphaArgument1 = TextureArgument.Diffuse;
				_device.SetTransform(Microsoft.DirectX.Direct3D.TransformType.View, Matrix.Identity);
				Debug.Assert(bufferSize <= MaxPointCount);
				_device.DrawPrimitives(PrimitiveType.PointList,
					0, bufferSize);
				oPos += bufferSize;
			}
		}

		/// <summary>
		/// Loads a software rasterizer library, reads the unmanaged Direct3D interface from a
		/// non-public static field of Manager through reflection, and registers the library's entry
		/// point as the software device.
		/// </summary>
		public unsafe void RegisterSoftwareRasterizer()
		{
			IntPtr p_dll = Win32API.LoadLibrary("RGB9Rast_1.dll");
			IntPtr p_initfunc = Win32API.GetProcAddress(p_dll, "D3D9GetSWInfo");


			FieldInfo fld = typeof(Manager).GetField("m_lpUM", BindingFlags.Static | BindingFlags.NonPublic);

			IntPtr ptrUM = new IntPtr(Pointer.Unbox(fld.GetValue(null)));
			ID3D9 d3d9 = (ID3D9)Marshal.GetTypedObjectForIUnknown(ptrUM, typeof(ID3D9));
			int hr = d3d9.RegisterSoftwareDevice(p_initfunc);
		}

		/// <summary>
		/// Draws the LineP's from the primative list plist
		/// starting at pos and ending when the first TriP is encountered
		/// </summary>
		/// <param name="plist">the primative list</param>
		/// <param name="pos">the index of the first linep in the primative list</param>
		/// <returns>the index of the first non linep in the primative list</returns>
		int DrawLines(List<Primative> plist, int pos)
		{
			Primative p = plist[pos];
			while ((p is LineP) && (pos < plist.Count))
			{
				GraphicsStream gs = _pointVertexBuffer.Lock(0, 0, LockFlags.Discard);
				int drawMode = p.DrawModeID;
				int num = 0;
				while ((num < MaxLineCount) && (p is LineP) && (drawMode == p.DrawModeID))
				{
					LineP ldp = (LineP)p;

					gs.Write(ldp.Start);
					gs.Write(ldp.End);

					num++;
					++pos;
					if (pos >= plist.Count)
					{
						break;
					}
					p = plist[pos];
				}
				_pointVertexBuffer.Unlock();
				_device.SetStreamSource(0, _pointVertexBuffer, 0);
				_device.VertexFormat = 
					 VertexFormats.Position | VertexFormats.Diffuse;
				_drawModes[drawMode].Setup(_device);

				_device.SetTransform(
					TransformType.World, Matrix.Identity);
					_device.DrawPrimitives(PrimitiveType.LineList,
					0, num);
			}
			return (pos);
		}

		/// <summary>
		/// Draws the triangles from the primative list plist
		/// starting at pos and ending when the first Non P is encountered
		/// </summary>
		/// <param name="plist">the primative list</param>
		/// <param name="pos">the index of the first linep in the primative list</param>
		/// <returns>the index of the first non linep in the primative list</returns>
		int DrawTriangles(List<Primative> plist, int pos)
		{
			Primative p = plist[pos] as TriangleP;
			while ((p is TriangleP) && (pos < plist.Count))
			{
				GraphicsStream gs = _polygonVertexBuffer.Lock(0, 0, LockFlags.Discard);
				int drawMode = p.DrawModeID;
				int num = 0;
				int newPos = pos;
				while ((num < MaxPolyCount) && 
					(p is TriangleP) && 
					(drawMode == p.DrawModeID))
				{
					num++;
					++newPos;
					if (newPos >= plist.Count)
					{
						break;
					}
					p = plist[newPos];
				}

				int write = 0;
				CustomVertex.PositionColoredTextured[] verts = 
					new CustomVertex.PositionColoredTextured[(newPos - pos)*3];
				for (int i = pos; i < newPos; ++i)
				{
					TriangleP tdp = (TriangleP) (plist[i]);
			
					verts[write++] = tdp.A;
					verts[write++] = tdp.B;
					verts[write++] = tdp.C;
				}
				pos = newPos;
				gs.Write(verts);
				_polygonVertexBuffer.Unlock();
				_device.SetStreamSource(0, _polygonVertexBuffer, 0);
				_device.VertexFormat = 
					 VertexFormats.Texture1 | VertexFormats.Position | VertexFormats.Diffuse;
				_drawModes[drawMode].Setup(_device);
			
				_device.SetTransform(
					TransformType.World, Matrix.Identity);
				_device.DrawPrimitives(PrimitiveType.TriangleList,
					0, num);
			}
			return (pos);
		}

		/// <summary>
		/// Walks the list run by run; each helper consumes a run of its primitive type and returns
		/// the index where the next run starts.
		/// </summary>
		void DoDrawList(List<Primative> plist)
		{
			int pos = 0;
			while (pos < plist.Count)
			{
				Primative p = plist[pos];
				if (p is TriangleP)
					pos = DrawTriangles(plist, pos);
				else if (p is LineP)
					pos = DrawLines(plist, pos);
				else if (p is PointP)
					throw new NotImplementedException();
				else
					throw new ApplicationException("Unsupported primitive Type");
			}
		}
		/// <summary>
		/// Opaque primitives are sorted by mode so that equal modes sit next to each other and
		/// batch together. Blended primitives are sorted far to near so that each one blends over
		/// what lies behind it. Opaque ones are drawn first. All queues and mode tables are cleared
		/// at the end, so mode indices never carry into the next frame.
		/// </summary>
		void DoDrawLists()
		{
			_drawList.Sort(ZCompare);
			List<Primative> nonalpha = new List<Primative>();
			List<Primative> alpha = new List<Primative>();
			foreach (Primative p in _drawList)
			{
				if (p.HasAlpha && _alphaBlendEnabled)
				{
					alpha.Add(p);
				}
				else
				{
					nonalpha.Add(p);
				}
			}
			alpha.Sort(ZCompare);
			nonalpha.Sort(ModeCompare);
			DoDrawList(nonalpha);
			DoDrawList(alpha);
			_drawList.Clear();
			_drawModes.Clear();
			_texturedDrawModeLookup.Clear();
		}
		
		/// <summary>
		/// Orders by DrawModeID from high to low, so the solid mode 0 comes last among opaque
		/// primitives.
		/// </summary>
		static int ModeCompare(Primative a, Primative b)
		{
			return (b.DrawModeID - a.DrawModeID);
		}
		
		/// <summary>
		/// Higher Depth sorts first. Equal depths fall back to DrawModeID from high to low, so
		/// primitives with the same mode stay adjacent and can share a batch.
		/// </summary>
		static int ZCompare(Primative a, Primative b)
		{
			if (b.Depth == a.Depth)
			{
				return (b.DrawModeID - a.DrawModeID);
			}
			else if (b.Depth < a.Depth)
			{
				return (-1);
			}
			return (1);
		}

		/// <summary>
		/// Flushes the queued primitives, ends the scene and optionally presents. A lost device
		/// during drawing or presenting sets _deviceLost, so the next CanRender attempts recovery
		/// instead of throwing.
		/// </summary>
		public void EndScene(bool present)
		{
			try
			{
				DoDrawLists();
				_device.EndScene();
				if (present)
				{
					try
					{
						_device.Present();
					}
					catch (DeviceLostException)
					{
						_deviceLost = true;
					}
				}
			}
			catch (DeviceLostException)
			{
				_deviceLost = true;
			}
		}
	}
}
