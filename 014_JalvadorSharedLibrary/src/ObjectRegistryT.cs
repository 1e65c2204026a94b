/*
 * Keeps a list of distinct items in registration order, using the list's equality check to skip
 * duplicates. Enumeration walks that list directly.
 */
using System;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// A data type used to register various types of items.
	/// </summary>
	public class ObjectRegistryT<T> : IEnumerable<T>
	{
		private readonly List<T> _objects = new List<T>();

		/// <summary>
		/// A repeated registration is ignored; both this check and IsRegistered scan the list
		/// linearly.
		/// </summary>
		public void Register(T tool)
		{
			if (!_objects.Contains(tool))
			{
				_objects.Add(tool);
			}
		}

		/// <summary>
		/// Returns false when the item was not registered.
		/// </summary>
		public bool Unregister(T tool)
		{
			return _objects.Remove(tool);
		}

		public bool IsRegistered(T tool)
		{
			return _objects.Contains(tool);
		}

		#region Implementation of IEnumerable
		/// <summary>
		/// The list's own enumerator is returned, so registering or unregistering during
		/// enumeration throws.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			return _objects.GetEnumerator();
		}
		#endregion

		#region Implementation of IEnumerable
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _objects.GetEnumerator();
		}
		#endregion
	}
}
