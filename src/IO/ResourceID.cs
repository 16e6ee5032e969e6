/*
 * Cache key of a loaded resource: its type and the path as the caller passed it. Two IDs are equal
 * when both parts are equal; the path is compared case-sensitively.
 */
using System;

namespace Eldenex.IO
{
	public struct ResourceID : IEquatable<ResourceID>
	{
		private readonly ResourceTypes _type;
		private readonly string _path;

		public ResourceID(ResourceTypes type, string path)
		{
			_type = type;
			_path = path;
		}

		public bool Equals(ResourceID other)
		{
			return _type == other._type && _path == other._path;
		}

		public override bool Equals(object obj)
		{
			return obj is ResourceID && Equals((ResourceID)obj);
		}

		public override int GetHashCode()
		{
			return ((int)_type * 397) ^ (_path == null ? 0 : _path.GetHashCode());
		}
	}
}
