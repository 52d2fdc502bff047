/*
 * Represents the dictionary with no entries, answering both the public dictionary operations and
 * the internal node operations. Lookups find nothing, and removals return this same instance.
 * Adding builds a single value node that becomes the new one-entry dictionary.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace VALLELOR.Foundation.Infrastructure.Threading
{
    internal sealed class PersistentDictionaryEmptyNode<TKey, TValue> : PersistentDictionary<TKey, TValue>
    {
        #region Instance Members

        public override int Count
        {
            get
            {
                return 0;
            }
        }

        #endregion Instance Members

        #region Instance Methods

        [CSToJavaUseNullForDefaultGenericTypeValue("TValue")]
        public override bool TryGetValue(
            TKey key,
            out TValue value)
        {
            // No key is ever present, so value gets TValue's default and false is returned.
            value = default(TValue);
            return false;
        }

        public override PersistentDictionary<TKey, TValue> Add(
            TKey key,
            TValue value,
            out PersistentDictionaryAddResult result)
        {
            // Any added key is new here, so the result is NewKey, and the returned one-entry value
            // node takes the place of this instance.
            result = PersistentDictionaryAddResult.NewKey;
            return new PersistentDictionaryValueNode<TKey, TValue>(key, value);
        }

        public override PersistentDictionary<TKey, TValue> Remove(
            TKey key)
        {
            // Removing from an empty dictionary changes nothing, so the same instance comes back.
            return this;
        }

        public override IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return new EmptyEnumerator();
        }

        internal override PersistentDictionaryValueNode<TKey, TValue> Find(
            int hashCode,
            TKey key)
        {
            return null;
        }

        internal override PersistentDictionaryNode<TKey, TValue> Add(
            int hashCode,
            int level,
            TKey key,
            TValue value,
            out bool valueReplaced)
        {
            // hashCode and level are ignored: a single entry needs no branching.
            valueReplaced = false;
            return new PersistentDictionaryValueNode<TKey, TValue>(key, value);
        }

        internal override PersistentDictionaryNode<TKey, TValue> Remove(
            int hashCode,
            int level,
            TKey key)
        {
            return this;
        }

        internal override PersistentDictionaryNode<TKey, TValue>[] GetChildNodes()
        {
            // Null rather than an empty array, so code walking child nodes must check for it.
            return null;
        }

        #endregion Instance Methods

        /// <summary>
        /// Yields nothing: MoveNext is always false, so Current, and the non-generic Current that
        /// forwards to it, always throw InvalidOperationException.
        /// </summary>
        private sealed class EmptyEnumerator : IEnumerator<KeyValuePair<TKey, TValue>>
        {
            #region Interface Members - IEnumerator<KeyValuePair<TKey,TValue>>

            public KeyValuePair<TKey, TValue> Current
            {
                get { throw new System.InvalidOperationException(); }
            }

            #endregion Interface Members - IEnumerator<KeyValuePair<TKey,TValue>>

            #region Interface Members - IEnumerator

            object System.Collections.IEnumerator.Current
            {
                get { return this.Current; }
            }

            #endregion Interface Members - IEnumerator

            #region Interface Members - IDisposable

            public void Dispose()
            {
            }

            #endregion Interface Members - IDisposable

            #region Interface Methods - IEnumerator

            public bool MoveNext()
            {
                return false;
            }

            /// <summary>
            /// Nothing to rewind, since no position is ever reached.
            /// </summary>
            public void Reset()
            {
            }

            #endregion Interface Methods - IEnumerator
        }
    }
}
