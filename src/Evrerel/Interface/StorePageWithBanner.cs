/*
 * Page with a fixed banner StoreItem above the list. The banner's height comes from device-type
 * constants, and the list and its clipping panel are pushed below it. Changing TabIndex points the
 * list at another tab and reloads both the banner and the list.
 */
using UnityEngine;

namespace Evrerel.Interface
{
    public class StorePageWithBanner : StorePage
    {
        const float BANNER_BACKGROUND_HEIGHT_PHONE = 116;
        const float BANNER_BACKGROUND_HEIGHT_TABLET = 170;
        const float BANNER_BACKGROUND_BORDER = 4;

        private StoreItem banner;
        private int _tabIndex = 0;

        public StorePageWithBanner() : base() { }

        public override void Awake()
        {
            // The banner is created before base.Awake because base.Awake calls SetListLayout,
            // which reads banner.DesignSize.y.
            GameObject bannerGO = (GameObject)Instantiate(Resources.Load("Prefabs/Interface/Store/StoreItemBanner"));
            bannerGO.transform.parent = transform;
            banner = bannerGO.GetComponent<StoreItem>();
            banner.DesignSize.y = (StoreHelper.IsTablet ? BANNER_BACKGROUND_HEIGHT_TABLET : BANNER_BACKGROUND_HEIGHT_PHONE) + 2 * BANNER_BACKGROUND_BORDER;
            base.Awake();
        }

        protected override void SetListLayout()
        {
            storeList.BorderMax.y = banner.DesignSize.y;
            // Keeps the clipping panel's border 4 units less than the list's.
            storeListClippingPanel.BorderMax.y = storeList.BorderMax.y - 4;
        }

        protected override void ReloadData()
        {
            // The banner entry is section -1, index 0 of the current tab.
            StoreEntry bannerEntry = StoreProvider.Instance.GetStoreItem(_tabIndex, -1, 0);
            banner.LoadData(bannerEntry);
            
            base.ReloadData();
        }

        public int TabIndex
        {
            set
            {
                // Setting the current index again does no reload.
                if (_tabIndex == value) return;
                _tabIndex = value;
                if (storeList != null)
                {
                    storeList.tabIndex = _tabIndex;
                }
                ReloadData();
            }

            get { return _tabIndex; }
        }
    }
}
