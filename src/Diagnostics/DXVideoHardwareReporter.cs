/*
 * Builds a plain-text diagnostics report describing every Direct3D display adapter on the machine.
 * GetReport walks the adapters in order and writes everything into one StringBuilder through a
 * StringWriter: identity details, numeric limits from the hardware device caps, depth-stencil
 * format support, presentation intervals and each capability group. Capability groups arrive as
 * multi-line text from their ToString calls and pass through PrepCapString, which uses the two
 * shared regexes to indent, space and tab-align them. An exception ends the walk but is appended
 * to the text, so the caller still gets everything written up to that point.
 */
using System;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using Common.Diagnostics;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Eldenex.Diagnostics
{
	/// <summary>
	/// Supplies the Direct3D report for the VideoHardwareReporter base by overriding GetReport; it
	/// keeps no per-instance state, only the two static regexes.
	/// </summary>
	public class DXVideoHardwareReporter : VideoHardwareReporter
	{
		#region Regexes
		/// <summary>
		/// Matches a lowercase letter followed directly by an uppercase letter or digit, so
		/// PrepCapString can put a space at each boundary in joined names: "SupportsAlphaBlend"
		/// becomes "Supports Alpha Blend" and "Shader30" becomes "Shader 30".
		/// </summary>
		public static Regex spaceWords = new Regex(@"(?<Pre>[a-z])(?<Post>[A-Z0-9])", RegexOptions.Compiled);
		/// <summary>
		/// Matches a colon plus the one whitespace character after it; PrepCapString swaps that
		/// character for a tab, so "Max: 4" becomes "Max:" then a tab then "4", pulling values
		/// toward a column.
		/// </summary>
		public static Regex addTabs = new Regex(@"(?<Pre>:)\s", RegexOptions.Compiled);
		#endregion


		#region Methods
		/// <summary>
		/// The same ordinal i selects the adapter information and is passed to the caps and format
		/// queries, so every section under one heading describes the same adapter. Indentation is
		/// one tab for the adapter heading, two for its fields and three for list entries.
		/// </summary>
		public override string GetReport()
		{
			StringBuilder builder = new StringBuilder();
			// Every write lands in builder, which is read back only after the Flush at the end.
			StringWriter writer = new StringWriter(builder);

			// A single try covers all adapters: if adapter 2 fails, the lines already written for
			// adapters 0 and 1 and the partial lines of adapter 2 are kept, and the error text
			// follows them.
			try
			{
				writer.WriteLine("Video Hardware Details:");
				int adapterCount = Manager.Adapters.Count;
				writer.WriteLine("\tAdapter Count:\t" + adapterCount);

				for(int i = 0; i < adapterCount; i++)
				{
					AdapterDetails details = Manager.Adapters[i].Information;
					// Caps are always requested for the hardware device type; if this query
					// throws, the catch below records it and no later adapter is reported.
					Caps caps = Manager.GetDeviceCaps(i, DeviceType.Hardware);

					writer.WriteLine("\tAdapter[" + i + "]:");
					writer.WriteLine("\t\tDescription:\t" + details.Description);
					writer.WriteLine("\t\tRevision:\t\t" + details.Revision);
					writer.WriteLine("\t\tDriver:\t\t" + details.DriverName);
					writer.WriteLine("\t\tDriver Version:\t" + details.DriverVersion);
					writer.WriteLine("\t\tName:\t\t" + details.DeviceName);
					writer.WriteLine("\t\tID:\t\t" + details.DeviceId);
					writer.WriteLine("\t\tGuid:\t\t" + details.DeviceIdentifier);
					// Vendor and subsystem IDs are written as uppercase hexadecimal with no
					// prefix, so 255 appears as FF.
					writer.WriteLine("\t\tVendor ID:\t" + details.VendorId.ToString("X"));
					writer.WriteLine("\t\tSub System ID:\t" + details.SubSystemId.ToString("X"));
					writer.WriteLine("\t\tWHQL Level:\t" + details.WhqlLevel);
					writer.WriteLine("\t\tDevice Type:\t" + caps.DeviceType);
					writer.WriteLine("\t\tVertex Shader Version:\t" + caps.VertexShaderVersion);
					writer.WriteLine("\t\tPixel Shader Version:\t" + caps.PixelShaderVersion);
					// The "n0" format rounds to a whole number and adds the current culture's
					// group separators, so 4096 reads 4,096 under an English culture and 1.5 shows
					// as 2.
					writer.WriteLine("\t\tPixel Shader 1x Max Value:\t" + caps.PixelShader1xMaxValue.ToString("n0"));
					writer.WriteLine("\t\tMax Primitive Count:\t" + caps.MaxPrimitiveCount.ToString("n0"));
					writer.WriteLine("\t\tMax Texture Aspect Ratio:\t" + caps.MaxTextureAspectRatio.ToString("n0"));
					writer.WriteLine("\t\tMax Texture Blend Stages:\t" + caps.MaxTextureBlendStages.ToString("n0"));
					writer.WriteLine("\t\tMax Texture Height:\t" + caps.MaxTextureHeight.ToString("n0"));
					writer.WriteLine("\t\tMax Texture Repeat:\t" + caps.MaxTextureRepeat.ToString("n0"));
					writer.WriteLine("\t\tMax Texture Width:\t" + caps.MaxTextureWidth.ToString("n0"));
					writer.WriteLine("\t\tMaster Adapter Ordinal:\t" + caps.MasterAdapterOrdinal.ToString("n0"));
					writer.WriteLine("\t\tAdapter Ordinal:\t" + caps.AdapterOrdinal.ToString("n0"));
					writer.WriteLine("\t\tAdapter Ordinal in Group:\t" + caps.AdapterOrdinalInGroup.ToString("n0"));
					// Fields written without a format string, such as this one and the guard
					// bands, use their default ToString and so keep any fractional digits.
					writer.WriteLine("\t\tExtents Adjust:\t" + caps.ExtentsAdjust);
					writer.WriteLine("\t\tMax Active Lights:\t" + caps.MaxActiveLights.ToString("n0"));
					writer.WriteLine("\t\tMax Anisotropy:\t" + caps.MaxAnisotropy.ToString("n0"));
					writer.WriteLine("\t\tMax NPatch Tessellation Level:\t" + caps.MaxNPatchTessellationLevel);
					writer.WriteLine("\t\tMax Point Size:\t" + caps.MaxPointSize.ToString("n0"));
					writer.WriteLine("\t\tMax Simultaneous Textures:\t" + caps.MaxSimultaneousTextures.ToString("n0"));
					writer.WriteLine("\t\tMax Streams:\t" + caps.MaxStreams.ToString("n0"));
					writer.WriteLine("\t\tMax Stream Stride:\t" + caps.MaxStreamStride.ToString("n0"));
					writer.WriteLine("\t\tMax User Clip Planes:\t" + caps.MaxUserClipPlanes.ToString("n0"));
					writer.WriteLine("\t\tMax Vertex Blend Matrices:\t" + caps.MaxVertexBlendMatrices.ToString("n0"));
					writer.WriteLine("\t\tMax Vertex Blend Matrix Index:\t" + caps.MaxVertexBlendMatrixIndex.ToString("n0"));
					writer.WriteLine("\t\tMax Vertex Index:\t" + caps.MaxVertexIndex.ToString("n0"));
					writer.WriteLine("\t\tMax Vertex Shader3.0 Instruction Slots:\t" + caps.MaxVertexShader30InstructionSlots.ToString("n0"));
					writer.WriteLine("\t\tMax Pixel Shader3.0 Instruction Slots:\t" + caps.MaxPixelShader30InstructionSlots.ToString("n0"));
					writer.WriteLine("\t\tMax Vertex Shader Const:\t" + caps.MaxVertexShaderConst.ToString("n0"));
					writer.WriteLine("\t\tMax Vertex W:\t" + caps.MaxVertexW);
					writer.WriteLine("\t\tMax Volume Extent:\t" + caps.MaxVolumeExtent.ToString("n0"));
					writer.WriteLine("\t\tNumber Of Adapters In Group:\t" + caps.NumberOfAdaptersInGroup.ToString("n0"));
					writer.WriteLine("\t\tNumber Simultaneous Rts:\t" + caps.NumberSimultaneousRts.ToString("n0"));
					writer.WriteLine("\t\tGuard Band Bottom:\t" + caps.GuardBandBottom);
					writer.WriteLine("\t\tGuard Band Left:\t" + caps.GuardBandLeft);
					writer.WriteLine("\t\tGuard Band Right:\t" + caps.GuardBandRight);
					writer.WriteLine("\t\tGuard Band Top:\t" + caps.GuardBandTop);
					writer.WriteLine();

					// Each line tests one depth-stencil format against the X8R8G8B8 display format
					// on the hardware device and prints the True or False result; no other display
					// format is checked.
					writer.WriteLine("\t\tSupported Depth Formats(X8R8G8B8):");
					writer.WriteLine("\t\tD15S1:\t" + Manager.CheckDeviceFormat(i, DeviceType.Hardware, Format.X8R8G8B8, Usage.DepthStencil, ResourceType.Surface, DepthFormat.D15S1).ToString());
					writer.WriteLine("\t\tD16:\t" + Manager.CheckDeviceFormat(i, DeviceType.Hardware, Format.X8R8G8B8, Usage.DepthStencil, ResourceType.Surface, DepthFormat.D16).ToString());
					writer.WriteLine("\t\tD16Lockable:\t" + Manager.CheckDeviceFormat(i, DeviceType.Hardware, Format.X8R8G8B8, Usage.DepthStencil, ResourceType.Surface, DepthFormat.D16Lockable).ToString());
					writer.WriteLine("\t\tD24S8:\t" + Manager.CheckDeviceFormat(i, DeviceType.Hardware, Format.X8R8G8B8, Usage.DepthStencil, ResourceType.Surface, DepthFormat.D24S8).ToString());
					writer.WriteLine("\t\tD24SingleS8:\t" + Manager.CheckDeviceFormat(i, DeviceType.Hardware, Format.X8R8G8B8, Usage.DepthStencil, ResourceType.Surface, DepthFormat.D24SingleS8).ToString());
					writer.WriteLine("\t\tD24X4S4:\t" + Manager.CheckDeviceFormat(i, DeviceType.Hardware, Format.X8R8G8B8, Usage.DepthStencil, ResourceType.Surface, DepthFormat.D24X4S4).ToString());
					writer.WriteLine("\t\tD24X8:\t" + Manager.CheckDeviceFormat(i, DeviceType.Hardware, Format.X8R8G8B8, Usage.DepthStencil, ResourceType.Surface, DepthFormat.D24X8).ToString());
					writer.WriteLine("\t\tD32:\t" + Manager.CheckDeviceFormat(i, DeviceType.Hardware, Format.X8R8G8B8, Usage.DepthStencil, ResourceType.Surface, DepthFormat.D32).ToString());
					writer.WriteLine("\t\tD32SingleLockable:\t" + Manager.CheckDeviceFormat(i, DeviceType.Hardware, Format.X8R8G8B8, Usage.DepthStencil, ResourceType.Surface, DepthFormat.D32SingleLockable).ToString());
					writer.WriteLine("\t\tL16:\t" + Manager.CheckDeviceFormat(i, DeviceType.Hardware, Format.X8R8G8B8, Usage.DepthStencil, ResourceType.Surface, DepthFormat.L16).ToString());
					writer.WriteLine();

					// PresentationIntervals is a bit set, and each mask test prints one supported
					// interval; with the One and Two bits set exactly those two lines appear, and
					// with none of the tested bits only the heading is printed.
					writer.WriteLine("\t\tPresentation Intervals:");
					if((caps.PresentationIntervals & PresentInterval.Immediate) == PresentInterval.Immediate)
						writer.WriteLine("\t\t\tImmediate");
					if((caps.PresentationIntervals & PresentInterval.One) == PresentInterval.One)
						writer.WriteLine("\t\t\tOne");
					if((caps.PresentationIntervals & PresentInterval.Two) == PresentInterval.Two)
						writer.WriteLine("\t\t\tTwo");
					if((caps.PresentationIntervals & PresentInterval.Three) == PresentInterval.Three)
						writer.WriteLine("\t\t\tThree");
					if((caps.PresentationIntervals & PresentInterval.Four) == PresentInterval.Four)
						writer.WriteLine("\t\t\tFour");
					writer.WriteLine();

					// Every capability group follows this pattern: the caller writes the three-tab
					// prefix before the first line, and PrepCapString indents the continuation
					// lines to match.
					String capString = caps.DeviceCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tDevice Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.DriverCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tDriver Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.RasterCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tRaster Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.ShadeCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tShade Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.StencilCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tStencil Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.ZCompareCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tZ Compare Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.AlphaCompareCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tAlpha Compare Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.SourceBlendCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tSource Blend Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.DestinationBlendCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tDestination Blend Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.CursorCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tCursor Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.LineCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tLine Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.VertexShaderCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tVertex Shader Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.PixelShaderCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tPixel Shader Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.PrimitiveMiscCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tPrimitive Misc Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.VertexFormatCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tVertex Format Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.VertexProcessingCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tVertex Processing Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.VertexTextureFilterCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tVertex Texture Filter Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.TextureCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tTexture Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.StretchRectangleFilterCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tStretch Rectangle Filter Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.TextureOperationCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tTexture Operation Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.TextureAddressCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tTexture Address Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.TextureFilterCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tTexture Filter Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.VolumeTextureAddressCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tVolume Texture Address Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.VolumeTextureFilterCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tVolume Texture Filter Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.CubeTextureFilterCaps.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tCube Texture Filter Caps:");
					writer.WriteLine("\t\t\t" + capString);

					capString = caps.DeclTypes.ToString();
					capString = PrepCapString(capString);
					writer.WriteLine("\t\tDecl Types:");
					writer.WriteLine("\t\t\t" + capString);
					writer.WriteLine();
				}
			}
			catch(Exception ex)
			{
				// The exception is swallowed, not rethrown, so callers learn of it only through
				// this text.
				writer.WriteLine(ex.GetType().Name + "-" + ex.Message + "\n" + ex.StackTrace);
			}

			// Flushing first makes sure all buffered writer output is in the returned string.
			writer.Flush();
			return builder.ToString();
		}


		/// <summary>
		/// Newlines gain three tabs first, so continuation lines align under the first; then word
		/// boundaries get spaces and colon-space pairs get tabs. Example: "SupportsFog: True"
		/// newline "MaxLevel: 2" becomes "Supports Fog:" tab "True", a newline, three tabs, then
		/// "Max Level:" tab "2".
		/// </summary>
		private string PrepCapString(string capString)
		{
			capString = capString.Replace("\n", "\n\t\t\t");
			capString = spaceWords.Replace(capString, "${Pre} ${Post}");
			capString = addTabs.Replace(capString, "${Pre}\t");
			return capString;
		}
		#endregion
	}
}
