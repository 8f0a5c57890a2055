/*
 * Base store page that finds its StoreList and clipping panel by child name in Awake.
 * SetListLayout is a hook run after Awake and again whenever the page size changes. ReloadData
 * rebuilds the list and scrolls to the top; it runs on Start and on ExternalReloadData.
 */
using UnityEngine;

namespace Evrerel.Interface
{
    public class StorePage : Control
    {
        protected StoreList storeList;
        protected ClippingPanel storeListClippingPanel;
        protected Vector2 prevSize = Vector2.zero;

        public StorePage() : base() { }

        public override void Awake()
        {
            storeList = transform.Find("StoreList").GetComponent<StoreList>();
            storeListClippingPanel = transform.Find("StoreListClippingPanel").GetComponent<ClippingPanel>();
            base.Awake();
            // Runs after base.Awake, so subclasses can lay out the list at once.
            SetListLayout();
        }

        protected virtual void SetListLayout()
        {
        }

        /// <summary>
        /// Overrides should call this base version to rebuild the list.
        /// </summary>
        protected virtual void ReloadData()
        {
            storeList.ResetContent();
            storeList.ScrollToItem(0, 0);
        }
        public void ExternalReloadData()
        {
            ReloadData();
        }   
        
        void Start()
        {
            ReloadData();
        }

        public override void OnLayout()
        {
            base.OnLayout();

            Vector2 size = this.size;
            if (prevSize != size)
            {
                SetListLayout();
                prevSize = size;
            }
        }
    }
}
