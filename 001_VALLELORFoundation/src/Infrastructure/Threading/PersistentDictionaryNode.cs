namespace VALLELOR.Foundation.Infrastructure.Threading
{
    /// <summary>
    /// A node of the hash trie behind <see cref="PersistentDictionary{TKey,TValue}"/>. Nodes never
    /// change; Add and Remove return new nodes that share the unchanged parts. Each level of the
    /// trie takes five more bits of the key's hash code.
    /// </summary>
    internal abstract class PersistentDictionaryNode<TKey, TValue>
    {
        /// <summary>
        /// Finds the value node of the key.
        /// </summary>
        /// <param name="hashCode">The key's hash code, shifted right five bits per level already passed.</param>
        /// <param name="key">The key.</param>
        /// <returns>The value node, or null if the key is absent.</returns>
        internal abstract PersistentDictionaryValueNode<TKey, TValue> Find(int hashCode, TKey key);

        /// <summary>
        /// Returns a node that holds the entries of this one plus the given pair.
        /// </summary>
        /// <param name="hashCode">The key's full hash code.</param>
        /// <param name="level">The number of hash bits used by the levels above this node.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <param name="valueReplaced">True if the key was present and its value was replaced.</param>
        internal abstract PersistentDictionaryNode<TKey, TValue> Add(int hashCode, int level, TKey key, TValue value, out bool valueReplaced);

        /// <summary>
        /// Returns a node without the key: this node if the key is absent, null if nothing is left.
        /// </summary>
        /// <param name="hashCode">The key's full hash code.</param>
        /// <param name="level">The number of hash bits used by the levels above this node.</param>
        /// <param name="key">The key.</param>
        internal abstract PersistentDictionaryNode<TKey, TValue> Remove(int hashCode, int level, TKey key);

        /// <summary>
        /// Gets the child nodes, or null for a node without children. The array must not be changed.
        /// </summary>
        internal abstract PersistentDictionaryNode<TKey, TValue>[] GetChildNodes();

        /// <summary>
        /// Counts the set bits of a value.
        /// </summary>
        internal static int CountBits(int value)
        {
            uint v = (uint)value;
            v = v - ((v >> 1) & 0x55555555u);
            v = (v & 0x33333333u) + ((v >> 2) & 0x33333333u);
            return (int)((((v + (v >> 4)) & 0x0F0F0F0Fu) * 0x01010101u) >> 24);
        }

        /// <summary>
        /// Counts the zero bits below the lowest set bit of a value (32 for zero).
        /// </summary>
        internal static int CountTrailingZeros(int value)
        {
            if (value == 0)
            {
                return 32;
            }
            return CountBits((value & -value) - 1);
        }
    }
}
