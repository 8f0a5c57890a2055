/*
 * Base list for one store tab: the section count comes from StoreProvider for tabIndex. Whenever
 * the list's size changes, the content is rebuilt and scrolled to the top before the normal layout
 * runs.
 */
using UnityEngine;

namespace Evrerel.Interface
{
    public class StoreList : ListControl
    {
        public int tabIndex = 0;

        Vector2 prevSize = Vector2.zero;

        public override int SectionCount()
        {
            return StoreProvider.Instance.GetSectionsCount(tabIndex);
        }

        public override bool WillItemDestroy(Control ctrl, int section, int index)
        {
            // Rows are always destroyed when they leave, never kept for reuse.
            return true;
        }

        public override void OnLayout()
        {
            Vector2 size = this.size;
            if (prevSize != size)
            {
                prevSize = size;
                ResetContent();
                ScrollToItem(0, 0);
            }
            base.OnLayout();
        }
    }
}
