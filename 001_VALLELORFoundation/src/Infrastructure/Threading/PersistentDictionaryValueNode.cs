using System.Collections;
using System.Collections.Generic;

namespace VALLELOR.Foundation.Infrastructure.Threading
{
    /// <summary>
    /// Leaf of the persistent hash trie, holding exactly one key and value. The fields are
    /// readonly, so every Add or Remove builds new nodes and leaves this node unchanged, along with
    /// any dictionary sharing it.
    /// </summary>
    internal sealed class PersistentDictionaryValueNode<TKey, TValue>: PersistentDictionary<TKey, TValue>
    {
        /// <summary>
        /// The key being stored in the node.
        /// </summary>
        public readonly TKey Key;
        /// <summary>
        /// The value being stored in the node.
        /// </summary>
        public readonly TValue Value;

        /// <summary>
        /// The number of elements in the dictionary.
        /// </summary>
        public override int Count
        {
            get { return 1; }
        }

        /// <summary>
        /// Initializes a new Value node.
        /// </summary>
        /// <param name="key">The key which will be stored in the new node.</param>
        /// <param name="value">The value which will be stored in the new node.</param>
        public PersistentDictionaryValueNode(TKey key, TValue value)
        {
            this.Key = key;
            this.Value = value;
        }

        /// <summary>
        /// Attempts to get a value associated with a given key.
        /// </summary>
        /// <param name="key">The key to retrieve a value for.</param>
        /// <param name="value">
        /// The value associated with the key, or the default value if the key does not exist in the dictionary.
        /// </param>
        /// <returns><see langword="true" /> if an object exists for the key, <see langword="false" /> otherwise.</returns>
        [CSToJavaUseNullForDefaultGenericTypeValue("TValue")]
        public override bool TryGetValue(TKey key, out TValue value)
        {
            // object.Equals tolerates null on either side, so this lookup does not throw for a
            // null key.
            if (object.Equals(key, Key))
            {
                value = Value;
                return true;
            }
            value = default(TValue);
            return false;
        }

        /// <summary>
        /// Adds a (key,value) pair to this persisent dictionary.
        /// </summary>
        /// <param name="key">The key to add to the persisent dictionary.</param>
        /// <param name="value">The value to add to the persisent dictionary.</param>
        /// <param name="result">Indicates the result from the Add operation.</param>
        /// <returns>The new persistent dictionary, with the key and value associated with a given key.</returns>
        public override PersistentDictionary<TKey, TValue> Add(TKey key, TValue value, out PersistentDictionaryAddResult result)
        {
            bool valueReplaced;
            // Starts at level 0. A null reference key throws here from GetHashCode.
            PersistentDictionaryNode<TKey, TValue> newNode = Add(key.GetHashCode(), 0, key, value, out valueReplaced);
            // At level 0, valueReplaced is true only when the full hash codes match and the keys
            // are equal. That branch returns a new value node, so the cast holds and the result
            // still holds one pair.
            if (valueReplaced)
            {
                result = PersistentDictionaryAddResult.ExistingKeyNewValue;
                return (PersistentDictionary<TKey, TValue>)newNode;
            }
            result = PersistentDictionaryAddResult.NewKey;
            // Otherwise both pairs are now present, so the root records a count of 2.
            return new PersistentDictionaryRootNode<TKey, TValue>(newNode, 2);
        }

        /// <summary>
        /// Removes the given key from the dictionary.
        /// </summary>
        /// <param name="key">The key to be removed.</param>
        /// <returns>The persistent dictionary which results from removing the key from the current dictionary (may be the same
        /// dictionary if the key is not contained within the dictionary).</returns>
        public override PersistentDictionary<TKey, TValue> Remove(TKey key)
        {
            if (object.Equals(key, this.Key))
            {
                // Removing the only key leaves the shared empty dictionary.
                return PersistentDictionary<TKey, TValue>.Empty;
            }
            // key wasn't found in the dictionary.
            return this;
        }

