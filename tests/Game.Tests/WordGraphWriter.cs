using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Game.Tests
{
    /// <summary>
    /// Writes a word list as the int array that Dawg.cs reads: a trie (a valid, unminimised word
    /// graph), node = firstChild &lt;&lt; 10 | lastSibling &lt;&lt; 9 | terminal &lt;&lt; 8 | letter, leaves with
    /// firstChild -1, the root at index 0, little-endian bytes.
    /// </summary>
    public static class WordGraphWriter
    {
        private sealed class TrieNode
        {
            public readonly SortedDictionary<char, TrieNode> Children = new SortedDictionary<char, TrieNode>();
            public bool Terminal;
        }

        public static byte[] Build(IEnumerable<string> words, bool reversed = false)
        {
            var root = new TrieNode();
            foreach (var word in words)
            {
                var node = root;
                foreach (var c in reversed ? word.Reverse() : word) node = node.Children.TryGetValue(c, out var next) ? next : node.Children[c] = new TrieNode();
                node.Terminal = true;
            }
            var ints = new List<int> { 0 };
            var queue = new Queue<(TrieNode node, int index)>();
            queue.Enqueue((root, 0));
            while (queue.Count > 0)
            {
                var (node, index) = queue.Dequeue();
                var first = node.Children.Count == 0 ? -1 : ints.Count;
                ints[index] = (first << 10) | (ints[index] & 0x3FF);
                var children = node.Children.ToList();
                for (var i = 0; i < children.Count; i++)
                {
                    var child = children[i];
                    ints.Add((i == children.Count - 1 ? 1 << 9 : 0) | (child.Value.Terminal ? 1 << 8 : 0) | child.Key);
                    queue.Enqueue((child.Value, ints.Count - 1));
                }
            }
            var bytes = new byte[ints.Count * 4];
            Buffer.BlockCopy(ints.ToArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        public static void Load(string[] ods8, string[] ods9)
        {
            Dawg.WordsList.Build(new MemoryStream(Build(ods8)), new MemoryStream(Build(ods9)),
                new MemoryStream(Build(ods8, true)), new MemoryStream(Build(ods9, true)));
        }
    }
}
