/*
 * Holds, as one node of a persistent hash trie, entries whose keys share one full hash code, kept
 * in an unsorted array and searched linearly with object.Equals. No operation changes this node.
 * Add and Remove build new arrays and nodes, and return this itself when nothing changed. Add with
 * a different hash splits the node into an index node, or into a path node when both hashes agree
 * in the current five-bit slice. Remove turns a two-entry node into the surviving value node.
 */
using System;

namespace VALLELOR.Foundation.Infrastructure.Threading
{
    internal sealed class PersistentDictionaryCollisionNode<TKey, TValue> : PersistentDictionaryNode<TKey, TValue>
    {
        #region Instance Members

        /// <summary>
        /// Entries in insertion order; Add and Remove treat the hash code of ValueNodes[0].Key as
        /// the hash every entry shares.
        /// </summary>
        public readonly PersistentDictionaryValueNode<TKey, TValue>[] ValueNodes;

        #endregion Instance Members

        #region Constructors

        public PersistentDictionaryCollisionNode(
            PersistentDictionaryValueNode<TKey, TValue>[] valueNodes) :
            base()
        {
            this.ValueNodes = valueNodes;
        }

        #endregion Constructors

        #region Instance Methods

        internal override PersistentDictionaryValueNode<TKey, TValue> Find(
            int hashCode,
            TKey key)
        {
            // hashCode is not needed here: all entries share one hash, so only key equality
            // decides.
            for (int i = 0; i < this.ValueNodes.Length; ++i)
            {
                PersistentDictionaryValueNode<TKey, TValue> valueNode = this.ValueNodes[i];
                if (object.Equals(key, valueNode.Key))
                {
                    return valueNode;
                }
            }
            return null;
        }

        internal override PersistentDictionaryNode<TKey, TValue> Add(
            int hashCode,
            int level,
            TKey key,
            TValue value,
            out bool valueReplaced)
        {
            // Same full hash: a matching key has its slot replaced in a copy, otherwise the entry
            // is appended to a copy one longer.
            if (hashCode == this.ValueNodes[0].Key.GetHashCode())
            {
                int keyIndex = -1;
                for (int i = 0; i < this.ValueNodes.Length; ++i)
                {
                    if (object.Equals(this.ValueNodes[i].Key, key))
                    {
                        keyIndex = i;
                        break;
                    }
                }
                if (keyIndex >= 0)
                {
                    valueReplaced = true;
                    PersistentDictionaryValueNode<TKey, TValue>[] replacedValues = new PersistentDictionaryValueNode<TKey, TValue>[this.ValueNodes.Length];
                    Array.Copy(this.ValueNodes, replacedValues, this.ValueNodes.Length);
                    replacedValues[keyIndex] = new PersistentDictionaryValueNode<TKey, TValue>(key, value);
                    return new PersistentDictionaryCollisionNode<TKey, TValue>(replacedValues);
                }
                PersistentDictionaryValueNode<TKey, TValue>[] extendedValues = new PersistentDictionaryValueNode<TKey, TValue>[this.ValueNodes.Length + 1];
                Array.Copy(this.ValueNodes, extendedValues, this.ValueNodes.Length);
                extendedValues[this.ValueNodes.Length] = new PersistentDictionaryValueNode<TKey, TValue>(key, value);
                valueReplaced = false;
                return new PersistentDictionaryCollisionNode<TKey, TValue>(extendedValues);
            }
            // Different hash: compare the five bits at this level. E.g. at level 0, new slice 3
            // and existing slice 9 give bitmap (1<<9)|(1<<3) with children ordered [new, this], in
            // ascending slice order.
            int idx = (hashCode >> level) & 31;
            int existingIdx = (this.ValueNodes[0].Key.GetHashCode() >> level) & 31;
            PersistentDictionaryNode<TKey, TValue>[] res;
            if (idx > existingIdx)
            {
                res = new PersistentDictionaryNode<TKey, TValue>[2] { this, new PersistentDictionaryValueNode<TKey, TValue>(key, value) };
            }
            else if (idx < existingIdx)
            {
                res = new PersistentDictionaryNode<TKey, TValue>[2] { new PersistentDictionaryValueNode<TKey, TValue>(key, value), this };
            }
            else
            {
                // Equal slices cannot be told apart here, so a path node for slice idx wraps a
                // retry at level + 5; recursion ends at the first level where the two hashes
                // differ.
                return new PersistentDictionaryPathNode<TKey, TValue>(
                    idx,
                    this.Add(hashCode, level + 5, key, value, out valueReplaced));
            }
            valueReplaced = false;
            return new PersistentDictionaryIndexNode<TKey, TValue>(
                (1 << existingIdx) | (1 << idx),
                res);
        }

        internal override PersistentDictionaryNode<TKey, TValue> Remove(
            int hashCode,
            int level,
            TKey key)
        {
            // A key with another hash cannot be among these entries, so nothing changes.
            if (hashCode != this.ValueNodes[0].Key.GetHashCode())
            {
                return this;
            }
            for (int i = 0; i < this.ValueNodes.Length; ++i)
            {
                if (object.Equals(key, this.ValueNodes[i].Key))
                {
                    // Removing from two entries leaves a single value node rather than a one-entry
                    // collision node.
                    if (this.ValueNodes.Length != 2)
                    {
                        PersistentDictionaryValueNode<TKey, TValue>[] res = new PersistentDictionaryValueNode<TKey, TValue>[this.ValueNodes.Length - 1];
                        // Copy the entries before i, then those after i, into an array one
                        // shorter.
                        Array.Copy(this.ValueNodes, 0, res, 0, i);
                        Array.Copy(this.ValueNodes, i + 1, res, i, res.Length - i);
                        return new PersistentDictionaryCollisionNode<TKey, TValue>(res);
                    }
                    return (i == 0 ? this.ValueNodes[1] : this.ValueNodes[0]);
                }
            }
            // Key absent: returning this lets a parent see by reference that nothing was removed.
            return this;
        }

        internal override PersistentDictionaryNode<TKey, TValue>[] GetChildNodes()
        {
            // Returns the node's own array, not a copy.
            return this.ValueNodes;
        }

        #endregion Instance Methods
    }
}
