/*
 * Holds a titled, ordered list of top-level search items. NumItems and the indexer count only
 * top-level items, which the list shows as rows. Items flattens each one together with its
 * children, so search enumeration also reaches nested entries.
 */
using System.Collections.Generic;
using System.Linq;

namespace Evrerel.Interface
{
    public class SearchSection
    {
        private List<SearchItem> _items;

        public SearchSection(string title)
        {
            Title = title;
            _items = new List<SearchItem>();
        }

        public string Title { get; private set; }

        public int NumItems
        {
            get
            {
                return _items.Count;
            }
        }

        public IEnumerable<SearchItem> Items
        {
            get
            {
                return _items.SelectMany(item => item.ThisAndChildren);
            }
        }

        public SearchItem this[int index]
        {
            get
            {
                return _items[index];
            }
        }

        public void AddItem(SearchItem item)
        {
            _items.Add(item);
        }

        public void AddItems<T>(IEnumerable<T> items) where T : SearchItem
        {
            foreach (var item in items)
            {
                AddItem(item);
            }
        }

        public void Clear()
        {
            _items.Clear();
        }
    }
}
