using System.Collections;
using System.Collections.Generic;

namespace VALLELOR.Foundation.Infrastructure.Threading
{
    /// <summary>
    /// What <see cref="PersistentDictionary{TKey,TValue}.Add"/> did.
    /// </summary>
    internal enum PersistentDictionaryAddResult
    {
        /// <summary>The key was absent and has been added.</summary>
        NewKey,

        /// <summary>The key was present; its value has been replaced.</summary>
        ExistingKeyNewValue
    }

    /// <summary>
    /// A dictionary that never changes: Add and Remove return a new dictionary and leave this one
    /// as it was, so it can be read on several threads without locks.
    /// </summary>
    internal abstract class PersistentDictionary<TKey, TValue> : PersistentDictionaryNode<TKey, TValue>, IEnumerable<KeyValuePair<TKey, TValue>>
    {
        /// <summary>
        /// The empty dictionary.
        /// </summary>
        public static readonly PersistentDictionary<TKey, TValue> Empty = new PersistentDictionaryEmptyNode<TKey, TValue>();

        /// <summary>
        /// Gets the number of entries.
        /// </summary>
        public abstract int Count { get; }

        /// <summary>
        /// Gets the value of a key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value, or the default value if the key is absent.</param>
        /// <returns>True if the key is present.</returns>
        public abstract bool TryGetValue(TKey key, out TValue value);

        /// <summary>
        /// Returns a dictionary with the pair added, or with the key's value replaced.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <param name="result">Whether the key was new or its value was replaced.</param>
        public abstract PersistentDictionary<TKey, TValue> Add(TKey key, TValue value, out PersistentDictionaryAddResult result);

        /// <summary>
        /// Returns a dictionary without the key; this one if the key is absent.
        /// </summary>
        /// <param name="key">The key.</param>
        public abstract PersistentDictionary<TKey, TValue> Remove(TKey key);

        /// <summary>
        /// Enumerates the entries.
        /// </summary>
        public abstract IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A dictionary of two or more entries: the top node of the trie and the count.
    /// </summary>
    internal sealed class PersistentDictionaryRootNode<TKey, TValue> : PersistentDictionary<TKey, TValue>
    {
        private readonly PersistentDictionaryNode<TKey, TValue> m_root;
        private readonly int m_count;

        public PersistentDictionaryRootNode(PersistentDictionaryNode<TKey, TValue> root, int count)
        {
            m_root = root;
            m_count = count;
        }

        public override int Count
        {
            get { return m_count; }
        }

        [CSToJavaUseNullForDefaultGenericTypeValue("TValue")]
        public override bool TryGetValue(TKey key, out TValue value)
        {
            PersistentDictionaryValueNode<TKey, TValue> node = m_root.Find(key.GetHashCode(), key);
            if (node == null)
            {
                value = default(TValue);
                return false;
            }
            value = node.Value;
            return true;
        }

        public override PersistentDictionary<TKey, TValue> Add(TKey key, TValue value, out PersistentDictionaryAddResult result)
        {
            bool valueReplaced;
            PersistentDictionaryNode<TKey, TValue> newRoot = m_root.Add(key.GetHashCode(), 0, key, value, out valueReplaced);
            result = valueReplaced ? PersistentDictionaryAddResult.ExistingKeyNewValue : PersistentDictionaryAddResult.NewKey;
            return new PersistentDictionaryRootNode<TKey, TValue>(newRoot, valueReplaced ? m_count : m_count + 1);
        }

        public override PersistentDictionary<TKey, TValue> Remove(TKey key)
        {
            PersistentDictionaryNode<TKey, TValue> newRoot = m_root.Remove(key.GetHashCode(), 0, key);
            if (ReferenceEquals(newRoot, m_root))
            {
                return this;
            }
            if (newRoot == null)
            {
                return Empty;
            }
            // The trie compacts as it shrinks, so a single remaining entry is a value node.
            PersistentDictionaryValueNode<TKey, TValue> single = newRoot as PersistentDictionaryValueNode<TKey, TValue>;
            if (m_count == 2 && single != null)
            {
                return single;
            }
            return new PersistentDictionaryRootNode<TKey, TValue>(newRoot, m_count - 1);
        }

        public override IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            Stack<PersistentDictionaryNode<TKey, TValue>> pending = new Stack<PersistentDictionaryNode<TKey, TValue>>();
            pending.Push(m_root);
            while (pending.Count > 0)
            {
                PersistentDictionaryNode<TKey, TValue> node = pending.Pop();
                PersistentDictionaryValueNode<TKey, TValue> valueNode = node as PersistentDictionaryValueNode<TKey, TValue>;
                if (valueNode != null)
                {
                    yield return new KeyValuePair<TKey, TValue>(valueNode.Key, valueNode.Value);
                    continue;
                }
                PersistentDictionaryNode<TKey, TValue>[] children = node.GetChildNodes();
                if (children != null)
                {
                    for (int i = children.Length - 1; i >= 0; --i)
                    {
                        pending.Push(children[i]);
                    }
                }
            }
        }

        internal override PersistentDictionaryValueNode<TKey, TValue> Find(int hashCode, TKey key)
        {
            return m_root.Find(hashCode, key);
        }

        internal override PersistentDictionaryNode<TKey, TValue> Add(int hashCode, int level, TKey key, TValue value, out bool valueReplaced)
        {
            return m_root.Add(hashCode, level, key, value, out valueReplaced);
        }

        internal override PersistentDictionaryNode<TKey, TValue> Remove(int hashCode, int level, TKey key)
        {
            return m_root.Remove(hashCode, level, key);
        }

        internal override PersistentDictionaryNode<TKey, TValue>[] GetChildNodes()
        {
            return new PersistentDictionaryNode<TKey, TValue>[] { m_root };
        }
    }
}
