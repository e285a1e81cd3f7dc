/*
 * Static helpers for picking, removing and shuffling list items with ThreadSafeRandom. The generic
 * overloads carry a class constraint, so separate int and char overloads cover those value types.
 * The random pickers pass a random index to Get, which reads the item and can also remove it.
 * ShuffleList returns a new reordered list, while Shuffle reorders the given list in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tools
{
    public class ListTool
    {
        public static T GetRandom<T>(List<T> list) where T: class {
            return ListTool.Get<T>(list, ThreadSafeRandom.GetInt(0, list.Count - 1), false);
        }
        public static char GetRandom(List<char> list) {
            return list[ThreadSafeRandom.GetInt(0, list.Count - 1)];
        }
        public static T GetAndRemoveRandom<T>(List<T> list) where T: class {
            return Get<T>(list, ThreadSafeRandom.GetInt(0, list.Count - 1), true);
        }

        /// <summary>
        /// The element is read before RemoveAt, so removal doesn't change what is returned: for [a,
        /// b, c] with index 1 and remove true, b is returned and the list becomes [a, c].
        /// </summary>
        public static T Get<T>(List<T> list, int index, bool remove) where T: class {
            T result = list[index];
            if(remove) {
                list.RemoveAt(index);
            }
            return result;
        }

        public static int GetAndRemoveRandom(List<int> list) {
            return Get(list, ThreadSafeRandom.GetInt(0, list.Count - 1), true);
        }

        public static int Get(List<int> list, int index, bool remove) {
            int result = list[index];
            if(remove) {
                list.RemoveAt(index);
            }
            return result;
        }

        public static List<T> ShuffleList<T>(IEnumerable<T> list)  where T: class {
            // Gives each element a fresh random sort key and copies the result into a new list,
            // leaving the source sequence as it was.
            return list.OrderBy(_ => ThreadSafeRandom.GetInt(0, Int32.MaxValue-1)).ToList();
        }

        public static List<int> ShuffleList(IEnumerable<int> list) {
            return list.OrderBy(_ => ThreadSafeRandom.GetInt(0, Int32.MaxValue-1)).ToList();
        }

        public static List<char> ShuffleList(IEnumerable<char> list) {
            return list.OrderBy(_ => ThreadSafeRandom.GetInt(0, Int32.MaxValue-1)).ToList();
        }

        /// <summary>
        /// Walks n down from the last index and swaps each slot with the index
        /// ThreadSafeRandom.GetInt(n) returns; lists of 0 or 1 items are left as they are.
        /// </summary>
        public static void Shuffle<T>(IList<T> array)
        {
            int n = array.Count;
            while (n > 1)
            {
                n--;
                int k = ThreadSafeRandom.GetInt(n);
                T value = array[k];
                array[k] = array[n];
                array[n] = value;
            }
        }

    }
}
