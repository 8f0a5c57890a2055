/*
 * A clickable list row with a main text, an optional comment line, optional left and right child
 * controls and a separator. Awake looks up any named children that were not assigned in the
 * inspector. Every change to Left or Right reruns UpdateBorders, so the text insets track which
 * side controls exist. The text and comment setters assume Awake has already resolved their
 * children.
 */
using UnityEngine;

namespace Evrerel.Interface
{
    public class ListItem : Button
    {
        public const float HEIGHT = 56f;

        /// <summary>
        /// _offset is both the gap added after a right control's width and the separator's inset on
        /// both sides.
        /// </summary>
        [SerializeField]
        private float _offset;
        [SerializeField]
        private SpriteText _text;
        [SerializeField]
        private SpriteText _comment;
        private Control _left;
        private Control _right;
        [SerializeField]
        private Control _separator;

        public ListItem()
        {

        }

        public override void Awake()
        {
            base.Awake();
            if (_text == null)
                _text = this.GetChild<SpriteText>("Text", false);

            if (_comment == null)
                _comment = this.GetChild<SpriteText>("Comment", false);

            if (_separator == null)
                _separator = this.GetChild<Control>("Separator", false);

            UpdateBorders();
        }

        public Control Left
        {
            set
            {
                _left = value;

                // The control is reparented under this row and pinned to the left edge. Assigning
                // null only clears the field and shrinks the text inset.
                if (_left != null)
                {
                    _left.transform.parent = transform;
                    _left.name = "Left";

                    _left.Anchor[0] = Control.anchor.MIN_SIDE;
                    _left.BorderMin.x = 0;
                }

                UpdateBorders();
            }
            get { return _left; }
        }

        public Control Right
        {
            set
            {
                _right = value;

                // The right control is reparented under this row and anchored to the max side. Its
                // width then sets the text's right inset in UpdateBorders.
                if (_right != null)
                {
                    _right.transform.parent = transform;
                    _right.name = "Right";
                    _right.Anchor[0] = Control.anchor.MAX_SIDE;
                }

                UpdateBorders();
            }
            get { return _right; }
        }

        public string Text
        {
            set
            {
                // Rich text is switched on only when the string contains "color". For any other
                // string it stays off.
                _text.RichText = value != null && value.Contains("color");
                _text.Text = value;
            }
        }

        public string TextColorTag
        {
            set
            {
                _text.colorTag = value;
            }
            get
            {
                return _text.colorTag;
            }
        }

        public bool IsMultiline
        {
            set
            {
                _text.multiline = value;
            }
            get
            {
                return _text.multiline;
            }
        }

        public string Comment
        {
            set
            {
                // An empty or null comment hides the comment line and returns the text to a zero
                // top border. Otherwise the text moves down by the comment's base character size
                // plus 2, for example 16 when that size is 14.
                var hasComment = !string.IsNullOrEmpty(value);
                _comment.SetActive(hasComment);

                _comment.RichText = value != null && value.Contains("color");
                _comment.Text = value;

                _text.BorderMin.y =  hasComment ? _comment.BaseCharacterSize + 2 :  0;
            }
        }

        public string CommentColorTag
        {
            set
            {
                _comment.colorTag = value;
            }
            get
            {
                return _comment.colorTag;
            }
        }

        public bool HasSeparator
        {
            set
            {
                if (_separator != null)
                    _separator.SetActive(value);
            }
            get
            {
                // Reports activeInHierarchy, so it is false while any parent is inactive, even
                // after being set to true.
                return _separator != null && _separator.gameObject.activeInHierarchy;
            }
        }

        public void UpdateBorders()
        {
            // The left inset is 64 with a left control and 16 without. On the right it is the
            // right control's design width plus _offset (for example 40 + 8 = 48), or 10 when
            // there is no right control. Text and comment share these insets.
            var l = _left != null ? 64 : 16;
            var r = GetWidth(_right);

            _text.BorderMin.x = l;
            _comment.BorderMin.x = l;
            _text.BorderMax.x = _comment.BorderMax.x = r;

            if (_separator != null)
            {
                _separator.BorderMin.x = _separator.BorderMax.x = _offset;
            }
        }

        private float GetWidth(Control control)
        {
            return control != null ? control.DesignSize.x + _offset : 10f;
        }
    }
}
