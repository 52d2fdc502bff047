/*
 * Serves as the base for objects that are compared and hashed by definition rather than by
 * reference. It supplies freezing, a cached definition hash, and static helpers that compare or
 * hash single values, sequences and dictionaries by definition. Derived classes supply Clone,
 * EnumerateDependencies, ComputeCurrentDefinitionHashCode and CheckForSameDefinition, and the
 * public IsSameDefinition and GetDefinitionHashCode wrap the last two. Once the object is frozen,
 * mutators that call ThrowIfFrozen refuse changes, which lets the computed hash be cached.
 */
using System;
using System.Collections.Generic;

namespace VALLELOR.Foundation.Infrastructure
{
    public abstract class DefinitionalObject : ICloneWithContext, IFreezable, IEquatableDefinition, IEnumerateDependencies
    {
        private bool m_isFrozen;
        readonly private object m_lockObj = new object();
        /// <summary>
        /// Definition hash state: 0 means not cached, 1 marks a computation in progress, and any
        /// other value is the cached hash of a frozen object.
        /// </summary>
        private int m_hashCode;

        public abstract object Clone(CopyContext context);
        public abstract void EnumerateDependencies(DependencyEnumerator enumerator);
        protected abstract int ComputeCurrentDefinitionHashCode();
        protected abstract bool CheckForSameDefinition(DefinitionalObject other);

        public bool IsFrozen
        {
            get { return m_isFrozen; }
        }

        protected DefinitionalObject()
        {
        }

        protected DefinitionalObject(DefinitionalObject existingInstance, CopyContext context)
        {
            if (existingInstance == null)
            {
                throw new ArgumentNullException("existingInstance");
            }
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            context.AddObjectMapping(existingInstance, this);
            m_hashCode = existingInstance.m_hashCode;
            // A value of 1 means the source is computing its hash; taking the source's lock waits
            // for a computation on another thread to finish, then the settled value is read again.
            if (m_hashCode == 1)
            {
                lock (existingInstance.m_lockObj)
                {
                    m_hashCode = existingInstance.m_hashCode;
                }
            }
        }

        public void Freeze()
        {
            // Freezing does not compute the hash; the first GetDefinitionHashCode call after this
            // computes it and keeps it.
            m_isFrozen = true;
            FreezeAggregatedObjects();
        }

        public bool IsSameDefinition(object other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            DefinitionalObject definition = other as DefinitionalObject;
            // Reference equality short-circuits first; otherwise a null or non-DefinitionalObject
            // other is never the same definition.
            return definition != null && CheckForSameDefinition(definition);
        }

        public int GetDefinitionHashCode()
        {
            // Fast path: a frozen object with a cached hash returns it without locking; unfrozen
            // objects recompute on every call because their definition can still change.
            if (m_hashCode == 0 || m_hashCode == 1 || !m_isFrozen)
            {
                lock (m_lockObj)
                {
                    if (m_hashCode == 1)
                    {
                        // We've called into our method again within the same thread.
                        return 1;
                    }
                    if (m_hashCode == 0 || !m_isFrozen)
                    {
                        m_hashCode = 1; // We're about to get the actual hash code.
                        int hashCode = ComputeCurrentDefinitionHashCode();
                        // Only a frozen definition keeps its hash, since an unfrozen one can still change.
                        m_hashCode = m_isFrozen ? hashCode : 0;
                        return hashCode;
                    }
                }
            }

            // This is reached without locking on the fast path, or after the lock when another
            // thread cached the hash while this one waited.
            return m_hashCode;
        }

        protected void ThrowIfFrozen()
        {
            if (m_isFrozen)
            {
                throw new ObjectFrozenException(this);
            }
        }

        protected virtual void FreezeAggregatedObjects()
        {
        }

        public static bool AreSameDefinition(IEquatableDefinition first, object second)
        {
            if (first == null)
            {
                // Two nulls are the same definition; a null and a non-null are not.
                return second == null;
            }

            return first.IsSameDefinition(second);
        }

