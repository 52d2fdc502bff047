/*
 * Implements a sparse 32-way branch of a persistent hash trie. A bitmap marks which five-bit hash
 * slices have a child, and Children stores only those children, in ascending slice order. A
 * slice's position in Children is the count of set bitmap bits below it. Add and Remove copy the
 * array and return new nodes rather than changing this one. Add promotes to a full node at 32
 * children, and Remove collapses a node left with one child.
 */
using System;
using System.Collections.Generic;

namespace VALLELOR.Foundation.Infrastructure.Threading
{
    internal sealed class PersistentDictionaryIndexNode<TKey, TValue> : PersistentDictionaryNode<TKey, TValue>
    {
        #region Instance Members

        /// <summary>
        /// Bit i is set when slice i has a child; Add and Remove keep its set-bit count equal to
        /// Children.Length.
        /// </summary>
        public readonly int Bitmap;

        public readonly PersistentDictionaryNode<TKey, TValue>[] Children;

        #endregion Instance Members

        #region Constructors

        public PersistentDictionaryIndexNode(
            int bitmap,
            PersistentDictionaryNode<TKey, TValue>[] children) :
            base()
        {
            this.Bitmap = bitmap;
            this.Children = children;
        }

        #endregion Constructors

        #region Instance Methods

        internal override PersistentDictionaryValueNode<TKey, TValue> Find(
            int hashCode,
            TKey key)
        {
            // Find consumes the hash by shifting five bits per level instead of taking a level; C#
            // masks an int shift count to its low five bits, so this tests the bit for hashCode &
            // 31.
            int bit = 1 << hashCode;
            if ((this.Bitmap & bit) == 0)
            {
                return null;
            }
            // E.g. Bitmap 0b1011 and slice 3: the bits below are 0b0011, two of them set, so the
            // child is Children[2].
            return this.Children[PersistentDictionaryNode<TKey, TValue>.CountBits(this.Bitmap & (bit - 1))].Find(
                hashCode >> 5,
                key);
        }

        internal override PersistentDictionaryNode<TKey, TValue> Add(
            int hashCode,
            int level,
            TKey key,
            TValue value,
            out bool valueReplaced)
        {
            int index = (hashCode >> level) & 31;
            int bit = 1 << index;
            int idx = PersistentDictionaryNode<TKey, TValue>.CountBits(this.Bitmap & (bit - 1));
            // Slice occupied: in a copy, replace that child with the result of adding one level
            // deeper; the bitmap stays the same.
            if ((this.Bitmap & bit) != 0)
            {
                PersistentDictionaryNode<TKey, TValue>[] updatedChildren = new PersistentDictionaryNode<TKey, TValue>[this.Children.Length];
                Array.Copy(this.Children, updatedChildren, updatedChildren.Length);
                updatedChildren[idx] = updatedChildren[idx].Add(
                    hashCode,
                    level + 5,
                    key,
                    value,
                    out valueReplaced);
                return new PersistentDictionaryIndexNode<TKey, TValue>(this.Bitmap, updatedChildren);
            }
            // Slice free: insert a new value node at idx, shifting later children one place right,
            // and set the slice's bit.
            PersistentDictionaryNode<TKey, TValue>[] res = new PersistentDictionaryNode<TKey, TValue>[this.Children.Length + 1];
            Array.Copy(this.Children, res, idx);
            res[idx] = new PersistentDictionaryValueNode<TKey, TValue>(key, value);
            Array.Copy(
                this.Children,
                idx,
                res,
                idx + 1,
                this.Children.Length - idx);
            valueReplaced = false;
            // All 32 slices filled, so a full node, which needs no bitmap, replaces this one.
            if (res.Length == 32)
            {
                return new PersistentDictionaryFullNode<TKey, TValue>(res);
            }
            return new PersistentDictionaryIndexNode<TKey, TValue>(this.Bitmap | bit, res);
        }

        internal override PersistentDictionaryNode<TKey, TValue> Remove(
            int hashCode,
            int level,
            TKey key)
        {
            int index = (hashCode >> level) & 31;
            int bit = 1 << index;
            if ((this.Bitmap & bit) == 0)
            {
                return this;
            }
            int idx = PersistentDictionaryNode<TKey, TValue>.CountBits(this.Bitmap & (bit - 1));
            PersistentDictionaryNode<TKey, TValue> child = this.Children[idx].Remove(hashCode, level + 5, key);
            // A null child is treated as that child having become empty, so its slot and bit are
            // dropped.
            if (child == null)
            {
                if (this.Children.Length == 2)
                {
                    PersistentDictionaryNode<TKey, TValue> selectedChild = (idx == 0) ? this.Children[1] : this.Children[0];
                    // A lone value or collision node can stand in directly for this node; any
                    // other child is wrapped in a path node for its slice.
                    if (selectedChild is PersistentDictionaryValueNode<TKey, TValue> ||
                        selectedChild is PersistentDictionaryCollisionNode<TKey, TValue>)
                    {
                        return selectedChild;
                    }
                    // Bitmap & ~bit leaves only the survivor's bit, so its trailing-zero count is
                    // its slice; e.g. bits 2 and 7 with slice 2 removed give 7.
                    return new PersistentDictionaryPathNode<TKey, TValue>(
                        PersistentDictionaryNode<TKey, TValue>.CountTrailingZeros(this.Bitmap & ~bit),
                        selectedChild);
                }
                PersistentDictionaryNode<TKey, TValue>[] res = new PersistentDictionaryNode<TKey, TValue>[this.Children.Length - 1];
                Array.Copy(this.Children, 0, res, 0, idx);
                Array.Copy(
                    this.Children,
                    idx + 1,
                    res,
                    idx,
                    res.Length - idx);
                return new PersistentDictionaryIndexNode<TKey, TValue>(this.Bitmap & ~bit, res);
            }
            // A new child reference means something was removed below, so a copy with that child
            // replaced is returned; the same reference means nothing changed, and this is
            // returned.
            if (child != this.Children[idx])
            {
                PersistentDictionaryNode<TKey, TValue>[] res = new PersistentDictionaryNode<TKey, TValue>[this.Children.Length];
                Array.Copy(this.Children, res, res.Length);
                res[idx] = child;
                return new PersistentDictionaryIndexNode<TKey, TValue>(this.Bitmap, res);
            }
            return this;
        }

        internal override PersistentDictionaryNode<TKey, TValue>[] GetChildNodes()
        {
            return this.Children;
        }

        #endregion Instance Methods
    }
}
