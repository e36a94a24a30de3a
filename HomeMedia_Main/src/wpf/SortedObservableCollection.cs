using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace HomeMedia_Main.wpf
{
    /// <summary>
    /// An observable collection that keeps its items in their natural order: Add and Insert put
    /// an item at its sorted place, Sort() orders again after items were changed.
    /// </summary>
    public class SortedObservableCollection<T> : ObservableCollection<T> where T : IComparable<T>
    {
        public SortedObservableCollection()
        {
        }

        public SortedObservableCollection(IEnumerable<T> items)
            : base(items.OrderBy(i => i))
        {
        }

        protected override void InsertItem(int index, T item)
        {
            int place = 0;
            while (place < Count && Compare(this[place], item) <= 0)
                place++;
            base.InsertItem(place, item);
        }

        public void Sort()
        {
            var sorted = this.OrderBy(i => i).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                int old = IndexOf(sorted[i], i);
                if (old != i)
                    Move(old, i);
            }
        }

        private int IndexOf(T item, int start)
        {
            for (int i = start; i < Count; i++)
                if (ReferenceEquals(this[i], item))
                    return i;
            return IndexOf(item);
        }

        private static int Compare(T a, T b)
        {
            if (a == null)
                return b == null ? 0 : -1;
            return a.CompareTo(b);
        }
    }
}
