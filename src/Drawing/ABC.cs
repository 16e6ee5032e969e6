/*
 * Widths of one font character: A is the space before the glyph, B the glyph itself and C the
 * space after it. Stored in a font file as three Int32 values in that order.
 */
using System.IO;

namespace Eldenex.Drawing
{
	public struct ABC
	{
		public int A;
		public int B;
		public int C;

		public static ABC Load(BinaryReader reader)
		{
			ABC abc;
			abc.A = reader.ReadInt32();
			abc.B = reader.ReadInt32();
			abc.C = reader.ReadInt32();
			return abc;
		}
	}
}
