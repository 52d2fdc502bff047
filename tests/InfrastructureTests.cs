using System.Collections.Generic;
using System.Linq;
using VALLELOR.Foundation.Infrastructure.Threading;
using Xunit;

namespace VALLELOR.Tests
{
    public class InfrastructureTests
    {
        /// <summary>A key whose hash code is chosen, to force equal hashes and shared hash chunks.</summary>
        private sealed class Key
        {
            public readonly int Id;
            private readonly int m_hash;
            public Key(int id, int hash) { Id = id; m_hash = hash; }
            public override int GetHashCode() { return m_hash; }
            public override bool Equals(object obj) { Key other = obj as Key; return other != null && other.Id == Id; }
        }

        private static PersistentDictionary<TKey, int> AddAll<TKey>(PersistentDictionary<TKey, int> d, IEnumerable<TKey> keys, int offset)
        {
            PersistentDictionaryAddResult result;
            foreach (TKey key in keys)
            {
                d = d.Add(key, key.GetHashCode() + offset, out result);
            }
            return d;
        }

        [Fact]
        public void PersistentDictionaryAddsFindsAndKeepsOldVersions()
        {
            // 2000 keys fill index nodes up to full nodes on the first levels.
            List<int> keys = Enumerable.Range(0, 2000).Select(i => i * 7919).ToList();
            PersistentDictionary<int, int> d = AddAll(PersistentDictionary<int, int>.Empty, keys, 1);
            Assert.Equal(2000, d.Count);
            int value;
            Assert.All(keys, k => Assert.True(d.TryGetValue(k, out value) && value == k + 1));
            Assert.False(d.TryGetValue(5, out value));
            Assert.Equal(keys.OrderBy(k => k), d.Select(p => p.Key).OrderBy(k => k));

            PersistentDictionaryAddResult result;
            PersistentDictionary<int, int> replaced = d.Add(keys[10], -1, out result);
            Assert.Equal(PersistentDictionaryAddResult.ExistingKeyNewValue, result);
            Assert.Equal(2000, replaced.Count);
            Assert.True(replaced.TryGetValue(keys[10], out value) && value == -1);
            Assert.True(d.TryGetValue(keys[10], out value) && value == keys[10] + 1);

            PersistentDictionary<int, int> smaller = d;
            foreach (int k in keys.Skip(1))
            {
                smaller = smaller.Remove(k);
            }
            Assert.Equal(1, smaller.Count);
            Assert.True(smaller.TryGetValue(keys[0], out value));
            Assert.Same(PersistentDictionary<int, int>.Empty, smaller.Remove(keys[0]));
            Assert.Equal(2000, d.Count);
        }

        [Fact]
        public void PersistentDictionaryHandlesEqualAndSharedHashChunks()
        {
            // Equal hashes make a collision node; 0x21 and 0x01 share their lowest five bits.
            Key[] keys = { new Key(1, 7), new Key(2, 7), new Key(3, 7), new Key(4, 0x21), new Key(5, 0x01) };
            PersistentDictionary<Key, int> d = AddAll(PersistentDictionary<Key, int>.Empty, keys, 0);
            Assert.Equal(5, d.Count);
            int value;
            foreach (Key k in keys)
            {
                Assert.True(d.TryGetValue(new Key(k.Id, k.GetHashCode()), out value));
            }
            Assert.False(d.TryGetValue(new Key(6, 7), out value));

            PersistentDictionary<Key, int> removed = d.Remove(new Key(2, 7)).Remove(new Key(5, 0x01));
            Assert.Equal(3, removed.Count);
            Assert.False(removed.TryGetValue(new Key(2, 7), out value));
            Assert.True(removed.TryGetValue(new Key(3, 7), out value));
            Assert.True(removed.TryGetValue(new Key(4, 0x21), out value));
            Assert.Equal(new[] { 1, 3, 4 }, removed.Select(p => p.Key.Id).OrderBy(i => i));
            Assert.Same(removed, removed.Remove(new Key(9, 7)));
        }
    }
}
