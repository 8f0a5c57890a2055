/*
 * Pairs a search item with an integer priority value in an immutable struct.
 */
namespace Evrerel.Interface
{
    public struct SearchPriority
    {
        public readonly SearchItem SearchItem;
        public readonly int Value;

        public SearchPriority(SearchItem searchItem, int value)
        {
            SearchItem = searchItem;
            Value = value;
        }
    }
}
