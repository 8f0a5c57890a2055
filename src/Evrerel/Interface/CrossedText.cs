/*
 * Shows a text struck through by a diagonal line: setting Text sizes the control to the text width
 * and rotates and stretches the child line to span it.
 */
using UnityEngine;

namespace Evrerel.Interface
{
    public class CrossedText : Colored
    {
        private SpriteText _text;
        private Sprite _line;

        public override void Awake()
        {
            base.Awake();
            _text = GetChild<SpriteText>("Text");
            _line = GetChild<Sprite>("Line");
        }

        public string Text
        {
            get
            {
                return _text.Text;
            }
            set
            {
                DesignSize.x = _text.GetTextWidthForCharacterSize(value, _text.BaseCharacterSize);

                const float factor = 1.2f;
                // The line runs corner to corner of a box 1.2 character sizes high: character size
                // 10 and width 120 give about 5.7 degrees and a line length of about 120.6.
                var angle = Mathf.Atan(factor * _text.BaseCharacterSize / DesignSize.x);
                _line.gameObject.transform.localRotation = Quaternion.Euler(0f, 0f, angle * Mathf.Rad2Deg);
                _line.DesignSize.x = DesignSize.x / Mathf.Cos(angle);
                _text.Text = value;
            }
        }

        public void SetCharacterSize(float chSize)
        {
            _text.BaseCharacterSize = chSize;
            Text = _text.Text;
        }

        public override void OnLayout()
        {
            StoreUtils.ColorizeIfUpdated(this, _text);
            StoreUtils.ColorizeIfUpdated(this, _line);
        }
    }
}
