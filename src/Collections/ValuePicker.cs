/*
 * A source of values handed out one at a time; RandomValuePicker picks one of its Values at
 * random each time.
 */
using System;
using System.Collections.Generic;

namespace Eldenex.Collections
{
	public abstract class ValuePicker<T>
	{
		public abstract T GetNextValue();
	}

	public class RandomValuePicker<T> : ValuePicker<T>
	{
		/// <summary>
		/// Shared, since pickers made in quick succession would get the same seed each.
		/// </summary>
		private static Random _random = new Random();

		private List<T> _values = new List<T>();

		public List<T> Values
		{
			get { return _values; }
		}

		public override T GetNextValue()
		{
			return _values[_random.Next(_values.Count)];
		}
	}
}
