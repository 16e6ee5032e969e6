/*
 * Reads DirectX value types from binary data, each as its fields in declaration order, floats
 * and 32-bit integers as BinaryReader reads them.
 */
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Eldenex.IO
{
	public static class DXIO
	{
		/// <summary>
		/// X, Y, Z, then the colour as an ARGB Int32, then Tu and Tv.
		/// </summary>
		public static CustomVertex.PositionColoredTextured ReadVertex(BinaryReader reader)
		{
			CustomVertex.PositionColoredTextured v = new CustomVertex.PositionColoredTextured();
			v.X = reader.ReadSingle();
			v.Y = reader.ReadSingle();
			v.Z = reader.ReadSingle();
			v.Color = reader.ReadInt32();
			v.Tu = reader.ReadSingle();
			v.Tv = reader.ReadSingle();
			return v;
		}

		public static Vector3 ReadVector3(this BinaryReader reader)
		{
			float x = reader.ReadSingle();
			float y = reader.ReadSingle();
			float z = reader.ReadSingle();
			return new Vector3(x, y, z);
		}

		/// <summary>
		/// X, Y, Z, then W.
		/// </summary>
		public static Quaternion ReadQuaternion(this BinaryReader reader)
		{
			Quaternion q = new Quaternion();
			q.X = reader.ReadSingle();
			q.Y = reader.ReadSingle();
			q.Z = reader.ReadSingle();
			q.W = reader.ReadSingle();
			return q;
		}
	}
}
