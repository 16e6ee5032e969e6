/*
 * Windows kernel32 calls for loading a native library and finding its exports.
 */
using System;
using System.Runtime.InteropServices;

namespace Eldenex.Runtime.InteropServices.Win32
{
	public static class Win32API
	{
		[DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern IntPtr LoadLibrary(string fileName);

		[DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
		public static extern IntPtr GetProcAddress(IntPtr module, string procName);
	}
}
