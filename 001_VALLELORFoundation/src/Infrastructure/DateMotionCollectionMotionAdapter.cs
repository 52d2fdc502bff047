namespace VALLELOR.Foundation.Infrastructure
{
	using System;
	using System.Collections.Generic;
	using VALLELOR.Foundation.Time;

	/// <summary>
	/// An adapter that implements the list interface and provides access to a DateMotionCollection.
	/// </summary>
	/// <typeparam name="T">
	/// The type of objects in the collection.
	/// </typeparam>
	internal class DateMotionCollectionMotionAdapter<T> : IList<Motion<T>>
	{
		/// <summary>
		/// Entry i holds the list for order i. Element k of the view gathers element k from every
		/// order's list. Count comes from the order-0 list, so every order's list must be at least
		/// that long.
		/// </summary>
		private Motion<IList<T>> m_collectionToAdapt;

		/// <summary>
		/// Gets the element at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the element to get.</param>
		/// <returns>The element at the specified index.</returns>
		public Motion<T> this[int index]
		{
			get
			{
				// A new Motion is built on every read, so nothing is cached and changes to the
				// underlying lists show on the next read. Example: Order 1 and index 3 give {order
				// 0 list[3], order 1 list[3]}.
				T[] newDateMotion = new T[m_collectionToAdapt.Order + 1];
				for (int i = 0; i <= m_collectionToAdapt.Order; ++i)
					newDateMotion[i] = m_collectionToAdapt[i][index];

				return new Motion<T>(newDateMotion);
			}
			set
			{
				// The view is read-only; every mutator throws NotSupportedException.
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Gets the number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1"/>.
		/// </summary>
		/// <returns>
		/// The number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1"/>.
		/// </returns>
		public int Count
		{
			get { return m_collectionToAdapt.Value.Count; }
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only.
		/// </summary>
		/// <returns>
		/// True if the <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only; otherwise, false.
		/// </returns>
		public bool IsReadOnly
		{
			get { return true; }
		}

		/// <summary>
		/// Constructor for use with Motion.
		/// </summary>
		/// <param name="collectionToAdapt">Collection of data to adapt as a list.</param>
		public DateMotionCollectionMotionAdapter(Motion<IList<T>> collectionToAdapt)
		{
			m_collectionToAdapt = collectionToAdapt;
		}

		/// <summary>
		/// Constructor for use with IMotion.
		/// </summary>
		/// <param name="collectionToAdapt">Collection of data to adapt as a list.</param>
		public DateMotionCollectionMotionAdapter(IMotion<List<T>, List<T>> collectionToAdapt)
		{
			// Gathers the lists for orders 0 through Order, so the adapted motion has Order + 1
			// entries.
			IList<T>[] temp = new IList<T>[collectionToAdapt.Order+1];
			for (int i = 0; i <= collectionToAdapt.Order; ++i)
				temp[i] = collectionToAdapt[i];

			m_collectionToAdapt = new Motion<IList<T>>(temp);
		}

		/// <summary>
		/// Determines the index of a specific item in the <see cref="T:System.Collections.Generic.IList`1"/>.
		/// </summary>
		/// <param name="item">The object to get the index of.</param>
		/// <returns>
		/// The index of item, if item is found in the list; otherwise -1.
		/// </returns>
		public int IndexOf(Motion<T> item)
		{
			// A motion of a different order never matches, even if the orders they share agree.
			if (item.Order == m_collectionToAdapt.Order)
			{
				// A linear scan that returns the first matching index. The cost grows with Count
				// times Order.
				for (int i = 0; i < m_collectionToAdapt.Value.Count; ++i)
				{
					bool itemMatches = true;
					for (int currentOrder = 0; itemMatches && (currentOrder <= item.Order); ++currentOrder)
						itemMatches = item[currentOrder].Equals(m_collectionToAdapt[currentOrder][i]);

					if (itemMatches)
						return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Inserts an item to the <see cref="T:System.Collections.Generic.IList`1"/> at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which item should be inserted.</param>
		/// <param name="item">The object to insert into the <see cref="T:System.Collections.Generic.IList`1"/>.</param>
		/// <exception cref="T:System.ArgumentOutOfRangeException">
		/// index is not a valid index in the <see cref="T:System.Collections.Generic.IList`1"/>.
		/// </exception>
		/// <exception cref="T:System.NotSupportedException">
		/// The <see cref="T:System.Collections.Generic.IList`1"/> is read-only.
		/// </exception>
		public void Insert(int index, Motion<T> item)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Removes the <see cref="T:System.Collections.Generic.IList`1"/> item at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the item to remove.</param>
		/// <exception cref="T:System.ArgumentOutOfRangeException">
		/// index is not a valid index in the <see cref="T:System.Collections.Generic.IList`1"/>.
		/// </exception>
		/// <exception cref="T:System.NotSupportedException">
		/// The <see cref="T:System.Collections.Generic.IList`1"/> is read-only.
		/// </exception>
		public void RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Adds an item to the <see cref="T:System.Collections.Generic.ICollection`1"/>.
		/// </summary>
		/// <param name="item">The object to add to the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
		/// <exception cref="T:System.NotSupportedException">
		/// The <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only.
		/// </exception>
		public void Add(Motion<T> item)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Removes all items from the <see cref="T:System.Collections.Generic.ICollection`1"/>.
		/// </summary>
		/// <exception cref="T:System.NotSupportedException">
		/// The <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only.
		/// </exception>
		public void Clear()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1"/> contains a specific value.
		/// </summary>
		/// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
		/// <returns>
		/// True if item is found in the <see cref="T:System.Collections.Generic.ICollection`1"/>; otherwise, false.
		/// </returns>
		public bool Contains(Motion<T> item)
		{
			return IndexOf(item) >= 0;
		}

		/// <summary>
		/// Copies the elements of the <see cref="T:System.Collections.Generic.ICollection`1"/> to an <see cref="T:System.Array"/>, starting at a particular <see cref="T:System.Array"/> index.
		/// </summary>
		/// <param name="array">
		/// The one-dimensional <see cref="T:System.Array"/> that is the destination of the elements copied from <see cref="T:System.Collections.Generic.ICollection`1"/>. The <see cref="T:System.Array"/> must have zero-based indexing.
		/// </param>
		/// <param name="arrayIndex">
		/// The zero-based index in array at which copying begins.
		/// </param>
		public void CopyTo(Motion<T>[] array, int arrayIndex)
		{
			// There are no bounds checks. A too-short array or a negative arrayIndex surfaces as
			// the array's own IndexOutOfRangeException.
			for (int i = 0; i < Count; ++i)
				array[i + arrayIndex] = this[i];
		}

		/// <summary>
		/// Removes the first occurrence of a specific object from the <see cref="T:System.Collections.Generic.ICollection`1"/>.
		/// </summary>
		/// <returns>
		/// True if item was successfully removed from the <see cref="T:System.Collections.Generic.ICollection`1"/>; otherwise, false. This method also returns false if item is not found in the original <see cref="T:System.Collections.Generic.ICollection`1"/>.
		/// </returns>
		/// <param name="item">The object to remove from the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
		public bool Remove(Motion<T> item)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
		/// </returns>
		public IEnumerator<Motion<T>> GetEnumerator()
		{
			// Count is re-read at each step, so the enumeration follows changes to the underlying
			// lists.
			for (int i = 0; i < Count; ++i)
				yield return this[i];
		}

		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
		/// </returns>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// An adapter that implements the list interface and provides access to a DateMotionCollection.
	/// </summary>
	/// <typeparam name="T">
	/// The type of objects in the collection.
	/// </typeparam>
	/// <typeparam name="TDerivative">
	/// The type of the derivative of the motion.
	/// </typeparam>
	internal class DateMotionCollectionMotionAdapter<T, TDerivative> : IList<Motion<T, TDerivative>>
	{
		/// <summary>
		/// Value holds the order-0 list of T. Entries 1 through Order hold the lists of
		/// TDerivative.
		/// </summary>
		private Motion<IList<T>, IList<TDerivative>> m_collectionToAdapt;

		/// <summary>
		/// Gets the element at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the element to get.</param>
		/// <returns>The element at the specified index.</returns>
		public Motion<T, TDerivative> this[int index]
		{
			get
			{
				// The derivative array has one entry per order from 1, and order i goes to slot i
				// - 1. Example: Order 2 gives {order 1 list[index], order 2 list[index]} alongside
				// Value[index].
				TDerivative[] newDateMotion = new TDerivative[m_collectionToAdapt.Order];
				for (int i = 1; i <= m_collectionToAdapt.Order; ++i)
					newDateMotion[i - 1] = m_collectionToAdapt[i][index];

				return new Motion<T,TDerivative>(m_collectionToAdapt.Value[index], newDateMotion);
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Gets the number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1"/>.
		/// </summary>
		/// <returns>
		/// The number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1"/>.
		/// </returns>
		public int Count
		{
			get { return m_collectionToAdapt.Value.Count; }
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only.
		/// </summary>
		/// <returns>
		/// True if the <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only; otherwise, false.
		/// </returns>
		public bool IsReadOnly
		{
			get { return true; }
		}

		/// <summary>
		/// Constructor for use with Motion.
		/// </summary>
		/// <param name="collectionToAdapt">Collection of data to adapt as a list.</param>
		public DateMotionCollectionMotionAdapter(Motion<IList<T>, IList<TDerivative>> collectionToAdapt)
		{
			m_collectionToAdapt = collectionToAdapt;
		}

		/// <summary>
		/// Constructor for use with IMotion.
		/// </summary>
		/// <param name="collectionToAdapt">Collection of data to adapt as a list.</param>
		public DateMotionCollectionMotionAdapter(IMotion<List<T>, List<TDerivative>> collectionToAdapt)
		{
			// Only the derivatives go into temp, shifted down by one, so temp[0] holds order 1.
			// Value is passed separately.
			IList<TDerivative>[] temp = new IList<TDerivative>[collectionToAdapt.Order];
			for (int i = 0; i < collectionToAdapt.Order; ++i)
				temp[i] = collectionToAdapt[i + 1];

			m_collectionToAdapt = new Motion<IList<T>, IList<TDerivative>>(collectionToAdapt.Value, temp);
		}

		/// <summary>
		/// Determines the index of a specific item in the <see cref="T:System.Collections.Generic.IList`1"/>.
		/// </summary>
		/// <param name="item">The  to get the index of.</param>
		/// <returns>
		/// The index of item, if item is found in the list; otherwise -1.
		/// </returns>
		public int IndexOf(Motion<T, TDerivative> item)
		{
			if (item.Order == m_collectionToAdapt.Order)
			{
				for (int i = 0; i < m_collectionToAdapt.Value.Count; ++i)
				{
					// The value is compared first. Derivative orders are checked only while
					// everything so far matches.
					bool itemMatches = item.Value.Equals(m_collectionToAdapt.Value[i]);
					for (int currentOrder = 1; itemMatches && (currentOrder <= item.Order); ++currentOrder)
						itemMatches = item[currentOrder].Equals(m_collectionToAdapt[currentOrder][i]);

					if (itemMatches)
						return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Inserts an item to the <see cref="T:System.Collections.Generic.IList`1"/> at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which item should be inserted.</param>
		/// <param name="item">The  object to insert into the <see cref="T:System.Collections.Generic.IList`1"/>.</param>
		/// <exception cref="T:System.ArgumentOutOfRangeException">
		/// index is not a valid index in the <see cref="T:System.Collections.Generic.IList`1"/>.
		/// </exception>
		/// <exception cref="T:System.NotSupportedException">
		/// The <see cref="T:System.Collections.Generic.IList`1"/> is read-only.
		/// </exception>
		public void Insert(int index, Motion<T, TDerivative> item)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Removes the <see cref="T:System.Collections.Generic.IList`1"/> item at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the item to remove.</param>
		/// <exception cref="T:System.ArgumentOutOfRangeException">
		/// index is not a valid index in the <see cref="T:System.Collections.Generic.IList`1"/>.
		/// </exception>
		/// <exception cref="T:System.NotSupportedException">
		/// The <see cref="T:System.Collections.Generic.IList`1"/> is read-only.
		/// </exception>
		public void RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Adds an item to the <see cref="T:System.Collections.Generic.ICollection`1"/>.
		/// </summary>
		/// <param name="item">The  object to add to the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
		/// <exception cref="T:System.NotSupportedException">
		/// The <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only.
		/// </exception>
		public void Add(Motion<T, TDerivative> item)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Removes all items from the <see cref="T:System.Collections.Generic.ICollection`1"/>.
		/// </summary>
		/// <exception cref="T:System.NotSupportedException">
		/// The <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only.
		/// </exception>
		public void Clear()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1"/> contains a specific value.
		/// </summary>
		/// <param name="item">The  object to locate in the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
		/// <returns>
		/// True if item is found in the <see cref="T:System.Collections.Generic.ICollection`1"/>; otherwise, false.
		/// </returns>
		public bool Contains(Motion<T, TDerivative> item)
		{
			return IndexOf(item) >= 0;
		}

		/// <summary>
		/// Copies the elements of the <see cref="T:System.Collections.Generic.ICollection`1"/> to an <see cref="T:System.Array"/>, starting at a particular <see cref="T:System.Array"/> index.
		/// </summary>
		/// <param name="array">
		/// The one-dimensional  that is the destination of the elements copied from <see cref="T:System.Collections.Generic.ICollection`1"/>. The  must have zero-based indexing.
		/// </param>
		/// <param name="arrayIndex">
		/// The zero-based index in array at which copying begins.
		/// </param>
		public void CopyTo(Motion<T, TDerivative>[] array, int arrayIndex)
		{
			// Same bounds behaviour as the single-type adapter: no checks beyond the array's own.
			for (int i = 0; i < Count; ++i)
				array[i + arrayIndex] = this[i];
		}

		/// <summary>
		/// Removes the first occurrence of a specific object from the <see cref="T:System.Collections.Generic.ICollection`1"/>.
		/// </summary>
		/// <returns>
		/// True if item was successfully removed from the <see cref="T:System.Collections.Generic.ICollection`1"/>; otherwise, false. This method also returns false if item is not found in the original <see cref="T:System.Collections.Generic.ICollection`1"/>.
		/// </returns>
		/// <param name="item">The  object to remove from the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
		public bool Remove(Motion<T, TDerivative> item)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
		/// </returns>
		public IEnumerator<Motion<T, TDerivative>> GetEnumerator()
		{
			for (int i = 0; i < Count; ++i)
				yield return this[i];
		}

		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
		/// </returns>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
