/*
 * Shows one store entry as a tile with a title, an icon and a small action button that Awake
 * creates from a prefab. LoadData binds the tile to a StoreEntry. It first unsubscribes from any
 * entry bound before, then hooks the button click and the entry's state, progress and sell-price
 * events. OnDestroy removes the same subscriptions. The event handlers touch the button only when
 * the event comes from the bound entry. Awake has to run before LoadData, because LoadData uses
 * the button that Awake creates.
 */
using System;
using UnityEngine;

namespace Evrerel.Interface
{
    public class StoreItemSimple : Control
    {
        /// <summary>
        /// Created and parented in Awake, so it is null until Awake has run.
        /// </summary>
        private StoreButton storeButton = null;

        [SerializeField] Button itemButton = null;
        [SerializeField] SpriteText itemTitle = null;
        [SerializeField] Sprite9 itemTitleBackground = null;
        [SerializeField] CroppedSprite image;

        /// <summary>
        /// Entry currently bound to the tile. It is null before the first LoadData and after
        /// OnDestroy, and it is needed to unsubscribe before binding another entry.
        /// </summary>
        StoreEntry _se = null;

        /// <summary>
        /// Copied into the button's BorderMin.y during Awake, so it must already hold its
        /// serialized value when Awake runs.
        /// </summary>
        public float Y_BUTTON_BORDER;
        public float BUTTON_MIN_WIDTH;

        private void StateChanged(StoreEntry se)
        {
            // Refreshes both caption and visibility with immediately false, so UpdateStoreButton
            // passes the hidden flag as the caption's second argument.
            StoreUtils.UpdateStoreButton(storeButton, se, false);
        }

        private void ProgressChanged(StoreEntry se, float progress)
        {
            StoreButton sab = null;
            // Events from any entry other than the bound one leave sab null and return.
            if (se == _se)
                sab = storeButton;

            if (sab == null) return;

            // Only the Download and Pause captions contain a percentage (see GetButtonCaption), so
            // progress in any other state needs no caption change.
            if (_se.ButtonState == StoreActionButtonState.Download
                || _se.ButtonState == StoreActionButtonState.Pause)
                sab.SetCaption(StoreUtils.GetButtonCaption(_se), true);
        }

        private void SellPriceChanged(StoreEntry se)
        {
            StoreButton sab = null;
            if (se == _se)
                sab = storeButton;

            if (sab == null) return;

            // The price text is the caption only for a Buy-unlock entry whose button is in the Buy
            // state.
            if (_se.UnlockMode == UnlockMode.Buy
                && _se.ButtonState == StoreActionButtonState.Buy)
                sab.SetCaption(StoreUtils.GetButtonCaption(_se), true);
        }

        public override void Awake()
        {
            base.Awake();

            // The z offset is set while the object is still unparented; assigning transform.parent
            // afterwards keeps its world position.
            GameObject storeButtonObject = (GameObject)Instantiate(Resources.Load("Prefabs/Interface/Store/StoreButtonSmall"));
            Vector3 pos = storeButtonObject.transform.localPosition;
            pos.z = -15.0f;
            storeButtonObject.transform.localPosition = pos;
            storeButtonObject.transform.parent = this.gameObject.transform;

            storeButton = storeButtonObject.GetComponent<StoreButton>();
            // BorderMin.y then offsets the button from its MIN_SIDE anchor by Y_BUTTON_BORDER.
            storeButton.Anchor = new anchor[] { anchor.CENTER, anchor.MIN_SIDE };
            storeButton.BorderMin.y = Y_BUTTON_BORDER;
        }

