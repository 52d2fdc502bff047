/*
 * A persistent hash trie node that holds one child under a single five-bit slot of the key hash.
 * No operation changes an existing node: each one returns this node when nothing changes, or
 * builds new nodes along the path.
 */
namespace VALLELOR.Foundation.Infrastructure.Threading
{
    internal sealed class PersistentDictionaryPathNode<TKey, TValue> : PersistentDictionaryNode<TKey, TValue>
    {
        /// <summary>
        /// The slot, 0 to 31, that Node sits under at this level.
        /// </summary>
        public readonly int Hash;
        public readonly PersistentDictionaryNode<TKey, TValue> Node;

        public PersistentDictionaryPathNode(int hash, PersistentDictionaryNode<TKey, TValue> node)
        {
            Hash = hash;
            Node = node;
        }

        internal override PersistentDictionaryValueNode<TKey, TValue> Find(int hashCode, TKey key)
        {
            // Find uses up hash bits by shifting: each level compares the low five bits and passes
            // the remaining bits down, whereas Add and Remove keep the full hash and advance level
            // by five.
            int hash = hashCode & 31;
            if (hash != Hash)
                return null;
            return Node.Find(hashCode >> 5, key);
        }

        internal override PersistentDictionaryNode<TKey, TValue> Add(int hashCode, int level, TKey key, 
                                                                     TValue value, out bool valueReplaced)
        {
            int hash = (hashCode >> level) & 31;
            if (hash == Hash)
            {
                return new PersistentDictionaryPathNode<TKey, TValue>(Hash, 
                    Node.Add(hashCode, level + 5, key, value, out valueReplaced));
            }
            PersistentDictionaryNode<TKey, TValue>[] childNodes;
            // Children are kept in ascending slot order to match the bitmap. For example, Hash 3
            // and a new key in slot 7 give bitmap 0x88 with Node first.
            if (hash > Hash) 
            {
                childNodes = new PersistentDictionaryNode<TKey, TValue>[] { Node, 
                                                                            new PersistentDictionaryValueNode<TKey, TValue>(key, value) };
            } 
            else 
            {
                childNodes = new PersistentDictionaryNode<TKey, TValue>[] { new PersistentDictionaryValueNode<TKey, TValue>(key, value), 
                                                                            Node };
            }
            // The new key gets a slot of its own, so no existing value was overwritten.
            valueReplaced = false;
            return new PersistentDictionaryIndexNode<TKey, TValue>(1 << hash | 1 << Hash, childNodes);
        }

        internal override PersistentDictionaryNode<TKey, TValue> Remove(int hashCode, int level, TKey key)
        {
            int hash = (hashCode >> level) & 31;
            if (hash == Hash)
            {
                PersistentDictionaryNode<TKey, TValue> node = Node.Remove(hashCode, level + 5, key);
                if (node == null)
                    return null;
                // An unchanged child means the key was absent below, so this same node is
                // returned.
                if (!ReferenceEquals(node, Node))
                {
                    // A value or collision node needs no path node above it, so it moves up in
                    // place of this one.
                    if (node is PersistentDictionaryValueNode<TKey, TValue> ||
                        node is PersistentDictionaryCollisionNode<TKey, TValue>)
                    {
                        return node; // child node compacted
                    }
                    return new PersistentDictionaryPathNode<TKey, TValue>(Hash, node);
                }
            }
            return this;
        }
        
        internal override PersistentDictionaryNode<TKey, TValue>[] GetChildNodes()
        {
            return new PersistentDictionaryNode<TKey, TValue>[] { Node };
        }
    }
} 
