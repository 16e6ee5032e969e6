/*
 * Stand-in for the core of Managed DirectX (namespace Microsoft.DirectX): the vector, quaternion
 * and matrix math, the GraphicsStream over locked memory and the DirectXException base. Written
 * from what the Eldenex sources call. Math follows Direct3D's row-vector convention: a point is a
 * row (x, y, z, 1) multiplied on the left, so v * (A * B) applies A first and a translation sits
 * in M41..M43.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.DirectX
{
	public class DirectXException : Exception
	{
		public DirectXException()
		{
		}

		public DirectXException(string message)
			: base(message)
		{
		}
	}

	public struct Vector2
	{
		public float X;
		public float Y;

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public float Length()
		{
			return (float)Math.Sqrt(X * X + Y * Y);
		}

		public void Normalize()
		{
			float length = Length();
			X /= length;
			Y /= length;
		}

		public static float Dot(Vector2 a, Vector2 b)
		{
			return a.X * b.X + a.Y * b.Y;
		}

		/// <summary>
		/// The 2D cross product: positive when b turns counter-clockwise from a (with y up).
		/// </summary>
		public static float Ccw(Vector2 a, Vector2 b)
		{
			return a.X * b.Y - a.Y * b.X;
		}

		public static Vector2 operator +(Vector2 a, Vector2 b)
		{
			return new Vector2(a.X + b.X, a.Y + b.Y);
		}

		public static Vector2 operator -(Vector2 a, Vector2 b)
		{
			return new Vector2(a.X - b.X, a.Y - b.Y);
		}

		public static Vector2 operator -(Vector2 a)
		{
			return new Vector2(-a.X, -a.Y);
		}
	}

	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public static Vector3 Empty
		{
			get { return new Vector3(); }
		}

		public float Length()
		{
			return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
		}

		/// <summary>
		/// Scales this vector in place.
		/// </summary>
		public void Multiply(float s)
		{
			X *= s;
			Y *= s;
			Z *= s;
		}

		public static float Dot(Vector3 a, Vector3 b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			return a + (b - a) * t;
		}

		/// <summary>
		/// Transforms the point (X, Y, Z, 1) in place and divides by the resulting w.
		/// </summary>
		public void TransformCoordinate(Matrix m)
		{
			this = TransformCoordinate(this, m);
		}

		public static Vector3 TransformCoordinate(Vector3 v, Matrix m)
		{
			float w = v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + m.M44;
			return new Vector3(
				(v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41) / w,
				(v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42) / w,
				(v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43) / w);
		}

		/// <summary>
		/// Transforms the direction (X, Y, Z, 0) in place: the translation row is ignored.
		/// </summary>
		public void TransformNormal(Matrix m)
		{
			this = new Vector3(
				X * m.M11 + Y * m.M21 + Z * m.M31,
				X * m.M12 + Y * m.M22 + Z * m.M32,
				X * m.M13 + Y * m.M23 + Z * m.M33);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Vector3 operator -(Vector3 a)
		{
			return new Vector3(-a.X, -a.Y, -a.Z);
		}

		public static Vector3 operator *(Vector3 a, float s)
		{
			return new Vector3(a.X * s, a.Y * s, a.Z * s);
		}

		public static Vector3 operator *(float s, Vector3 a)
		{
			return a * s;
		}

		public static Vector3 operator /(Vector3 a, float s)
		{
			return new Vector3(a.X / s, a.Y / s, a.Z / s);
		}
	}

	/// <summary>
	/// A rotation as a unit quaternion, (X, Y, Z) = axis * sin(angle / 2) and W = cos(angle / 2).
	/// </summary>
	public struct Quaternion
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Quaternion(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public static Quaternion RotationAxis(Vector3 axis, float angle)
		{
			float s = (float)Math.Sin(angle / 2) / axis.Length();
			return new Quaternion(axis.X * s, axis.Y * s, axis.Z * s, (float)Math.Cos(angle / 2));
		}

		/// <summary>
		/// Spherical interpolation along the shorter arc; nearly equal rotations blend linearly.
		/// </summary>
		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			float cos = a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;
			float sign = 1;
			if (cos < 0)
			{
				cos = -cos;
				sign = -1;
			}
			float wa = 1 - t;
			float wb = t;
			if (cos < 0.9999f)
			{
				double angle = Math.Acos(cos);
				double sin = Math.Sin(angle);
				wa = (float)(Math.Sin((1 - t) * angle) / sin);
				wb = (float)(Math.Sin(t * angle) / sin);
			}
			wb *= sign;
			return new Quaternion(wa * a.X + wb * b.X, wa * a.Y + wb * b.Y, wa * a.Z + wb * b.Z, wa * a.W + wb * b.W);
		}
	}

	public struct Matrix
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public static Matrix Identity
		{
			get
			{
				Matrix m = new Matrix();
				m.M11 = m.M22 = m.M33 = m.M44 = 1;
				return m;
			}
		}

		public static Matrix Multiply(Matrix a, Matrix b)
		{
			Matrix r;
			r.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
			r.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
			r.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
			r.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;
			r.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
			r.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
			r.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
			r.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;
			r.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
			r.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
			r.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
			r.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;
			r.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
			r.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
			r.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
			r.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
			return r;
		}

		public static Matrix operator *(Matrix a, Matrix b)
		{
			return Multiply(a, b);
		}

		public static Matrix Scaling(float x, float y, float z)
		{
			Matrix m = new Matrix();
			m.M11 = x;
			m.M22 = y;
			m.M33 = z;
			m.M44 = 1;
			return m;
		}

		public static Matrix Scaling(Vector3 v)
		{
			return Scaling(v.X, v.Y, v.Z);
		}

		public static Matrix Translation(float x, float y, float z)
		{
			Matrix m = Identity;
			m.M41 = x;
			m.M42 = y;
			m.M43 = z;
			return m;
		}

		public static Matrix Translation(Vector3 v)
		{
			return Translation(v.X, v.Y, v.Z);
		}

		public static Matrix RotationQuaternion(Quaternion q)
		{
			Matrix m = Identity;
			m.M11 = 1 - 2 * (q.Y * q.Y + q.Z * q.Z);
			m.M12 = 2 * (q.X * q.Y + q.Z * q.W);
			m.M13 = 2 * (q.X * q.Z - q.Y * q.W);
			m.M21 = 2 * (q.X * q.Y - q.Z * q.W);
			m.M22 = 1 - 2 * (q.X * q.X + q.Z * q.Z);
			m.M23 = 2 * (q.Y * q.Z + q.X * q.W);
			m.M31 = 2 * (q.X * q.Z + q.Y * q.W);
			m.M32 = 2 * (q.Y * q.Z - q.X * q.W);
			m.M33 = 1 - 2 * (q.X * q.X + q.Y * q.Y);
			return m;
		}

		/// <summary>
		/// Maps x from left..right and y from bottom..top onto -1..1, and z from zn..zf onto 0..1.
		/// </summary>
		public static Matrix OrthoOffCenterLH(float left, float right, float bottom, float top, float zn, float zf)
		{
			Matrix m = Identity;
			m.M11 = 2 / (right - left);
			m.M22 = 2 / (top - bottom);
			m.M33 = 1 / (zf - zn);
			m.M41 = (left + right) / (left - right);
			m.M42 = (top + bottom) / (bottom - top);
			m.M43 = zn / (zn - zf);
			return m;
		}

		/// <summary>
		/// The general inverse, the adjugate over the determinant (from 2x2 sub-determinants of
		/// the top and bottom row pairs). A singular matrix gives non-finite entries.
		/// </summary>
		public static Matrix Invert(Matrix m)
		{
			double s0 = (double)m.M11 * m.M22 - (double)m.M21 * m.M12;
			double s1 = (double)m.M11 * m.M23 - (double)m.M21 * m.M13;
			double s2 = (double)m.M11 * m.M24 - (double)m.M21 * m.M14;
			double s3 = (double)m.M12 * m.M23 - (double)m.M22 * m.M13;
			double s4 = (double)m.M12 * m.M24 - (double)m.M22 * m.M14;
			double s5 = (double)m.M13 * m.M24 - (double)m.M23 * m.M14;
			double c5 = (double)m.M33 * m.M44 - (double)m.M43 * m.M34;
			double c4 = (double)m.M32 * m.M44 - (double)m.M42 * m.M34;
			double c3 = (double)m.M32 * m.M43 - (double)m.M42 * m.M33;
			double c2 = (double)m.M31 * m.M44 - (double)m.M41 * m.M34;
			double c1 = (double)m.M31 * m.M43 - (double)m.M41 * m.M33;
			double c0 = (double)m.M31 * m.M42 - (double)m.M41 * m.M32;
			double inv = 1 / (s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0);
			Matrix r;
			r.M11 = (float)((m.M22 * c5 - m.M23 * c4 + m.M24 * c3) * inv);
			r.M12 = (float)((-m.M12 * c5 + m.M13 * c4 - m.M14 * c3) * inv);
			r.M13 = (float)((m.M42 * s5 - m.M43 * s4 + m.M44 * s3) * inv);
			r.M14 = (float)((-m.M32 * s5 + m.M33 * s4 - m.M34 * s3) * inv);
			r.M21 = (float)((-m.M21 * c5 + m.M23 * c2 - m.M24 * c1) * inv);
			r.M22 = (float)((m.M11 * c5 - m.M13 * c2 + m.M14 * c1) * inv);
			r.M23 = (float)((-m.M41 * s5 + m.M43 * s2 - m.M44 * s1) * inv);
			r.M24 = (float)((m.M31 * s5 - m.M33 * s2 + m.M34 * s1) * inv);
			r.M31 = (float)((m.M21 * c4 - m.M22 * c2 + m.M24 * c0) * inv);
			r.M32 = (float)((-m.M11 * c4 + m.M12 * c2 - m.M14 * c0) * inv);
			r.M33 = (float)((m.M41 * s4 - m.M42 * s2 + m.M44 * s0) * inv);
			r.M34 = (float)((-m.M31 * s4 + m.M32 * s2 - m.M34 * s0) * inv);
			r.M41 = (float)((-m.M21 * c3 + m.M22 * c1 - m.M23 * c0) * inv);
			r.M42 = (float)((m.M11 * c3 - m.M12 * c1 + m.M13 * c0) * inv);
			r.M43 = (float)((-m.M41 * s3 + m.M42 * s1 - m.M43 * s0) * inv);
			r.M44 = (float)((m.M31 * s3 - m.M32 * s1 + m.M33 * s0) * inv);
			return r;
		}
	}

	/// <summary>
	/// Unmanaged memory that stays at one address while anything refers to it (texture pixels,
	/// surfaces, vertex buffers, streams); it starts zeroed and is freed with its last reference.
	/// </summary>
	internal sealed class NativeMemory
	{
		public readonly IntPtr Pointer;
		public readonly int Size;
		/// <summary>A bitmap over these bytes, kept by whoever draws on them with GDI+.</summary>
		public object Bitmap;

		public unsafe NativeMemory(int size)
		{
			Size = Math.Max(size, 1);
			Pointer = Marshal.AllocHGlobal(Size);
			GC.AddMemoryPressure(Size);
			byte* p = (byte*)Pointer;
			for (int i = 0; i < Size; i++)
			{
				p[i] = 0;
			}
		}

		~NativeMemory()
		{
			Marshal.FreeHGlobal(Pointer);
			GC.RemoveMemoryPressure(Size);
		}
	}

	/// <summary>
	/// A stream over locked memory: a texture rectangle, a vertex buffer range or saved image
	/// bytes. It keeps that memory alive while it is open.
	/// </summary>
	public class GraphicsStream : UnmanagedMemoryStream
	{
		readonly NativeMemory _memory;
		readonly IntPtr _start;

		internal unsafe GraphicsStream(NativeMemory memory, int offset, int length, bool readOnly)
			: base((byte*)memory.Pointer + offset, length, length, readOnly ? FileAccess.Read : FileAccess.ReadWrite)
		{
			_memory = memory;
			_start = memory.Pointer + offset;
		}

		/// <summary>
		/// The address of the first locked byte.
		/// </summary>
		public IntPtr InternalDataPointer
		{
			get { return _start; }
		}

		/// <summary>
		/// Writes a struct, or every element of an array of structs, as its raw bytes.
		/// </summary>
		public void Write(object value)
		{
			Array array = value as Array;
			byte[] bytes;
			if (array != null)
			{
				bytes = new byte[array.Length * Marshal.SizeOf(array.GetType().GetElementType())];
				GCHandle pin = GCHandle.Alloc(array, GCHandleType.Pinned);
				Marshal.Copy(pin.AddrOfPinnedObject(), bytes, 0, bytes.Length);
				pin.Free();
			}
			else
			{
				bytes = new byte[Marshal.SizeOf(value)];
				GCHandle pin = GCHandle.Alloc(bytes, GCHandleType.Pinned);
				Marshal.StructureToPtr(value, pin.AddrOfPinnedObject(), false);
				pin.Free();
			}
			Write(bytes, 0, bytes.Length);
		}
	}
}
