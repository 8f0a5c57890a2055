/*
 * Sizes a button to fit its caption. Setting a caption measures the text, fixes the caption's
 * width, then sizes the button around it. A per-frame check repeats this when the caption's
 * character size changes. Clicks go to Clicked with the GameObject name. A colour-tag suffix can
 * be added to or removed from the caption and both state sprites together.
 */
using UnityEngine;
using System;

namespace Evrerel.Interface
{
    public class StoreButton : Button
    {
        public SpriteText Caption;
        private SpriteBase _background;
        private SpriteBase _iconSprite;
        /// <summary>
        /// Character size seen by the last SetCaption; Update compares against it to notice a font
        /// size change and re-run the layout.
        /// </summary>
        private float lastCharacterSize;
        private float targetWidth;
        public Action<string> Clicked;

        public override void Awake()
        {
            base.Awake();
            // The click handler receives the GameObject's name rather than the button itself.
            OnButtonClick = _ => OnClick();
        }

        private void Update()
        {
            if (lastCharacterSize != Caption.BaseCharacterSize)
            {
                SetCaption(Caption.Text, true);
            }
        }

        public void SetCaption(string newCaption, bool immediately = false)
        {
            // Rich text is turned on only when the caption contains "color", such as a title
            // wrapped in a <color=...> tag; a null caption leaves it off.
            Caption.RichText = newCaption != null && newCaption.Contains("color");
            Caption.Text = newCaption;
            // resize caption. We want to resize the button'
            // after one frame, because Caption must be aligned
            float textWidth = Caption.GetTextWidth(Caption.Text);
            targetWidth = EvenSize(WholePixel(textWidth));
            Caption.DesignSize.x = targetWidth;
            // The button width is read from its sufficient size after the caption width has been
            // set on the line above.
            DesignSize.x = get_sufficient_size(false, true).x;
            lastCharacterSize = Caption.BaseCharacterSize;
        }

        private void OnClick()
        {
            if (Clicked != null)
            {
                Clicked(name);
            }
        }

        public void AddColorTagSuffix(string suffix)
        {
            Caption.colorTag += suffix;
            normal.GetComponent<Sprite9>().colorTag += suffix;
            pressed.GetComponent<Sprite9>().colorTag += suffix;
        }

        public void RemoveColorTagSuffix(string suffix)
        {
            var length = suffix.Length;

            // Each of the three tags is trimmed only if it ends with the suffix, so removing a
            // suffix that was never added changes nothing there; adding "_x" to "tag" and removing
            // it again gives back "tag".
            if (Caption.colorTag.EndsWith(suffix))
            {
                Caption.colorTag = Caption.colorTag.Substring(0, Caption.colorTag.Length - length);
            }
            if (normal.GetComponent<Sprite9>().colorTag.EndsWith(suffix))
            {
                normal.GetComponent<Sprite9>().colorTag =
                    normal.GetComponent<Sprite9>().colorTag.Substring(0,
                        normal.GetComponent<Sprite9>().colorTag.Length - length);
            }
            if (pressed.GetComponent<Sprite9>().colorTag.EndsWith(suffix))
            {
                pressed.GetComponent<Sprite9>().colorTag =
                    pressed.GetComponent<Sprite9>().colorTag.Substring(0,
                        pressed.GetComponent<Sprite9>().colorTag.Length - length);
            }
        }
    }
}
