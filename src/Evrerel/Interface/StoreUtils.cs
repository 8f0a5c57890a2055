/*
 * Static helpers for the store UI. They compute a rounded discount percentage from two price
 * strings and derive button captions and visibility from an entry's state. They also copy a colour
 * onto another element only when it differs.
 */
using System;
using UnityEngine;

namespace Evrerel.Interface
{
    public class StoreUtils
    {
        public static string GetDiscountString(string basePrice, string salePrice)
        {
            string result = null;
            try
            {
                // Keeps only the text from the first digit to the last, dropping currency marks
                // around the number: "USD 1,299.00" becomes "1,299.00".
                int charIndex = salePrice.IndexOfAny("01234567890".ToCharArray());
                int charIndexLast = salePrice.LastIndexOfAny("01234567890".ToCharArray());
                salePrice = salePrice.Substring(charIndex, charIndexLast - charIndex + 1);

                charIndex = basePrice.IndexOfAny("01234567890".ToCharArray());
                charIndexLast = basePrice.LastIndexOfAny("01234567890".ToCharArray());
                basePrice = basePrice.Substring(charIndex, charIndexLast - charIndex + 1);

                // Parsed with NumberStyles.Currency and the current culture, so group and decimal
                // separators follow that culture.
                double sale = Double.Parse(salePrice, System.Globalization.NumberStyles.Currency);
                double basic = Double.Parse(basePrice, System.Globalization.NumberStyles.Currency);
                double diff = basic - sale;
                double percent = diff / basic;
                // Rounds to the nearest percent, then down to a multiple of ten, clamped to
                // 10..90. Base 4.99 and sale 1.99 give 60.6 + 0.5, so 60 and "60%"; a 97% cut
                // shows "90%" and a 3% cut shows "10%".
                int percentScale = (int)(percent * 100 + 0.5);
                percentScale = Mathf.Clamp(percentScale - (percentScale % 10), 10, 90);
                result = String.Format("{0}%", percentScale);
            }
            catch (Exception e)
            {
                NativeLog.Log("GetdDiscountString: exception: " + e.Message + "\n" + e.StackTrace);
            }
            return result;
        }

        public static bool IsPortrait
        {
            get
            {
                // A square screen counts as not portrait.
                return (Screen.height > Screen.width);
            }
        }
        
        public static void UpdateActionButton(StoreActionButton button, StoreEntry se, bool immediately = false)
        {
            // Hidden in three cases: an uninstalled entry with children, an entry whose children
            // are all bought, or an installed entry that can't be opened.
            bool oupBtnHidden = (se.State != StoreItemState.Installed && se.HasChildren)
                    || StoreProvider.Instance.BoughtAllChildren(se)
                    || (se.State == StoreItemState.Installed && !se.canOpen);
            // The second argument is true when immediately is set or when the button is being
            // hidden.
            button.SetState(se.ButtonState, immediately ? true : oupBtnHidden);
            button.SetActive(!oupBtnHidden);
        }
        
        public static void UpdateStoreButton(StoreButton button, StoreEntry se, bool immediately = false)
        {
            // Only entries with children can be hidden here. Once installed they hide after all
            // children are bought; before that they hide while pack progress is disabled.
            bool oupBtnHidden = se.HasChildren && (se.State == StoreItemState.Installed
               ? StoreProvider.Instance.BoughtAllChildren(se) : !StoreProvider.Instance.PackProgressEnabled);

            string caption = GetButtonCaption(se);
            button.SetCaption(caption, immediately ? true : oupBtnHidden);
            button.SetActive(!oupBtnHidden);
        }

        public static string GetButtonCaption(StoreEntry se)
        {
            switch (se.ButtonState)
            {
                case StoreActionButtonState.Buy:
                    {
                        if (!se.SellPriceAvailable)
                        {
                            return Localization.Localize("Buy");
                        }
                        return se.SellPrice;
                    }
                case StoreActionButtonState.Open:
                    {
                        return se.canOpen ?
                            Localization.Localize("Open", "store") : Localization.Localize("Installed", "store");
                    }
                case StoreActionButtonState.Wait:
                    {
                        return Localization.Localize("Waiting", "store");
                    }
                case StoreActionButtonState.Download:
                    {
                        // Floors the percentage, so 99.9% shows 99 and only exactly 100 switches
                        // to the extracting caption.
                        int cnt = Mathf.FloorToInt(se.Progress * 100);
                        string progressText = String.Format(" ({0}%)", cnt);
                        return cnt != 100 ? Localization.Localize("Pause", "store") + progressText : Localization.Localize("Extracting", "store");
                    }
                case StoreActionButtonState.Pause:
                    {
                        int cnt = Mathf.FloorToInt(se.Progress * 100);
                        string progressText = String.Format(" ({0}%)", cnt);
                        // At 0% shows Install, at 1–99% Resume with the percentage, at 100%
                        // Extract; an entry installed before shows Update in place of Install or
                        // Resume.
                        return cnt != 0 ? (cnt != 100 ? Localization.Localize(!se.PrevInstalled ? "Resume" : "Update", "store") + progressText : Localization.Localize("Extract", "store"))
                            : Localization.Localize(!se.PrevInstalled ? "Install" : "Update", "store");
                    }
                default:
                    return "HZ";
            }
        }

        public static void SetStoreButtonWithStoreEntry(StoreActionButton button, StoreEntry se)
        {
            // A disabled entry always shows its price in Buy mode, whatever its own unlock mode.
            if (!se.enabled)
            {
                button.BuyText = se.SellPrice;
                button.UnlockMode = UnlockMode.Buy;
            }
            else
            {
                if (se.UnlockMode == UnlockMode.Buy && se.SellPriceAvailable)
                {
                    button.BuyText = se.SellPrice;
                }
                else
                {
                    button.BuyText = Localization.Localize("SOCIAL_buttons", "store");
                }
                button.UnlockMode = se.UnlockMode;
            }

            // immediately is true, so the hidden flag does not affect the state change.
            UpdateActionButton(button, se, true);
        }
        
        public static void ColorizeIfUpdated(Colored source, Colored destination)
        {
            // Restyling the subtree only on a real change avoids walking it again when nothing
            // differs.
            if (source.color != destination.color ||
                source.colorTag != destination.colorTag)
            {
                destination.color = source.color;
                destination.colorTag = source.colorTag;

                UIUtils.ChangeStyleRecursively(destination.gameObject.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
            }
        }
    }
}
