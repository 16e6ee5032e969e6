/*
 * Stream helpers.
 */
using System;
using System.IO;

namespace Eldenex.IO
{
	public static class StreamTools
	{
		/// <summary>
		/// Copies length bytes from source to destination, or fewer if source ends first.
		/// </summary>
		public static void CopyStream(Stream destination, Stream source, long length)
		{
			byte[] buffer = new byte[64 * 1024];
			while (length > 0)
			{
				int read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, length));
				if (read == 0)
					break;
				destination.Write(buffer, 0, read);
				length -= read;
			}
		}
	}
}