        /// <summary>
        /// Returns an enumerator that iterates through the dictionary.
        /// </summary>
        /// <returns>An <see cref="System.Collections.IEnumerator"/> object .</returns>
        public override IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // Each call gets its own enumerator, so separate enumerations of this node do not
            // interfere.
            return new OneElementEnumerator(new KeyValuePair<TKey, TValue>(Key, Value));
        }

        /// <summary>
        /// Gets the value node associated with a given key.
        /// </summary>
        /// <param name="hashCode">The hashCode of the key for which the value is desired.</param>
        /// <param name="key">The key for which the value is desired.</param>
        /// <returns>The value node corresponding to the key and its value, or <see langword = "null"/> if the key is not found.</returns>
        internal override
            PersistentDictionaryValueNode<TKey, TValue> Find(int hashCode, TKey key)
        {
            // we assert that hash codes are correct, so we don't check.
            if (!object.Equals(Key, key))
            {
                return null;
            }
            return this;
        }

        /// <summary>
        /// Adds a (key,value) pair to the persisent dictionary.
        /// </summary>
        /// <param name="hashCode">The hashCode of the key to add to the persisent dictionary.</param>
        /// <param name="level">The level of this node (0 for a root node).</param>
        /// <param name="key">The key of the key/value pair to add to the persisent dictionary.</param>
        /// <param name="value">The value of the key/value pair to add to the persisent dictionary.</param>
        /// <param name="valueReplaced">Set to <see langword="true" /> if a value was replaced within the
        /// dictionary, and <see langword="false" /> otherwise.</param>
        /// <returns>The new persistent dictionary node, with the key and value associated with a given
        /// key.  If the key is already in the dictionary, the key and value must match in the new dictionary.</returns>
        internal override PersistentDictionaryNode<TKey, TValue> Add(int hashCode, int level, TKey key, TValue value, out bool valueReplaced)
        {
            // step 1: figure out how we need to reorganize the map in order to add the new element.
            int newHash = (hashCode >> level) & 0x1f;
            // newHash above and oldHashPosition below each take five bits of a hash at this level,
            // giving a slot from 0 to 31. For example, hash 69 gives 69 & 31 = 5 at level 0 and
            // (69 >> 5) & 31 = 2 at level 5.
            TKey oldKey = this.Key;
            // The existing key's hash is recomputed here rather than stored, so keys must hash the
            // same way for as long as they are in the dictionary.
            int oldHash = oldKey.GetHashCode();
            int oldHashPosition = (oldHash >> level) & 0x1f;

            PersistentDictionary<TKey, TValue>[] children;

            // Children are ordered by slot number, so the array matches the ascending bits of the
            // mask built below.
            if (newHash > oldHashPosition)
            {
                children = new PersistentDictionary<TKey, TValue>[] {this, new PersistentDictionaryValueNode<TKey, TValue>(key, value)};
            }
            else if (newHash < oldHashPosition)
            {
                children = new PersistentDictionary<TKey, TValue>[] {new PersistentDictionaryValueNode<TKey, TValue>(key, value), this};
            }
            // the hash function has produced the same number for the new element and the existing element
            else
            {
                // if the two keys are not *actually* identical, we need to echo the "key" up the tree until it doesn't match
                // anymore (note that child nodes could get the same part of the hash inside their individual hashes, so they
                // could have collisions as well).
                if (hashCode != oldHash)
                {
                    // The slots match but the full hashes differ, so the pair is pushed one level
                    // deeper, five more bits, under a path node for this slot. Differing hashes
                    // differ in some bit, so this stops by level 30, whose slot holds bits 30 and
                    // 31.
                    return new PersistentDictionaryPathNode<TKey, TValue>(newHash, Add(hashCode, level + 5, key, value, out valueReplaced));
                }
                // the actual key stored  is equal to the existing element -- there are only two choices here - either we replace
                // the value in the node, or it's a collision
                if (object.Equals(key, Key))
                {
                    valueReplaced = true;
                    // value node is immutable, so we need to make a new node.
                    return new PersistentDictionaryValueNode<TKey, TValue>(key, value);
                }
                valueReplaced = false;
                // This is a hash collision, since within this node, we successfully hashed to different positions.
                // Since the hash code matches, this means that we know that even up to level X, we've matched the hashes of the two keys.
                // Keys must be absolutely identical for 2^32 steps (this means we have two keys with the same hash code).
                // Making a collision node means they're sequentially checked, which could be a performance issue, but things with hash
                // collisions are rare.
                PersistentDictionaryValueNode<TKey, TValue>[] newNode = new PersistentDictionaryValueNode<TKey, TValue>[] {this, new PersistentDictionaryValueNode<TKey, TValue>(key, value)};
                return new PersistentDictionaryCollisionNode<TKey, TValue>(newNode);
            }

            valueReplaced = false;
            // One bit per occupied slot. For example, slots 5 and 2 give (1 << 5) | (1 << 2) =
            // 0x24, with children in slot order 2 then 5.
            int mask = (1 << newHash) | (1 << oldHashPosition);
            // this can't be null, since we initialize it before
            return new PersistentDictionaryIndexNode<TKey, TValue>(mask, children);
        }