        public static bool AreSameDefinition(object first, object second)
        {
            IEquatableDefinition definition = first as IEquatableDefinition;
            if (definition != null)
            {
                return AreSameDefinition(definition, second);
            }
            // Values that do not implement IEquatableDefinition fall back to Object.Equals, which
            // also treats two nulls as equal.
            return Object.Equals(first, second);
        }

        public static bool CollectionItemsAreSameDefinition<T>(System.Collections.Generic.IEnumerable<T> first, System.Collections.Generic.IEnumerable<T> second)
        {
            if (first == null)
            {
                return second == null;
            }

            // try to use the count property if we can.
            ICollection<T> firstCollection = first as ICollection<T>;
            // When first is a collection, second must be one of equal count; a List compared with
            // a plain iterator over the same items therefore returns false.
            if (firstCollection != null)
            {
                ICollection<T> secondCollection = second as ICollection<T>;
                if (secondCollection == null || firstCollection.Count != secondCollection.Count)
                {
                    return false;
                }
            }

            using (System.Collections.Generic.IEnumerator<T> firstEnumerator = first.GetEnumerator())
            using (System.Collections.Generic.IEnumerator<T> secondEnumerator = second.GetEnumerator())
            {
                // Items are compared pairwise in order, so the same items in a different order are
                // not the same definition.
                while (firstEnumerator.MoveNext())
                {
                    if (!secondEnumerator.MoveNext())
                    {
                        return false;
                    }
                    if (!AreSameDefinition(firstEnumerator.Current, secondEnumerator.Current))
                    {
                        return false;
                    }
                }

                // The comparison fails if second still has items after first is exhausted.
                return !secondEnumerator.MoveNext();
            }
        }

        public static bool DictionaryItemsAreSameDefinition<TKey, TValue>(Dictionary<TKey, TValue> first, Dictionary<TKey, TValue> second)
        {
            if (first == null)
            {
                return second == null;
            }

            if (first.Count != second.Count)
            {
                return false;
            }

            TValue secondItem;
            // Lookup is by key, so the result does not depend on either dictionary's enumeration
            // order; values are then compared by definition.
            foreach (TKey key in first.Keys)
            {
                if (!second.TryGetValue(key, out secondItem))
                {
                    return false;
                }
                if (!AreSameDefinition(first[key], secondItem))
                {
                    return false;
                }
            }
            return true;
        }

        public static int GetDefinitionHashCode(IEquatableDefinition o)
        {
            if (o == null)
            {
                return 0;
            }
            else
            {
                return o.GetDefinitionHashCode();
            }
        }

        public static int GetDefinitionHashCode(object o)
        {
            IEquatableDefinition definition = o as IEquatableDefinition;
            if (o == null)
            {
                return 0;
            }
            else if (definition != null)
            {
                return definition.GetDefinitionHashCode();
            }
            else
            {
                // Objects without a definition hash use their ordinary GetHashCode.
                return o.GetHashCode();
            }
        }

        public static int GetCollectionHashCode<T>(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                return 0;
            }

            int hashCode = 0;
            // T is unconstrained, so each item goes through the object overload, which checks for
            // IEquatableDefinition at run time. The combination is order sensitive, and an empty
            // collection hashes to 0 like null.
            foreach (T item in collection)
            {
                hashCode = HashCode.Combine(hashCode, GetDefinitionHashCode(item));
            }
            return hashCode;
        }

        public static int GetDictionaryHashCode<TKey, TValue>(Dictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null)
            {
                return 0;
            }

            // Keys are sorted so the hash does not depend on the dictionary's enumeration order;
            // List.Sort uses the default comparer, so key types must be comparable or Sort throws
            // InvalidOperationException.
            List<TKey> sortedKeyList = new List<TKey>(dictionary.Keys);
            sortedKeyList.Sort();

            int hashCode = 0;
            foreach (TKey key in sortedKeyList)
            {
                hashCode = HashCode.Combine(hashCode, GetDefinitionHashCode(key), GetDefinitionHashCode(dictionary[key]));
            }
            return hashCode;
        }
    }
}
