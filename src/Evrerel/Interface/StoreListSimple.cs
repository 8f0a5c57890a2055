/*
 * Lists store entries as rows, each holding up to ItemsInRow StoreItem prefabs side by side.
 * ItemCount counts rows rather than entries, and CreateItem maps row and column to a flat entry
 * index in the section.
 */
using UnityEngine;

namespace Evrerel.Interface
{
    public class StoreListSimple : StoreList
    {
        public override int ItemCount(int section)
        {
            // Rounds up, so the last row may be partly filled: 5 entries with 2 per row gives (5 +
            // 1) / 2 = 3 rows.
            return (StoreProvider.Instance.GetItemsCount(tabIndex, section) + ItemsInRow - 1) / ItemsInRow;
        }

        public virtual int ItemsInRow
        {
            get
            {
                // Rounds the width divided by four row-heights to the nearest whole number and
                // clamps it to 1..2. With width 800 and space 100, 800 / 400 + 0.5 = 2.5 gives 2;
                // with width 500, 1.75 gives 1.
                return Mathf.Min(Mathf.Max(1, (int)(get_size(true).x / (4.0f * GetItemSpace(0, 0)) + 0.5f)), 2);
            }
        }

        public override float GetItemSpace(int section, int index)
        {
            // The same row height for every section and index: the background height for the
            // device type plus a border on each side.
            return (StoreHelper.IsTablet ? StoreItem.ITEM_BACKGROUND_HEIGHT_TABLET : StoreItem.ITEM_BACKGROUND_HEIGHT_PHONE) + 2 * StoreItem.ITEM_BACKGROUND_BORDER;
        }

        public override Control CreateItem(int section, int index)
        {
            GameObject comp = new GameObject();
            Control ctrl = comp.AddComponent<Control>();
            comp.transform.parent = gameObject.transform;
            ctrl.Anchor = new anchor[] { Control.anchor.BOTH_SIDE, Control.anchor.MAX_SIDE };
            comp.name = "Row " + index;
            string itemName = "Prefabs/Interface/Store/StoreItem";
            GameObject asset = (GameObject)Resources.Load(itemName);
            float itemWidth = get_size(true).x / ItemsInRow;
            for (int i = 0; i < ItemsInRow; i++)
            {
                // A null entry means the section has run out, so the last row stops early.
                StoreEntry se = StoreProvider.Instance.GetStoreItem(tabIndex, section, ItemsInRow*index+i);
                if (se == null) break;

                GameObject go = Instantiate(asset);
                go.transform.parent = comp.transform;
                Control ctrlItem = go.GetComponent<Control>();
                go.name = "Col " + i + " (" + se.storeIDs[se.activeStoreIDIndex] + ")";
                
                ctrlItem.Anchor = new anchor[] { Control.anchor.MIN_SIDE, Control.anchor.BOTH_SIDE };
                ctrlItem.DesignSize.x = itemWidth;
                // Columns are placed left to right, each one itemWidth apart.
                ctrlItem.BorderMin.x = i*itemWidth;

                StoreItem si = ctrlItem.GetComponent<StoreItem>();
                si.LoadData(se);
                UIUtils.ChangeStyleRecursively(go.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
            }
            return ctrl;
        }
    }
}
