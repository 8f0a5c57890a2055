/*
 * Label that scrolls its text sideways when the text is wider than the label and fades it at the
 * edges. When scrolling is needed, the Text setter shows the text twice with spaces between,
 * forces left alignment and measures how far it can shift. Update moves the shift forward each
 * frame through the "_Shift" material parameter. It pauses for _waitTime at the start of each pass
 * and jumps back once the end is reached. Update also reapplies the stored text whenever the label
 * width changes or the scrolling state no longer matches the width.
 */
using UnityEngine;
using System.Text;

namespace Evrerel.Interface
{
    public class ScrollingText : SpriteText
    {
        [SerializeField] private float _leftFadeBorder;
        [SerializeField] private float _rightFadeBorder;

        [SerializeField] private int _spaces;
        [SerializeField] private float _scrollSpeed;
        [SerializeField] private float _waitTime;

        private float _shift;
        private float _scrollableWidth;
        private float _textWidth;

        /// <summary>
        /// The text as set by the caller; base.Text may hold the doubled copy instead.
        /// </summary>
        private string _realText;

        private float _waitTimeLeft;
        private float _prevTotalWidth;

        private HorizontalAlignment _realAlignment;

        public float Shift
        {
            get { return _shift; }
            set
            {
                _shift = value;
                TextMaterial.SetFloat("_Shift", value);
            }
        }

        public float TotalWidth
        {
            get { return size.x; }
        }

        public float ScrollingWidth
        {
            get { return TotalWidth - _leftFadeBorder - _rightFadeBorder; }
        }

        /// <summary>
        /// Example: text 120 wide in a 100-wide label needs scrolling. If the doubled string
        /// measures 250, _scrollableWidth is 130, the width of one copy plus the spaces. At
        /// MaxShift the second copy therefore sits where the first began, so resetting to MinShift
        /// gives no visible jump.
        /// </summary>
        public override string Text
        {
            get { return base.Text; }
            set
            {
                _realText = value;
                _textWidth = GetTextSizeSimple(value).x * PixelScale;
                Shift = MinShift;

                if (NeedScrolling)
                {
                    var stringBuilder = new StringBuilder(value.Length * 2 + _spaces);
                    stringBuilder.Append(value);
                    stringBuilder.Append(' ', _spaces);
                    stringBuilder.Append(value);
                    horizontalAlignment = HorizontalAlignment.Left;
                    base.Text = stringBuilder.ToString();
                    _scrollableWidth = GetTextSizeSimple(Text).x * PixelScale - _textWidth;
                    _waitTimeLeft = _waitTime;
                    NeedFade = true;
                }
                else
                {
                    horizontalAlignment = _realAlignment;
                    base.Text = value;
                    _waitTimeLeft = 0;
                    NeedFade = false;
                }
            }
        }

        // ReSharper disable once ConvertToAutoPropertyGetterOnly
        public float MinShift
        {
            get { return 0; }
        }

        public float MaxShift
        {
            get { return MinShift + _scrollableWidth; }
        }

        public override void Awake()
        {
            // The alignment is saved before anything changes it, because the Text setter forces
            // Left while scrolling and restores this value afterwards. Each label gets its own
            // material instance, so shift and fade values set on one label do not affect others.
            _realAlignment = horizontalAlignment;
            base.Awake();
            UpdateMesh();
            TextMaterial = Instantiate(Resources.Load<Material>("Materials/ScrollingText"));
            NeedFade = NeedScrolling;
        }

        protected override void Update()
        {
            var totalWidth = TotalWidth;
            // IsScrolling is true when the shown text differs from the stored text, which happens
            // when the doubled copy is on display.
            if (_prevTotalWidth != totalWidth || NeedScrolling != IsScrolling)
                Text = _realText;
            _prevTotalWidth = totalWidth;
            if (!NeedScrolling) return;

            TextMaterial.SetFloat("_LeftFadeBorder", _leftFadeBorder);
            TextMaterial.SetFloat("_RightFadeBorder", _rightFadeBorder);
            TextMaterial.SetFloat("_Width", ScrollingWidth);

            // Example: 0.05 seconds of waiting are left and the frame takes 0.1. The wait ends at
            // -0.05, delta becomes 0.05 and scrolling resumes this frame for those 0.05 seconds.
            var delta = Time.deltaTime;
            if (_waitTimeLeft > 0)
            {
                _waitTimeLeft -= delta;
                delta = -_waitTimeLeft;
                Shift = MinShift;
            }

            if (delta <= 0) return;

            var newShift = Shift + delta * _scrollSpeed;
            // Past the end, the shift returns to the start and the pause begins again.
            if (newShift > MaxShift)
            {
                Shift = MinShift;
                _waitTimeLeft = _waitTime;
            }
            else
            {
                Shift = newShift;
            }
        }

        private bool NeedScrolling
        {
            // The comparison is strict, so text exactly as wide as the label does not scroll.
            get { return _textWidth > TotalWidth; }
        }

        private bool IsScrolling
        {
            get { return Text != _realText; }
        }

        private bool NeedFade
        {
            set { TextMaterial.SetFloat("_NeedFade", value ? 1 : 0); }
        }
    }
}
