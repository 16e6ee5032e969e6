/*
 * The native IDirect3D9 COM interface, declared only up to RegisterSoftwareDevice, its first
 * method after IUnknown's.
 */
using System;
using System.Runtime.InteropServices;

namespace Eldenex.Runtime.InteropServices.Win32
{
	[ComImport, Guid("81BDCBCA-64D4-426d-AE8D-AD0147F4275C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ID3D9
	{
		[PreserveSig]
		int RegisterSoftwareDevice(IntPtr initializeFunction);
	}
}
