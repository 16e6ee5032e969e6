/*
 * Stand-in for the Managed Direct3D Device and its state groups. Written from what the Eldenex
 * sources call. The device is made on a Windows Forms control but draws nothing: it keeps its
 * render, texture-stage and sampler states, transforms, textures, stream source, viewport and
 * render target, a back buffer whose pixels Clear fills, and a list of the draw calls made since
 * the last BeginScene. It never loses itself, so CheckCooperativeLevel reports success, unless a
 * test sets CooperativeLevel (added for tests: a lost device's Present throws DeviceLostException
 * and CheckCooperativeLevel reports that level until Reset, which fails with DeviceLostException
 * while the level is DeviceLost, as the real device's does). When the window it was made on
 * resizes, it raises DeviceResizing and keeps its back buffer as it is (Present would stretch it
 * to the window).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
	public class PresentParameters
	{
		public int BackBufferCount { get; set; }
		public int BackBufferWidth { get; set; }
		public int BackBufferHeight { get; set; }
		public Format BackBufferFormat { get; set; }
		public PresentInterval PresentationInterval { get; set; }
		public bool EnableAutoDepthStencil { get; set; }
		public DepthFormat AutoDepthStencilFormat { get; set; }
		public SwapEffect SwapEffect { get; set; }
		public bool Windowed { get; set; }
		public IntPtr DeviceWindowHandle { get; set; }

		public object Clone()
		{
			return MemberwiseClone();
		}
	}

	public class RenderStateManager
	{
		public ShadeMode ShadeMode { get; set; }
		public bool ZBufferEnable { get; set; }
		public bool ZBufferWriteEnable { get; set; }
		public Compare ZBufferFunction { get; set; }
		public bool Lighting { get; set; }
		public bool Clipping { get; set; }
		public Cull CullMode { get; set; }
		public FillMode FillMode { get; set; }
		public bool AlphaBlendEnable { get; set; }
		public Blend SourceBlend { get; set; }
		public Blend DestinationBlend { get; set; }
		public bool AlphaTestEnable { get; set; }
		public Compare AlphaFunction { get; set; }
		public int ReferenceAlpha { get; set; }
	}

	public class TextureStageStates
	{
		public TextureOperation ColorOperation { get; set; }
		public TextureArgument ColorArgument1 { get; set; }
		public TextureArgument ColorArgument2 { get; set; }
		public TextureOperation AlphaOperation { get; set; }
		public TextureArgument AlphaArgument1 { get; set; }
		public TextureArgument AlphaArgument2 { get; set; }
	}

	public class SamplerStageStates
	{
		public TextureFilter MinFilter { get; set; }
		public TextureFilter MagFilter { get; set; }
		public TextureAddress AddressU { get; set; }
		public TextureAddress AddressV { get; set; }
	}

	/// <summary>
	/// One DrawPrimitives call with the stream and stage-0 texture it drew with.
	/// </summary>
	public class DrawCall
	{
		public readonly PrimitiveType PrimitiveType;
		public readonly int PrimitiveCount;
		public readonly VertexBuffer Stream;
		public readonly Texture Texture;

		internal DrawCall(PrimitiveType type, int count, VertexBuffer stream, Texture texture)
		{
			PrimitiveType = type;
			PrimitiveCount = count;
			Stream = stream;
			Texture = texture;
		}
	}

	public class Device
	{
		/// <summary>
		/// Set by a test to lose the device; Reset brings it back to Success.
		/// </summary>
		public ResultCode CooperativeLevel { get; set; }

		/// <summary>
		/// Texture stages and samplers the device keeps.
		/// </summary>
		public const int Stages = 8;

		PresentParameters _presentParams;
		Surface _backBuffer;
		Surface _renderTarget;
		readonly Texture[] _textures = new Texture[Stages];
		readonly Dictionary<TransformType, Matrix> _transforms = new Dictionary<TransformType, Matrix>();
		VertexBuffer _stream;

		public static bool IsUsingEventHandlers { get; set; } = true;

		public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags,
			PresentParameters presentationParameters)
		{
			for (int i = 0; i < Stages; i++)
			{
				TextureState[i] = new TextureStageStates();
				SamplerState[i] = new SamplerStageStates();
			}
			Reset(presentationParameters);
			renderWindow.Resize += delegate
			{
				if (DeviceResizing != null)
					DeviceResizing(this, new CancelEventArgs());
			};
		}

		public event CancelEventHandler DeviceResizing;

		public RenderStateManager RenderState { get; } = new RenderStateManager();
		public TextureStageStates[] TextureState { get; } = new TextureStageStates[Stages];
		public SamplerStageStates[] SamplerState { get; } = new SamplerStageStates[Stages];
		public VertexFormats VertexFormat { get; set; }
		public Viewport Viewport { get; set; }

		/// <summary>
		/// The calls made since the last BeginScene.
		/// </summary>
		public List<DrawCall> DrawCalls { get; } = new List<DrawCall>();

		public PresentParameters PresentationParameters
		{
			get { return (PresentParameters)_presentParams.Clone(); }
		}

		/// <summary>
		/// Takes the new parameters and makes a new back buffer of their size, which becomes the
		/// render target.
		/// </summary>
		public void Reset(PresentParameters presentationParameters)
		{
			if (CooperativeLevel == ResultCode.DeviceLost)
			{
				throw new DeviceLostException();
			}
			_presentParams = (PresentParameters)presentationParameters.Clone();
			int width = _presentParams.BackBufferWidth;
			int height = _presentParams.BackBufferHeight;
			_backBuffer = new Surface(new NativeMemory(width * height * 4), width, height);
			_renderTarget = _backBuffer;
			CooperativeLevel = ResultCode.Success;
		}

		public bool CheckCooperativeLevel(out int result)
		{
			result = (int)CooperativeLevel;
			return CooperativeLevel == ResultCode.Success;
		}

		public Surface GetBackBuffer(int swapChain, int backBuffer, BackBufferType type)
		{
			return new Surface(_backBuffer.Memory, _backBuffer.Width, _backBuffer.Height);
		}

		/// <summary>
		/// A new reference to the current target: disposing it leaves the device's own.
		/// </summary>
		public Surface GetRenderTarget(int renderTargetIndex)
		{
			return new Surface(_renderTarget.Memory, _renderTarget.Width, _renderTarget.Height);
		}

		public void SetRenderTarget(int renderTargetIndex, Surface renderTarget)
		{
			_renderTarget = new Surface(renderTarget.Memory, renderTarget.Width, renderTarget.Height);
		}

		public void SetTexture(int stage, Texture texture)
		{
			_textures[stage] = texture;
		}

		public void SetTransform(TransformType state, Matrix matrix)
		{
			_transforms[state] = matrix;
		}

		/// <summary>
		/// The matrix last set for the transform, identity before any.
		/// </summary>
		public Matrix GetTransform(TransformType state)
		{
			Matrix matrix;
			return _transforms.TryGetValue(state, out matrix) ? matrix : Matrix.Identity;
		}

		public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes)
		{
			_stream = streamData;
		}

		public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
		{
			DrawCalls.Add(new DrawCall(primitiveType, primitiveCount, _stream, _textures[0]));
		}

		/// <summary>
		/// Target fills the render target's pixels with the color; there is no depth buffer or
		/// stencil to clear.
		/// </summary>
		public unsafe void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
		{
			if ((flags & ClearFlags.Target) != 0)
			{
				int argb = color.ToArgb();
				int* pixel = (int*)_renderTarget.Memory.Pointer;
				for (int i = _renderTarget.Width * _renderTarget.Height; i > 0; i--)
				{
					*pixel++ = argb;
				}
			}
		}

		public void BeginScene()
		{
			DrawCalls.Clear();
		}

		public void EndScene()
		{
		}

		public void Present()
		{
			if (CooperativeLevel != ResultCode.Success)
			{
				throw new DeviceLostException();
			}
		}
	}
}
