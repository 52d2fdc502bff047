using System;
using System.Diagnostics.CodeAnalysis;

namespace VALLELOR.Foundation.Propagators
{
	/// <summary>
	/// An array which refers to certain indices in a full-sized state array.  Designed to look like the <see cref="PropagationState"/> array (the native state array for the celestial model framework.)
	/// </summary>
	[CSToJavaImmutableValueType]
	public struct PropagationStateArray
	{
		private readonly double[] m_state;
		private readonly int[] m_indices;

		/// <summary>
		/// Gets or sets a state element based on its location in a relative array
		/// </summary>
		public double this[int index]
		{
			// Reads and writes go through the index map into the shared full array, so a set here
			// changes the overall state seen by every other view over that array.
			get { return m_state[m_indices[index]]; }
			set { m_state[m_indices[index]] = value; }
		}

		/// <summary>
		/// Gets the length of the relative array
		/// </summary>
		public int Length
		{
			get { return m_indices.Length; }
		}

		/// <summary>
		/// Gets the full state array.  The array may be larger than the relative array represented by this instance.  
		/// </summary>
		public double[] OverallState
		{
			get { return m_state; }
		}

		/// <summary>
		/// Gets an array of indices into indicating where to find each member of this relative state array.
		/// </summary>
		public int[] IndicesIntoOverallState
		{
			get { return m_indices; }
		}

		/// <summary>
		/// Create a relative state array.
		///  </summary>
		/// <param name="state">The entire state array</param>
		/// <param name="indices">An array indicating where each element of this relative state can be found in the entire state array</param>
		public PropagationStateArray(double[] state, int[] indices)
		{
			// Neither array is copied; the caller keeps both, and later changes to them show
			// through this view.
			m_state = state;
			m_indices = indices;
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			if (obj is PropagationStateArray)
			{
				PropagationStateArray other = (PropagationStateArray)obj;
				// Equality compares the two array references, not their contents, so views built
				// over equal but separate arrays compare unequal.
				return (other.m_indices == m_indices && other.m_state == m_state);
			}
			return false;
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			// The hash mixes the state array's identity with the index values; XOR makes it
			// independent of index order.
			int code = m_state.GetHashCode();
			for (int i = 0; i < m_indices.Length; ++i)
				code ^= m_indices[i].GetHashCode();
			return code;
		}

		/// <inheritdoc />
		public static bool operator ==(PropagationStateArray left, PropagationStateArray right)
		{
			return left.Equals(right);
		}

		/// <inheritdoc />
		public static bool operator !=(PropagationStateArray left, PropagationStateArray right)
		{
			return !left.Equals(right);
		}
	}
}
