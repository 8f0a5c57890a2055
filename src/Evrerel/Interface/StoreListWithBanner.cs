/*
 * Lays out store entries in centred rows of StoreItemSimple tiles sized from the screen. An
 * optional banner fills the first two cells of row 0. The banner exists when the provider returns
 * an entry for section -1, index 0; it then adds two cells to the row count and shifts every
 * regular entry index back by two. ItemWidth and ItemHeight come from the screen aspect ratio and
 * PixelScale. The result is three items across the long side on near-square screens and two across
 * the short side otherwise.
 */
using UnityEngine;

namespace Evrerel.Interface
{
    public class StoreListWithBanner : StoreList
    {
        public float X_SPACE;
        public float Y_SPACE;
        public float Y_BORDER_SPACE;

        Vector2 cellSize = Vector2.zero;

        public void CalculateCellSize()
        {
            cellSize.x = ItemWidth;
            cellSize.y = ItemHeight;
        }

        public override int ItemCount(int section)
        {
            if (ItemsInRow == 0) return 0;
            // The banner takes two cells: 5 entries with 2 per row give (5 + 2 + 1) / 2 = 4 rows.
            if (HasBanner)
                return (StoreProvider.Instance.GetItemsCount(tabIndex, section) + 2 + ItemsInRow - 1) / ItemsInRow;
            else
                return (StoreProvider.Instance.GetItemsCount(tabIndex, section) + ItemsInRow - 1) / ItemsInRow;
        }

        public float TotalHeight
        {
            // Counts rows of section 0 only.
            get { return ItemCount(0) * GetItemSpace(0, 0); }
        }

        bool HasBanner
        {
            get { return StoreProvider.Instance.GetStoreItem(tabIndex, -1, 0) != null; }
        }

        public override Control CreateItem(int section, int index)
        {
            GameObject comp = new GameObject();
            Control ctrl = comp.AddComponent<Control>();
            comp.transform.parent = gameObject.transform;
            ctrl.Anchor = new anchor[] { Control.anchor.BOTH_SIDE, Control.anchor.MAX_SIDE };
            ctrl.DesignSize.y = ItemHeight + Y_SPACE;
            comp.name = "Row " + index;
            string itemName = "Prefabs/Interface/Store/StoreItemSimple";
            GameObject asset = (GameObject)Resources.Load(itemName);
            // Each cell is ItemWidth plus an X_SPACE gutter, and half the leftover width is put
            // before the first cell. For example, with width 1000, ItemWidth 300, X_SPACE 20 and 3
            // per row: startX = (1000 - 960) / 2 = 20, and items start at 30, 350 and 670.
            float startX = (get_size(true).x - ItemsInRow * (ItemWidth + X_SPACE)) / 2.0f;
            float sizeX = ItemWidth + X_SPACE;
            float pos = startX + X_SPACE / 2;
            for (int i = 0; i < ItemsInRow; i++)
            {
                StoreEntry se = null;
                bool isBanner = false;
                if (HasBanner)
                {
                    if (index == 0 && i == 0)
                    {
                        se = StoreProvider.Instance.GetStoreItem(tabIndex, -1, 0);
                        isBanner = true;
                    }
                    else se = StoreProvider.Instance.GetStoreItem(tabIndex, section, ItemsInRow * index + i-2);
                }
                else se = StoreProvider.Instance.GetStoreItem(tabIndex, section, ItemsInRow * index + i);

                if (se == null) break;

                GameObject go = Instantiate(asset);
                go.transform.parent = comp.transform;
                Control ctrlItem = go.GetComponent<Control>();
                go.name = "Col " + i + " (" + se.storeIDs[se.activeStoreIDIndex] + ")";

                ctrlItem.Anchor = new anchor[2];
                // A banner spans two cells plus the gutter between them, so pos moves on by two
                // cells for it.
                ctrlItem.DesignSize.x = !isBanner ? ItemWidth : 2 * ItemWidth + X_SPACE;
                ctrlItem.BorderMin.x = pos;
                if (isBanner) pos += sizeX;
                pos += sizeX;
                ctrlItem.DesignSize.y = ItemHeight;
                ctrlItem.BorderMin.y = Y_SPACE / 2;

                UIUtils.ChangeStyleRecursively(go.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

                StoreItemSimple si = ctrlItem.GetComponent<StoreItemSimple>();
                si.LoadData(se, isBanner);    

                // Skips the second cell that the banner already fills.
                if (isBanner)
                    ++i;
            }
            return ctrl;
        }

        public override float GetItemSpace(int section, int index)
        {
            return ItemHeight + Y_SPACE;
        }

        public int ItemsInRow
        {
            get
            {
                // The number of whole cells that fit across the screen width in layout units after
                // one gutter, never fewer than 2.
                float elementWidth = (Screen.width / PixelScale) - X_SPACE;
                float singleItemWidth = ItemWidth + X_SPACE;
                float doubleRatio = elementWidth / singleItemWidth;
                return Mathf.Max((int)doubleRatio, 2);
            }
        }

        public float ItemWidth
        {
            get
            {
                float shortSide = Mathf.Min(Screen.width, Screen.height);
                float longSide = Mathf.Max(Screen.width, Screen.height);
                
                float ratio = shortSide / longSide;
                // A short-to-long ratio of 0.75 or more (4:3 or squarer) splits the long side into
                // three items with four gutters. For example, 2048x1536 at PixelScale 2 with
                // X_SPACE 16 gives (1024 - 64) / 3 = 320; other screens split the short side into
                // two items with three gutters.
                if (ratio >= 0.75f)
                {
                    return ((Mathf.Max(Screen.width, Screen.height)) / PixelScale - (4 * X_SPACE)) / 3;
                }
                else
                {
                    return ((Mathf.Min(Screen.width, Screen.height)) / PixelScale - (3 * X_SPACE)) / 2;
                }
            }
        }

        public float ItemHeight
        {
            get
            {
                float shortSide = Mathf.Min(Screen.width, Screen.height);
                float longSide = Mathf.Max(Screen.width, Screen.height);

                float ratio = shortSide / longSide;
                if (ratio >= 0.75f)
                {
                    // Uses the same aspect test as ItemWidth: three rows along the long side or
                    // two along the short side, less the gaps and both outer borders.
                    return ((Mathf.Max(Screen.width, Screen.height)) / PixelScale - 2*Y_SPACE - 2*Y_BORDER_SPACE) / 3;
                }
                else
                {
                    return ((Mathf.Min(Screen.width, Screen.height)) / PixelScale - Y_SPACE - 2*Y_BORDER_SPACE) / 2;
                }
            }
        }
    }
}
