/*
 * Loads a bitmap font from a binary stream of per-character ABC widths and kerning pairs, and
 * fetches one sprite per character through the game's resource manager. Measuring and drawing walk
 * the string with the same advance rules, scaled by a factor. Characters missing from the table
 * fall back to the space entry.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Microsoft.DirectX;

namespace Eldenex.Drawing
{
	public class ScreenFont
	{
		/// <summary>
		/// Metrics and glyph sprite for one character, plus the offset to apply before each
		/// following character that has a kerning pair.
		/// </summary>
		private class CharInfo
		{
			public ABC ABC;
			public Sprite Sprite = null;
			public Dictionary<char, int> KernPairs = new Dictionary<char, int>();
		}

		private Dictionary<char, CharInfo> _dataTable = new Dictionary<char, CharInfo>();
		private int _height;
		
		private void Load(Game game, string name, System.IO.Stream stream) {
			System.IO.BinaryReader r = new System.IO.BinaryReader(stream);

			// Stream layout: character count, line height, then for each character its code, ABC
			// metrics, a pair count and that many (character, offset) pairs.
			int count = r.ReadInt32();
			_height = r.ReadInt32();

			for (int i=0; i<count; i++) {
				char c = r.ReadChar();
				CharInfo cinfo = new CharInfo();
				
				cinfo.ABC = ABC.Load(r);
				
				int kerns = r.ReadInt32();
				
				for (int j=0; j<kerns; j++) {
					char d = r.ReadChar();
					cinfo.KernPairs[d] = r.ReadInt32();
				}
				
				// Lowercase glyphs take an underscore between font name and character: font Title
				// gives Fonts\Title_a for 'a' but Fonts\TitleA for 'A'.
				if (char.IsLower(c)) {					
					cinfo.Sprite = game.ResourceManager.LoadSprite("Fonts\\" + name + "_" + c.ToString());
				} else {
					cinfo.Sprite = game.ResourceManager.LoadSprite("Fonts\\" + name + c.ToString());
				}
				
				// A repeated character replaces its earlier entry.
				_dataTable[c] = cinfo;
			}
		}
		
		public ScreenFont(Game game, string name, System.IO.Stream stream) {
			Load(game, name, stream);
		}
		
		public ScreenFont(Game game, string path) {
			// The file name without extension becomes the font name used to find glyph sprites.
			string name = System.IO.Path.GetFileNameWithoutExtension(path);
			
			using (System.IO.FileStream fs = System.IO.File.Open(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read)) {
				Load(game, name, fs);
			}
		}
		
		public int Height() {
			return _height;
		}
		
		public int Height(float scale) {
			return (int) (_height * scale);
		}
		
		public System.Drawing.Size MeasureText(char c) {
			return MeasureText(c.ToString());
		}

		public System.Drawing.Size MeasureText(char c, float scale) {
			return MeasureText(c.ToString(), scale);
		}

		public System.Drawing.Size MeasureText(string s) {
			return MeasureText(s, 1);
		}

		public System.Drawing.Size MeasureText(string s, float scale) {
			int w = 0;
			int height = _height;
			
			for (int i=0; i<s.Length; i++){
				char c1 = s[i];
				CharInfo cinfo;
				
				if (!_dataTable.TryGetValue(c1, out cinfo)) {
					// A font without a space entry makes any unknown character throw a
					// KeyNotFoundException here.
					cinfo = _dataTable[' '];
				}

				// Adds the A, B and C widths, each truncated after scaling as Draw places them.
				w += (int) (cinfo.ABC.A * scale) + (int) (cinfo.ABC.B * scale) + (int) (cinfo.ABC.C * scale);
				
			    // Before a following character, a kerning pair adds its offset; otherwise C is
			    // added again. At scale 1 with A=1, B=8, C=1 and no pair, each non-final character
			    // advances 11.
			    if (i < s.Length - 1) {
					char c2 = s[i + 1];
					int kern;
					
					if (cinfo.KernPairs.TryGetValue(c2, out kern)) {
						w += (int) (kern * scale);
					} else {
						w += (int) (cinfo.ABC.C * scale);
					}
				}
			}
			
			height = (int) (height * scale);
			
			return new System.Drawing.Size(w, height);
		}
		
		public void Draw(Renderer renderer, string s, Vector3 location, System.Drawing.Color color) {
			Draw(renderer, s, location, color, 1);
		}
		
		public void Draw(Renderer renderer, string s, Vector3 location, System.Drawing.Color color, float scale) {
			int x = (int) location.X;
			
			for (int i=0; i<s.Length; i++){
				char c1 = s[i];
				CharInfo cinfo;
				
				if (!_dataTable.TryGetValue(c1, out cinfo)) {
					cinfo = _dataTable[' '];
				}
				
				// A is applied before the glyph is placed, then B and C after it, each truncated
				// separately.
				x += (int) (cinfo.ABC.A * scale);
				
				Matrix scaleMatrix = Matrix.Scaling(scale, scale, 1);
				// Only x accumulates in whole pixels; y is rounded from the location and z passes
				// through unchanged.
				cinfo.Sprite.Draw(renderer, scaleMatrix * Matrix.Translation(x, (int) Math.Round(location.Y), location.Z), color, false, false);
				
				x += (int) (cinfo.ABC.B * scale) + (int) (cinfo.ABC.C * scale);
				
			    if (i < s.Length - 1) {
					char c2 = s[i + 1];
					int kern;
					
					if (cinfo.KernPairs.TryGetValue(c2, out kern)) {
						kern = (int) (kern * scale);
						x += kern;
					} else {
						x += (int) (cinfo.ABC.C * scale);
					}
				}
			}
		}
	}
}
