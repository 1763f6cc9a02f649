// Part of a small stand-in for Engine Nine, written from this game's calls; not Engine Nine's code.
using System.Collections;
using System.Collections.Generic;

namespace Nine
{
    /// <summary>
    /// A list that may be changed while it is enumerated. A foreach walks the items as they were
    /// when it began, skipping any removed since; items added meanwhile wait for the next foreach.
    /// </summary>
    public class EnumerableCollection<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();
        private T[] snapshot;
        private int version;

        /// <summary>Gets the number of items.</summary>
        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>Adds an item at the end.</summary>
        public void Add(T item)
        {
            items.Add(item);
            Changed();
        }

        /// <summary>
        /// Removes the first occurrence of an item; returns false when it was not there.
        /// </summary>
        public bool Remove(T item)
        {
            if (!items.Remove(item))
            {
                return false;
            }

            Changed();
            return true;
        }

        /// <summary>Enumerates the items; see the class remarks for changes made meanwhile.</summary>
        public IEnumerator<T> GetEnumerator()
        {
            if (snapshot == null)
            {
                snapshot = items.ToArray();
            }

            var current = snapshot;
            var startVersion = version;

            foreach (var item in current)
            {
                if (version == startVersion || items.Contains(item))
                {
                    yield return item;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void Changed()
        {
            snapshot = null;
            version++;
        }
    }
}
