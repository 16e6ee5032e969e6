/*
 * The game's text in one language, looked up by key. The stream holds a count followed by that
 * many key and text string pairs; a repeated key replaces the earlier text.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Eldenex.Text
{
	public class LocalizedTextBank
	{
		private Dictionary<string, string> _texts = new Dictionary<string, string>();

		public LocalizedTextBank(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);

			Int32 count = reader.ReadInt32();
			for (Int32 i = 0; i < count; i++)
			{
				string key = reader.ReadString();
				_texts[key] = reader.ReadString();
			}
		}

		/// <summary>
		/// An unknown key throws KeyNotFoundException.
		/// </summary>
		public string GetText(string key)
		{
			return _texts[key];
		}
	}
}
