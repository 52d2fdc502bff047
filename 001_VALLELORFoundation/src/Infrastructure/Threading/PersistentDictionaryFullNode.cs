#define THREADING

namespace VALLELOR.Foundation.Infrastructure.Threading
{
#if THREADING
    internal sealed class PersistentDictionaryFullNode<TKey, TValue>
        : PersistentDictionaryNode<TKey, TValue>
    {
        public readonly PersistentDictionaryNode<TKey, TValue>[] Children;

        public PersistentDictionaryFullNode(PersistentDictionaryNode<TKey, TValue>[] children)
        {
            Children = children;
        }

        internal override PersistentDictionaryValueNode<TKey, TValue> Find(int hashCode, TKey key)
        {
            return Children[hashCode & 0x1F].Find(hashCode >> 5, key);
        }

        internal override PersistentDictionaryNode<TKey, TValue> Add(
            int hashCode,
            int level,
            TKey key,
            TValue value,
            out bool valueReplaced)
        {
            var index = (hashCode >> level) & 0x1F;
            var result = Children[index].Add(hashCode, level + 5, key, value, out valueReplaced);

            var children = new PersistentDictionaryNode<TKey, TValue>[32];
            System.Array.Copy(Children, children, 32);
            children[index] = result;

            return new PersistentDictionaryFullNode<TKey, TValue>(children);
        }

        internal override PersistentDictionaryNode<TKey, TValue> Remove(int hashCode, int level, TKey key)
        {
            var index = (hashCode >> level) & 0x1F;
            var result = Children[index].Remove(hashCode, level + 5, key);
            if (result == null)
            {
                var children = new PersistentDictionaryNode<TKey, TValue>[31];
                System.Array.Copy(Children, children, index);
                System.Array.Copy(Children, index + 1, children, index, 31 - index);
                var flag = 1 << index;

                return new PersistentDictionaryIndexNode<TKey, TValue>(~flag, children);
            }

            if (result != Children[index])
            {
                var children = new PersistentDictionaryNode<TKey, TValue>[32];
                System.Array.Copy(Children, children, 32);
                children[index] = result;
                return new PersistentDictionaryFullNode<TKey, TValue>(children);
            }

            return this;
        }

        internal override PersistentDictionaryNode<TKey, TValue>[] GetChildNodes()
        {
            return Children;
        }
    }
#endif
}
