/*
 * Gives deque items stable indexes. FirstIndex drops by one per AddFirst and rises by one per
 * RemoveFirst, so an item keeps its index as the ends change. The indexer subtracts FirstIndex;
 * for example, after one AddFirst from FirstIndex 0, this[-1] reads position 0.
 */
using Evrerel;

namespace Evrerel.MathLib
{
    public class IndexedDeque<T>
    {
        Nito.Collections.Deque<T> _deque;
        public IndexedDeque()
        {
            _deque = new Nito.Collections.Deque<T>();
        }

        public T this[int index]
        {
            get { return _deque[index - FirstIndex]; }
        }

        public int FirstIndex { get; private set; }
        public int LastIndex { get { return FirstIndex + Count - 1; } }
        public T First { get { return _deque[0]; } }
        public T Last { get { return _deque[Count - 1]; } }
        public int Count { get { return _deque.Count; } }

        public void AddFirst(T item)
        {
            // On an empty deque FirstIndex is left unchanged, so the item takes that index.
            if (_deque.Count == 0)
                AddLast(item);
            else
            {
                _deque.AddToFront(item);
                FirstIndex -= 1;
            }
        }

        public void RemoveFirst()
        {
            _deque.RemoveFromFront();
            FirstIndex += 1;
        }

        public void AddLast(T item)
        {
            _deque.AddToBack(item);
        }

        public void RemoveLast()
        {
            _deque.RemoveFromBack();
        }

        public void Clear()
        {
            _deque.Clear();
            FirstIndex = 0;
        }
    }
}