        /// <summary>
        /// Gets a new persistent dictionary with a given key removed, or <see langword="null" /> if it
        /// is not found in the current persistent dictionary.
        /// </summary>
        /// <param name="hashCode">The hashCode of the key to be removed.</param>
        /// <param name="level">The current level of the node.</param>
        /// <param name="key">The key to be removed.</param>
        /// <returns>The persistent dictionary which results from removing the key from the current dictionary (may be the same
        /// dictionary if the key is not contained within the dictionary).</returns>
        internal override PersistentDictionaryNode<TKey, TValue> Remove(int hashCode, int level, TKey key)
        {
            // A match returns null; a miss returns this node itself, unchanged.
            if (!object.Equals(key, Key))
            {
                // key is not in the dictionary
                return this;
            }

            return null;
        }

        /// <summary>
        /// Returns all of the child nodes of this node in a single array.
        /// <remarks>This method is used to recursively calculate the number of nodes in a
        /// dictionary, and produces the correct number only if the graph as described forms a tree with no cycles.
        /// As such, this represents a graph traversal algorithm with no visited node checking.</remarks>
        /// </summary>
        /// <returns>
        /// An array consisting of all of the child nodes of this node. If this node has
        /// no child nodes, the method may return <see langword="null" /> or an empty array.
        /// </returns>
        /// <remarks>
        /// The method is permitted to return <see langword="null" />. The nodes in the returned
        /// array may be inspected for their child nodes, and so on.
        /// </remarks>
        internal override PersistentDictionaryNode<TKey, TValue>[] GetChildNodes()
        {
            // A leaf has no children; returning null is allowed by the contract above.
            return null;
        }

        private sealed class OneElementEnumerator : IEnumerator<KeyValuePair<TKey, TValue>>
        {
            private KeyValuePair<TKey, TValue> m_value;
            private bool m_enumerated;

            public OneElementEnumerator(KeyValuePair<TKey, TValue> value)
            {
                m_value = value;
            }

            public KeyValuePair<TKey, TValue> Current
            {
                get
                {
                    // Current throws before the first MoveNext. Once MoveNext has returned true,
                    // Current keeps returning the pair, even after MoveNext later returns false.
                    if (m_enumerated)
                    {
                        return m_value;
                    }
                    else
                    {
                        throw new System.InvalidOperationException();
                    }
                }
            }

            object System.Collections.IEnumerator.Current
            {
                get { return Current; }
            }

            public void Dispose()
            {
            }

            public bool MoveNext()
            {
                // The single element is yielded once. The first call returns true and every later
                // call returns false until Reset.
                if (m_enumerated)
                {
                    return false;
                }
                m_enumerated = true;
                return true;
            }

            public void Reset()
            {
                // Rewinds, so the same enumerator can yield the pair again.
                m_enumerated = false;
            }
        }
    }
}
