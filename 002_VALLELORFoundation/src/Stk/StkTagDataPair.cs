using System;

namespace VALLELOR.Foundation.Stk
{
    /// <summary>
    /// A pair of strings that represent an STK tag and corresponding data.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "Simple word pairs need no extension or comparison functions.")]
    internal struct StkTagDataPair : IEquatable<StkTagDataPair>
    {
        private readonly string m_tag;
        private readonly string m_data;

        /// <summary>
        /// Gets the tag.
        /// </summary>
        /// <value>The tag.</value>
        public string Tag
        {
            get { return m_tag; }
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>The data.</value>
        public string Data
        {
            get { return m_data; }
        }

        /// <summary>
        /// Initializes an instance of <see cref="StkTagDataPair" />.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="data">The data.</param>
        /// <exception cref="ArgumentNullException"><paramref name="tag" /> is null.  -or-  <paramref name="data" /> is null.</exception>
        public StkTagDataPair(string tag, string data)
        {
            // Both strings are required, so equality and hashing never meet null. A
            // default-constructed value still has null fields and would throw in GetHashCode.
            if (tag == null)
            {
                throw new ArgumentNullException("tag");
            }
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            m_tag = tag;
            m_data = data;
        }

        /// <summary>
        /// Indicates whether this instance and a specified object are equal.
        /// </summary>
        /// <returns>
        /// true if <paramref name="obj" /> and this instance are the same type and represent the same value; otherwise, false.
        /// </returns>
        /// <param name="obj">Another object to compare to. </param><filterpriority>2</filterpriority>
        public override bool Equals(object obj)
        {
            if (obj is StkTagDataPair)
            {
                var pair = (StkTagDataPair)obj;
                return Equals(pair);
            }
            return false;
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(StkTagDataPair other)
        {
            // Uses ordinal string equality, so case and culture differences make pairs unequal.
            return other.m_data == m_data && other.m_tag == m_tag;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer that is the hash code for this instance.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override int GetHashCode()
        {
            // Under XOR, a pair whose tag equals its data hashes to 0, and swapping tag and data
            // gives the same hash. Such pairs still compare unequal.
            return m_tag.GetHashCode() ^ m_data.GetHashCode();
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(StkTagDataPair left, StkTagDataPair right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(StkTagDataPair left, StkTagDataPair right)
        {
            return !left.Equals(right);
        }
    }
}