        public void LoadData(StoreEntry data, bool isBanner)
        {
            // Null data leaves the tile and its current subscriptions unchanged.
            if (data == null) return;

            // Unsubscribing first keeps a reused tile from reacting to the old entry's events or
            // forwarding clicks to its PerformAction.
            if (_se != null)
            {
                _se.StateChanged -= StateChanged;
                _se.ProgressChanged -= ProgressChanged;
                _se.SellPriceChanged -= SellPriceChanged;
                storeButton.Clicked -= _se.PerformAction;
            }

            _se = data;
            itemTitle.Text = data.title;
            // Any "_suffix" added by an earlier LoadData is removed before it is added again, so
            // rebinding never stacks suffixes. For example, with suffix "x", the tag "title_x"
            // becomes "title", and then becomes "title_x" again only if the inappID ends in ".x".
            if (TuneStore.HasSpecialSuffix)
            {
                if (itemTitle.colorTag.EndsWith("_"+TuneStore.SpecialSuffix))
                {
                    // Cuts off the suffix plus its leading underscore, which is Length + 1
                    // characters.
                    itemTitle.colorTag = itemTitle.colorTag.Substring(0, itemTitle.colorTag.Length - (TuneStore.SpecialSuffix.Length + 1));
                    itemTitleBackground.colorTag = itemTitleBackground.colorTag.Substring(0, itemTitleBackground.colorTag.Length - (TuneStore.SpecialSuffix.Length + 1));
                    storeButton.RemoveColorTagSuffix("_" + TuneStore.SpecialSuffix);
                }
                if (_se.inappID.EndsWith("."+TuneStore.SpecialSuffix))
                {
                    itemTitle.colorTag = itemTitle.colorTag + "_" + TuneStore.SpecialSuffix;
                    itemTitleBackground.colorTag = itemTitleBackground.colorTag + "_" + TuneStore.SpecialSuffix;
                    storeButton.AddColorTagSuffix("_" + TuneStore.SpecialSuffix);
                }
                // The new colour tags only take effect once the colours are reapplied over the
                // whole subtree.
                UIUtils.ColorizeRecursively(transform, Styles.Instance.ColorByKey);
            }

            // Banner tiles load the "_banner" variant of the icon; the image is shown only when
            // SetTexture reports success.
            image.SetActive(image.SetTexture("Textures/Interface/Store/Icons", data.ImageTag + (isBanner ? "_banner" : String.Empty)));
            // The handler is assigned rather than added, so each LoadData replaces the previous
            // one. A click walks up the parents to the nearest StoreView and opens the entry
            // there; with no StoreView found, it only plays the sound.
            itemButton.OnButtonClick = (Button who) =>
            {
                Audio.PlayClick();
                for (Transform p = this.transform.parent; p != null; p=p.parent)
                {
                    StoreView sv = p.GetComponent<StoreView>();
                    if (sv != null)
                    {
                        sv.OpenItem(data.entryIndex);
                        break;
                    }
                }
            };
            // immediately true makes the button take its state at once when binding.
            StoreUtils.UpdateStoreButton(storeButton, _se, true);

            storeButton.name = "storemenuButton_" + _se.inappID;
            storeButton.Clicked += data.PerformAction;
            data.StateChanged += StateChanged;
            data.ProgressChanged += ProgressChanged;
            data.SellPriceChanged += SellPriceChanged;

            // Devices that can't support the item hide the button, and a button already hidden by
            // UpdateStoreButton stays hidden because activeSelf is checked.
            bool unsupported = StoreProvider.Instance.UnsupportedByDevice(_se.inappID);
            storeButton.SetActive(!unsupported && storeButton.gameObject.activeSelf);
        }

        void OnDestroy()
        {
            if (_se != null)
            {
                _se.StateChanged -= StateChanged;
                _se.ProgressChanged -= ProgressChanged;
                _se.SellPriceChanged -= SellPriceChanged;
                storeButton.Clicked -= _se.PerformAction;
            }
            _se = null;
        }

        public override void OnLayout()
        {
            base.OnLayout();
            
            // The title's design width is the tile width minus the title's own borders, so the
            // text fits within its margins.
            itemTitle.SetExpectedWidth(get_size(true).x);
            itemTitle.DesignSize.x = get_size(true).x - itemTitle.BorderMax.x - itemTitle.BorderMin.x;
        }
    }
}
