/*
 * One zip archive of game resources. Entry names are matched without regard to case or to the
 * direction of the slashes, so "Fonts\Title_a" finds "fonts/title_a". Each GetResource call hands
 * back the entry's bytes in a stream of its own that the caller disposes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Eldenex.IO
{
	public class ResourceFile
	{
		private ZipArchive _archive;
		private Dictionary<string, ZipArchiveEntry> _entries = new Dictionary<string, ZipArchiveEntry>();

		private ResourceFile(ZipArchive archive)
		{
			_archive = archive;
			foreach (ZipArchiveEntry entry in archive.Entries)
			{
				_entries[NormalizeName(entry.FullName)] = entry;
			}
		}

		public static ResourceFile Open(string path)
		{
			return new ResourceFile(new ZipArchive(File.OpenRead(path), ZipArchiveMode.Read));
		}

		private static string NormalizeName(string name)
		{
			return name.Replace('\\', '/').ToLowerInvariant();
		}

		/// <summary>
		/// The entry is copied into memory, so the stream can seek and several can be open at once.
		/// </summary>
		public Stream GetResource(string path)
		{
			ZipArchiveEntry entry;
			if (!_entries.TryGetValue(NormalizeName(path), out entry))
			{
				throw new FileNotFoundException("Resource not found", path);
			}

			MemoryStream memory = new MemoryStream();
			using (Stream stream = entry.Open())
			{
				stream.CopyTo(memory);
			}
			memory.Position = 0;
			return memory;
		}
	}
}
