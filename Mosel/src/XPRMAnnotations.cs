using System;
using System.Collections;

namespace Mosel
{

	/// <summary>
	/// Collection to access the annotations of an IVE library
	/// </summary>
	public class XPRMAnnotations : ICollection, IList
	{

		internal XPRMAnnotations(XPRMAnnotation[] content)
		{
			// The array is kept as given, not copied, so whoever builds this collection must not
			// change it afterwards.
			annotations = content;
		}

		/// <summary>
		/// Gets an enumerator for the content of the collection
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return annotations.GetEnumerator();
		}

		/// <summary>
		/// Gets the <c>i</c>-th element of the list.
		/// </summary>
		public object this[int i] {
			get {
				// An index outside 0..Count-1 throws IndexOutOfRangeException from the array.
				return annotations[i];
			}
			set {
				throw new NotSupportedException("Collection is read-only");
			}
		}

		/// <summary>
		/// Gets the element of the list with name <c>name</c>, or <c>null</c> if no such annotation exists.
		/// </summary>
		public XPRMAnnotation this[string name] {
			get {
				// This is a linear scan on every lookup, so looking up n names costs n times Count
				// comparisons.
				for (int i=0;i<annotations.Length;i++)
				{
					// Matching is ordinal and case-sensitive. On duplicate names the first one in
					// array order wins. A null name argument finds nothing.
					if (annotations[i].Name.Equals(name))
						return annotations[i];
				}
				return null;
			}
			set {
				throw new NotSupportedException("Collection is read-only");
			}
		}

		/// <summary>
		/// Gets a value indicating whether the list has a fixed size.
		/// </summary>
		public bool IsFixedSize {
			get {
				return true;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the list is read-only.
		/// </summary>
		public bool IsReadOnly {
			get {
				return true;
			}
		}

		/// <summary>
		/// Gets the number of elements in the list.
		/// </summary>
		public int Count {
			get {
				return annotations.Length;
			}
		}

		/// <summary>
		/// Gets a value indicating whether access to the list is synchronized.
		/// </summary>
		public bool IsSynchronized {
			get {
				// Reports true because no member can change the underlying array, so concurrent
				// readers need no lock.
				return true;
			}
		}

		/// <summary>
		/// Gets an object that can be used to synchronize access to the collection.
		/// </summary>
		public object SyncRoot {
			get {
				return this;
			}
		}

		/// <summary>
		/// Copies the entire collection to a one-dimensional array starting at a specific index within the destination array.
		/// </summary>
		public void CopyTo(Array array, int index)
		{
			// Throws if the destination is too small or of an incompatible element type. Nothing
			// is added to or taken from the collection.
			annotations.CopyTo(array, index);
		}

		/// <summary>
		/// Not supported, the collection is read-only.
		/// </summary>
		public int Add(object o)
		{
			throw new NotSupportedException("Collection is read-only");
		}

		/// <summary>
		/// Not supported, the collection is read-only.
		/// </summary>
		public void Insert(int i, object o)
		{
			throw new NotSupportedException("Collection is read-only");
		}

		/// <summary>
		/// Not supported, the collection is read-only.
		/// </summary>
		public void Clear()
		{
			throw new NotSupportedException("Collection is read-only");
		}

		/// <summary>
		/// Not supported in XPRM collections.
		/// </summary>
		public bool Contains(object o)
		{
			// Callers that need membership or position must iterate or use the name indexer.
			throw new NotSupportedException("Contains(object) method not supported on XPRMObjectsList collections");
		}

		/// <summary>
		/// Not supported in XPRM collections.
		/// </summary>
		public int IndexOf(object o)
		{
			throw new NotSupportedException("IndexOf(object) method not supported on XPRMObjectsList collections");
		}

		/// <summary>
		/// Not supported, the collection is read-only.
		/// </summary>
		public void Remove(object o)
		{
			throw new NotSupportedException("Collection is read-only");
		}

		/// <summary>
		/// Not supported, the collection is read-only.
		/// </summary>
		public void RemoveAt(int i)
		{
			throw new NotSupportedException("Collection is read-only");
		}

		private XPRMAnnotation[] annotations;
	}
}
