/*
 * Array helpers for collections that have no ToArray of their own.
 */
using System.Collections.Generic;

namespace Eldenex.Collections
{
	public static class ArrayTools
	{
		/// <summary>
		/// Copies the items, in the collection's order, into a new array.
		/// </summary>
		public static T[] ToArray<T>(ICollection<T> items)
		{
			T[] ret = new T[items.Count];
			items.CopyTo(ret, 0);
			return ret;
		}
	}
}
