/*
 * Page for a StoreListWithBanner that centres the list's rows vertically on the screen.
 */
using UnityEngine;

namespace Evrerel.Interface
{
    public class StorePageSimple : StorePage
    {
        public StorePageSimple() : base() { }

        public override void Awake()
        {
            base.Awake();
        }

        protected override void SetListLayout()
        {
            storeList.BorderMax.y = 0;
            storeListClippingPanel.BorderMax.y = storeList.BorderMax.y - 4;
            StoreListWithBanner slwb = storeList as StoreListWithBanner;
            // Half the screen height not covered by TotalHeight, less Y_BORDER_SPACE and never
            // below 0; the clipping panel keeps the value set from the border of 0 above.
            storeList.BorderMax.y = Mathf.Max((Screen.height/PixelScale - slwb.TotalHeight) / 2 - slwb.Y_BORDER_SPACE, 0);
        }
    }
}
