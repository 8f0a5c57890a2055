/*
 * Store tab checkbox with a title text and a top sprite, looked up by child name in Awake. Awake
 * records the text's initial character size, which FitText and DesiredTabSize measure against.
 * SetOn switches both children between the on and off colour tags and reapplies styles.
 */
using UnityEngine;

namespace Evrerel.Interface
{
    public class StoreTab : CheckBox
    {
        string title;
        SpriteText textObject;
        Sprite9 topObject;
        float _initialCharacterSize;

        float MIN_CHARACTER_SIZE = 10;
        float MIN_TAB_WIDTH = 100;

        /// <summary>
        /// Before Awake the value lives only in title; afterwards reads and writes go through the
        /// text object.
        /// </summary>
        public string Title
        {
            set
            {
                if (textObject != null) textObject.Text = value;
                title = value;
            }
            get
            {
                if (textObject != null) return textObject.Text;
                return title;
            }
        }

        public override void Awake()
        {
            base.Awake();

            textObject = this.GetChild<SpriteText>("title");
            topObject = this.GetChild<Sprite9>("top");

            // Localizes whatever Title holds when Awake runs.
            textObject.Text = Localization.Localize(Title, "store");
            _initialCharacterSize = textObject.BaseCharacterSize;
        }
             
        public float CharacterSize
        {
            get { return textObject.BaseCharacterSize; }
            set { textObject.BaseCharacterSize = value; }
        }

        /// <summary>
        /// Steps the size down one unit at a time from the initial size until the title fits
        /// between the text borders or MIN_CHARACTER_SIZE is reached; it returns the size without
        /// applying it. For example, an initial 24 that first fits at 20 returns 20.
        /// </summary>
        public float FitText(float maxWidth)
        {
            float targetWidth = maxWidth - textObject.BorderMax.x - textObject.BorderMin.x;
            float csize =_initialCharacterSize;
            while (csize > MIN_CHARACTER_SIZE && textObject.GetTextWidthForCharacterSize(Title, csize) > targetWidth)
            {
                csize--;
            }
            return csize;
        }

        public override void SetOn(bool val)
        {
            base.SetOn(val);

            string colorTag = !val ? "storeTabOff" : "storeTabOn";
            if (topObject != null)
            {
                // An off tab's top sprite is offset by 4, and an on tab's by 0.
                topObject.BorderMin.y = (!val) ? 4 : 0;
                topObject.colorTag = colorTag;
            }
            if (textObject != null)
            {
                textObject.colorTag = colorTag;
            }
            UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
        }

        public float tabSize
        {
            get { return selfSize.x; }
        }

        public float DesiredTabSize
        {
            get
            {
                // The title width at the initial character size plus borders, never less than
                // MIN_TAB_WIDTH.
                return Mathf.Max(MIN_TAB_WIDTH, textObject.GetTextWidthForCharacterSize(Title, _initialCharacterSize) + textObject.BorderMax.x + textObject.BorderMin.x);
            }
        }

        Vector2 selfSize
        {
            get
            {
                Vector2 newsize = Vector2.zero;
                if (textObject != null)
                {
                    newsize.x = textObject.GetTextWidth(textObject.Text) + textObject.BorderMax.x + textObject.BorderMin.x;
                }
                if (textObject.roundPixel)
                {
                    newsize.x = Mathf.RoundToInt(newsize.x);
                    // Rounds to an even whole width, so 101 becomes 102.
                    newsize.x += newsize.x % 2;
                }

                return new Vector2(newsize.x, DesignSize.y); }
        }
    }
}
