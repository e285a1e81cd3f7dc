using System.Collections.Generic;

namespace Utils
{
	/// <summary>
	/// <see cref="List{T}"/> wrapper that adds certain methods.
	/// </summary>
	/// <typeparam name="T">The type contained in the <see cref="CustomList{T}"/>.</typeparam>
	public class CustomList<T> : List<T>
	{
		/// <summary>
		/// Whether the list is empty or not.
		/// </summary>
		public bool IsEmpty => Count == 0;

		/// <summary>
		/// Same as <see cref="List{T}.RemoveAt(int)"/> except that the element that has been removed is returned.
		/// </summary>
		/// <param name="index">The index of the element to remove.</param>
		/// <returns>The element that has been removed.</returns>
		public new T RemoveAt(int index)
		{
			// The element is read before removal because base.RemoveAt shifts the later elements
			// down. An index out of range throws here, before anything is removed.
			T result = this[index];
			base.RemoveAt(index);
			return result;
		}
	}
}
