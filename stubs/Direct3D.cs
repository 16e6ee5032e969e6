/*
 * Stand-in for Managed Direct3D (namespace Microsoft.DirectX.Direct3D): its enums and flags, the
 * vertex structs, the exceptions, and Manager with one stand-in adapter and its caps. Written from
 * what the Eldenex sources call. The adapter reports what the stand-in device does: it keeps
 * states, pixels and vertices in memory and draws nothing to the screen (Direct3DDevice.cs and
 * Direct3DResources.cs hold the device and its resources).
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.DirectX.Direct3D
{
	public class DeviceLostException : DirectXException
	{
		public DeviceLostException()
		{
		}

		public DeviceLostException(string message)
			: base(message)
		{
		}
	}

	public class InvalidCallException : DirectXException
	{
		public InvalidCallException()
		{
		}

		public InvalidCallException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// Each enum here holds only some of Managed Direct3D's values; DeviceType, for one, has no
	/// Reference or Software device, and Format has only two of Direct3D's many pixel formats.
	/// </summary>
	public enum DeviceType { Hardware }
	public enum Format { A8R8G8B8, X8R8G8B8 }
	public enum DepthFormat { D15S1, D16, D16Lockable, D24S8, D24SingleS8, D24X4S4, D24X8, D32, D32SingleLockable, L16 }
	public enum Pool { Default, Managed }
	public enum ResourceType { Surface }
	public enum SwapEffect { Flip }
	public enum BackBufferType { Mono }
	public enum ImageFileFormat { Bmp }
	public enum Filter { Linear }
	public enum PrimitiveType { PointList, LineList, TriangleList }
	public enum TransformType { World, View, Projection }
	public enum TextureOperation { SelectArg1, Modulate }
	public enum TextureArgument { Diffuse, TextureColor }
	public enum ShadeMode { Gouraud }
	public enum Compare { LessEqual, GreaterEqual }
	public enum Cull { Clockwise }
	public enum FillMode { Solid }
	public enum Blend { SourceAlpha, InvSourceAlpha }
	public enum TextureFilter { Linear }
	public enum TextureAddress { Border }
	public enum ResultCode { Success, DeviceLost, DeviceNotReset }

	/// <summary>
	/// Dynamic is 4 here, where Direct3D's D3DUSAGE_DYNAMIC is 0x200; RenderTarget and DepthStencil
	/// match.
	/// </summary>
	[Flags]
	public enum Usage { None = 0, RenderTarget = 1, DepthStencil = 2, Dynamic = 4 }

	[Flags]
	public enum CreateFlags { SoftwareVertexProcessing = 1, FpuPreserve = 2 }

	[Flags]
	public enum PresentInterval { One = 1, Two = 2, Three = 4, Four = 8, Immediate = 16 }

	[Flags]
	public enum VertexFormats { Position = 1, Diffuse = 2, Texture1 = 4 }

	/// <summary>
	/// ReadOnly is 1 and Discard is 2 here, where Direct3D's D3DLOCK_READONLY and D3DLOCK_DISCARD
	/// are 0x10 and 0x2000.
	/// </summary>
	[Flags]
	public enum LockFlags { None = 0, ReadOnly = 1, Discard = 2 }

	[Flags]
	public enum ClearFlags { Target = 1, ZBuffer = 2 }

	public struct Viewport
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;
		public float MinZ;
		public float MaxZ;
	}

	public class CustomVertex
	{
		[StructLayout(LayoutKind.Sequential)]
		public struct PositionColored
		{
			public float X;
			public float Y;
			public float Z;
			/// <summary>ARGB, as Color.ToArgb gives it.</summary>
			public int Color;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct PositionColoredTextured
		{
			public float X;
			public float Y;
			public float Z;
			/// <summary>ARGB, as Color.ToArgb gives it.</summary>
			public int Color;
			public float Tu;
			public float Tv;

			public PositionColoredTextured(float x, float y, float z, int color, float u, float v)
			{
				X = x;
				Y = y;
				Z = z;
				Color = color;
				Tu = u;
				Tv = v;
			}
		}
	}

	public struct DisplayMode
	{
		public Format Format;
	}

	public class AdapterDetails
	{
		public string Description { get; } = "Eldenex Direct3D stand-in (keeps state, draws nothing)";
		public int Revision { get; }
		public string DriverName { get; } = typeof(Manager).Assembly.GetName().Name + ".dll";
		public Version DriverVersion { get; } = typeof(Manager).Assembly.GetName().Version;
		public string DeviceName { get; } = "stand-in";
		public int DeviceId { get; }
		public Guid DeviceIdentifier { get; }
		public int VendorId { get; }
		public int SubSystemId { get; }
		public int WhqlLevel { get; }
	}

	public class AdapterInformation
	{
		public AdapterDetails Information { get; } = new AdapterDetails();

		/// <summary>
		/// The stand-in's surfaces are 32 bits a pixel, 8 of them unused in the display format.
		/// </summary>
		public DisplayMode CurrentDisplayMode
		{
			get { return new DisplayMode { Format = Format.X8R8G8B8 }; }
		}
	}

	public class AdapterListCollection
	{
		/// <summary>
		/// The stub always lists this one adapter, with fixed details, where Managed Direct3D lists
		/// each display adapter on the machine.
		/// </summary>
		readonly AdapterInformation[] _adapters = { new AdapterInformation() };

		public int Count
		{
			get { return _adapters.Length; }
		}

		public AdapterInformation this[int index]
		{
			get { return _adapters[index]; }
		}
	}

	public static class Manager
	{
		/// <summary>
		/// Where Direct3D keeps its unmanaged interface; the stand-in has none, so it is null.
		/// </summary>
		internal static unsafe void* m_lpUM = null;

		public static AdapterListCollection Adapters { get; } = new AdapterListCollection();

		public static Caps GetDeviceCaps(int adapter, DeviceType deviceType)
		{
			// The stub builds the same fixed caps for any adapter and device type, where Managed
			// Direct3D asks the driver for them.
			return new Caps(adapter, deviceType);
		}

		/// <summary>
		/// The stand-in keeps no depth buffer, so it accepts any depth format on its adapter.
		/// </summary>
		public static bool CheckDeviceFormat(int adapter, DeviceType deviceType, Format adapterFormat, Usage usage,
			ResourceType resourceType, DepthFormat checkFormat)
		{
			// Managed Direct3D asks the driver whether the format can be used this way; the stub
			// ignores every argument but the adapter index.
			return adapter >= 0 && adapter < Adapters.Count;
		}
	}

	/// <summary>
	/// One group of capabilities; ToString gives a "Name: Value" line for each.
	/// </summary>
	public class CapsGroup
	{
		readonly object[] _namesAndValues;

		internal CapsGroup(params object[] namesAndValues)
		{
			_namesAndValues = namesAndValues;
		}

		/// <summary>
		/// A group saying the device accepts every value of one of its state enums.
		/// </summary>
		internal static CapsGroup Accepts(Type stateEnum)
		{
			List<object> pairs = new List<object>();
			foreach (string name in Enum.GetNames(stateEnum))
			{
				pairs.Add(name);
				pairs.Add(true);
			}
			return new CapsGroup(pairs.ToArray());
		}

		public override string ToString()
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < _namesAndValues.Length; i += 2)
			{
				if (i > 0)
				{
					text.Append("\n");
				}
				text.Append(_namesAndValues[i]).Append(": ").Append(_namesAndValues[i + 1]);
			}
			return text.ToString();
		}
	}

	public class TextureCaps : CapsGroup
	{
		internal TextureCaps()
			: base("SupportsPower2", false, "SupportsSquareOnly", false, "SupportsAlpha", true)
		{
		}

		/// <summary>Textures of any width and height can be made.</summary>
		public bool SupportsPower2 { get { return false; } }
		public bool SupportsSquareOnly { get { return false; } }
	}

	/// <summary>
	/// The stand-in adapter's limits. Textures live in memory up to MaxTextureSize a side; the
	/// device has Device.Stages texture stages, one stream and one render target. Shaders,
	/// lights and the other features it does not have read 0.
	/// </summary>
	public class Caps
	{
		const int MaxTextureSize = 4096;

		internal Caps(int adapter, DeviceType deviceType)
		{
			AdapterOrdinal = adapter;
			MasterAdapterOrdinal = adapter;
			DeviceType = deviceType;
		}

		public DeviceType DeviceType { get; }
		public Version VertexShaderVersion { get; } = new Version(0, 0);
		public Version PixelShaderVersion { get; } = new Version(0, 0);
		public float PixelShader1xMaxValue { get; }
		public int MaxPrimitiveCount { get; } = int.MaxValue;
		public int MaxTextureAspectRatio { get; } = MaxTextureSize;
		public int MaxTextureBlendStages { get; } = Device.Stages;
		public int MaxTextureWidth { get; } = MaxTextureSize;
		public int MaxTextureHeight { get; } = MaxTextureSize;
		public int MaxTextureRepeat { get; }
		public int MasterAdapterOrdinal { get; }
		public int AdapterOrdinal { get; }
		public int AdapterOrdinalInGroup { get; }
		public float ExtentsAdjust { get; }
		public int MaxActiveLights { get; }
		public int MaxAnisotropy { get; }
		public float MaxNPatchTessellationLevel { get; }
		public float MaxPointSize { get; } = 1;
		public int MaxSimultaneousTextures { get; } = Device.Stages;
		public int MaxStreams { get; } = 1;
		public int MaxStreamStride { get; } = Marshal.SizeOf(typeof(CustomVertex.PositionColoredTextured));
		public int MaxUserClipPlanes { get; }
		public int MaxVertexBlendMatrices { get; }
		public int MaxVertexBlendMatrixIndex { get; }
		public int MaxVertexIndex { get; }
		public int MaxVertexShader30InstructionSlots { get; }
		public int MaxPixelShader30InstructionSlots { get; }
		public int MaxVertexShaderConst { get; }
		public float MaxVertexW { get; }
		public int MaxVolumeExtent { get; }
		public int NumberOfAdaptersInGroup { get; } = 1;
		public int NumberSimultaneousRts { get; } = 1;
		public float GuardBandBottom { get; }
		public float GuardBandLeft { get; }
		public float GuardBandRight { get; }
		public float GuardBandTop { get; }
		public PresentInterval PresentationIntervals { get; } = PresentInterval.Immediate | PresentInterval.One;

		public CapsGroup DeviceCaps { get; } = new CapsGroup("HardwareRasterization", false, "HardwareTransformAndLight", false);
		public CapsGroup DriverCaps { get; } = new CapsGroup("ReadScanLine", false);
		public CapsGroup RasterCaps { get; } = new CapsGroup("ZBufferTest", false, "Dither", false);
		public CapsGroup ShadeCaps { get; } = CapsGroup.Accepts(typeof(ShadeMode));
		public CapsGroup StencilCaps { get; } = new CapsGroup("Stencil", false);
		public CapsGroup ZCompareCaps { get; } = CapsGroup.Accepts(typeof(Compare));
		public CapsGroup AlphaCompareCaps { get; } = CapsGroup.Accepts(typeof(Compare));
		public CapsGroup SourceBlendCaps { get; } = CapsGroup.Accepts(typeof(Blend));
		public CapsGroup DestinationBlendCaps { get; } = CapsGroup.Accepts(typeof(Blend));
		public CapsGroup CursorCaps { get; } = new CapsGroup("Color", false);
		public CapsGroup LineCaps { get; } = new CapsGroup("Antialias", false);
		public CapsGroup VertexShaderCaps { get; } = new CapsGroup("Shaders", false);
		public CapsGroup PixelShaderCaps { get; } = new CapsGroup("Shaders", false);
		public CapsGroup PrimitiveMiscCaps { get; } = CapsGroup.Accepts(typeof(PrimitiveType));
		public CapsGroup VertexFormatCaps { get; } = CapsGroup.Accepts(typeof(VertexFormats));
		public CapsGroup VertexProcessingCaps { get; } = new CapsGroup("HardwareVertexProcessing", false);
		public CapsGroup VertexTextureFilterCaps { get; } = new CapsGroup("VertexTextures", false);
		public TextureCaps TextureCaps { get; } = new TextureCaps();
		public CapsGroup StretchRectangleFilterCaps { get; } = CapsGroup.Accepts(typeof(Filter));
		public CapsGroup TextureOperationCaps { get; } = CapsGroup.Accepts(typeof(TextureOperation));
		public CapsGroup TextureAddressCaps { get; } = CapsGroup.Accepts(typeof(TextureAddress));
		public CapsGroup TextureFilterCaps { get; } = CapsGroup.Accepts(typeof(TextureFilter));
		public CapsGroup VolumeTextureAddressCaps { get; } = new CapsGroup("VolumeTextures", false);
		public CapsGroup VolumeTextureFilterCaps { get; } = new CapsGroup("VolumeTextures", false);
		public CapsGroup CubeTextureFilterCaps { get; } = new CapsGroup("CubeTextures", false);
		public CapsGroup DeclTypes { get; } = new CapsGroup("VertexDeclarations", false);
	}
}
