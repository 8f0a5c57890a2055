/*
 * Draws a text label through a TextMesh on a child object named "TextMeshObject", and uses a
 * GUIStyle with the same font and pixel size to measure, wrap and truncate the text first. Text
 * enters through the Text setter, Copy or Update, goes through ProcessString2 (or
 * ProcessStringSimple) into displayString, and UpdateMesh pushes that string, size, alignment and
 * color to the TextMesh. LayoutText runs only while _textNeedsLayout is set; character-size
 * changes, the width/height setters and OnLayout raise that flag. With RichText, ProcessTags
 * removes <a> tags and records their ranges, CalcHrefFrames turns those ranges into per-row
 * rectangles, and OnClick hit-tests them to raise OpenHref.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using System.Text.RegularExpressions;
using Evrerel;

namespace Evrerel.Interface
{
    [Serializable]
    public class SpriteText : Colored
    {
        public  OnUpdateMeshDelegate OnUpdateMesh;
        [HideInInspector]
        public float offsetZ = 0.0f;
        protected float lineSpaceSize = 0.0f;
        public enum HorizontalAlignment { Left, Center, Right }
        public HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left;
        /// <summary>
        /// The setter calls LayoutText, which only re-lays out when _textNeedsLayout is already
        /// set, so a spacing change alone does not trigger a new layout.
        /// </summary>
        public float CharacterSpacing
        {
            get { return characterSpacing; }
            set
            {
                characterSpacing = value;
                LayoutText();
            }
        }

        /// <summary>
        /// Target width in the same units as the measured text; ProcessString2 multiplies it by
        /// PixelScale and uses it instead of size.x only when nonzero and either ShouldResizeToFit
        /// is set or HasVerticalLimit is off.
        /// </summary>
        private float _expectedWidth = 0;
        /// <summary>
        /// Target height, used the same way but only when ShouldResizeToFit and HasVerticalLimit
        /// are both set; zero means fall back to size.y.
        /// </summary>
        private float _expectedHeight = 0;

        public SpriteFontDefinition font;
        public bool multiline = false;
        [HideInInspector]
        public bool isClone = false;

        /// <summary>
        /// When false, ProcessString2 skips every height check and sets DesignSize.y to the
        /// measured text height, so the control grows downward with its text.
        /// </summary>
        public bool HasVerticalLimit = true;

        [HideInInspector]
        public int tabSize = 4;           //adjust tab size in definition
        protected string tabSpaces = "    ";

        /// <summary>
        /// Measured text size in units (GUIStyle pixels divided by PixelScale). Both are reset to 0
        /// before each layout, so they stay 0 for empty text or when no font is set.
        /// </summary>
        private float _realTextHeight = 0;
        private float _realTextWidth = 0;
        protected bool m_hidden = false;

        protected float totalWidth = 0.0f;
        /// <summary>
        /// Set by the Text setter in Dynamic mode so that the next OnLayout lays the text out again
        /// from the base character size at the container's current size.
        /// </summary>
        protected bool stringContentChanged = true;
        /// <summary>
        /// The string actually handed to the TextMesh; it can differ from _text by inserted wrap
        /// newlines, a trailing "..." and replaced tabs.
        /// </summary>
        protected string displayString = string.Empty;

        // Text that is actually drawn on screen may contain
        // intermediate newlines which were added to
        // achieve wordwrap.
        // Describes such a newline on on-screen string.
        protected struct NewlineInsertInfo
		{
            public int index;		// Index of newline on on-screen-string.
            public int charDelta;	// Distance of how far  newline was inserted.
			// For each p : PlainCharIndex,
			// charDelta denotes the index delta when converted
			// from PlainCharIndex to DisplayCharIndex.
            public NewlineInsertInfo(int idx, int delta)
            {
                index = idx;
                charDelta = delta;
            }
        }
        /// <summary>
        /// PlainIndexToDisplayIndex walks this list in order and stops at the first entry past the
        /// queried index, so entries must stay sorted by ascending index.
        /// </summary>
        protected List<NewlineInsertInfo> newLineInserts = new List<NewlineInsertInfo>();
		private        bool prevShoudlResizeToFit = false;
        /// <summary>
        /// ProcessString2 lowers RealCharacterSize by one per overflowing pass until the text fits
        /// or _minCharacterSize is reached.
        /// </summary>
        public bool ShouldResizeToFit = false;	// change font size by container's size

		[Obsolete("IsSimple is obsolete, use TruncateMode instead")]
		public bool IsSimple = false;
        /// <summary>
        /// Resize and DoNothing go through ProcessStringSimple with no wrapping or truncation;
        /// other modes use the full layout in ProcessString2. In Dynamic mode the Text setter lays
        /// out immediately and again at the next OnLayout.
        /// </summary>
        public TruncateMode TruncateMode;
        [UnityEngine.SerializeField]
        private float characterSize = 1.0f;
        [UnityEngine.SerializeField]
        private float _minCharacterSize;
        public string characterSizeTag = string.Empty;

        /// <summary>
        /// Effective size used for TextMesh.fontSize and the measuring GUIStyle; it equals
        /// characterSize unless resize-to-fit shrank it.
        /// </summary>
        private float _realCharacterSize = 0;

        public float RealTextWidth
        {
            get
            {
                return _realTextWidth;
            }
        }

        public float RealCharacterSize
        {
            get
            {
                return _realCharacterSize;
            }
            // Values below _minCharacterSize are silently ignored: with a minimum of 8, assigning
            // 7 leaves the current size unchanged. Only a real change raises _textNeedsLayout, and
            // nothing is laid out here.
            private set
            {
                if (value < _minCharacterSize) { 
                    return;                
                }
                if (_realCharacterSize != value)
                {
                    _realCharacterSize = value;
                    _textNeedsLayout = true;
                }
            }
        }
        public float BaseCharacterSize
        {
            get
            {
                return characterSize;
            }
            // Also resets the effective size to the new base, which is how every new text restarts
            // shrinking from full size. If the base is below the minimum, the effective size keeps
            // its old value.
            set
            {
                characterSize = value;
                RealCharacterSize = characterSize;
            }
        }

        //UI-specific parameters
        [HideInInspector]
        private GameObject textMeshGameObject;
        [HideInInspector]
        private TextMesh textMesh;
        /// <summary>
        /// Finds the TextMesh on the child object on first use and caches it. If the child has
        /// none, one is added with a MiddleCenter anchor, which UpdateMesh later replaces from
        /// horizontalAlignment.
        /// </summary>
        private TextMesh TextMesh { get {
                if (textMesh == null)
                {
                    textMesh = (TextMesh)TextMeshGameObject.GetComponent(typeof(TextMesh));
                    if (textMesh == null)
                    {
                        TextMeshGameObject.AddComponent<TextMesh>();
                        textMesh = (TextMesh)TextMeshGameObject.GetComponent(typeof(TextMesh));
                        textMesh.anchor = TextAnchor.MiddleCenter;
                    }
                }

                return textMesh;
            }
        }
        /// <summary>
        /// Reuses an existing child named "TextMeshObject", such as one carried over by
        /// instantiation, so that a second child is not created. A new child sits at the local
        /// origin on this object's layer, and only in that case does it get the current richText
        /// value here.
        /// </summary>
        private GameObject TextMeshGameObject { get {
                if (textMeshGameObject == null)
                {
                    var textMeshTransform = transform.Find("TextMeshObject");
                    if (textMeshTransform == null)
                    {
                        textMeshGameObject = new GameObject("TextMeshObject");
                        textMeshGameObject.transform.parent = transform;
                        textMeshGameObject.transform.localPosition = Vector3.zero;
                        textMeshGameObject.transform.localRotation = Quaternion.identity;
                        textMeshGameObject.layer = gameObject.layer;
                        textMeshGameObject.AddComponent<TextMesh>();
                        textMesh = (TextMesh)textMeshGameObject.GetComponent(typeof(TextMesh));
                        textMesh.anchor = TextAnchor.MiddleCenter;

                        textMesh.richText = RichText;
                    }
                    else
                    {
                        textMeshGameObject = textMeshTransform.gameObject;
                    }
                }
                return textMeshGameObject;
            }
        }    //for creating UI text

        //enable formatting for bols etc
        public bool richText = false;

        /// <summary>
        /// Pushes the value to both the TextMesh and the cached GUIStyle so that rendering and
        /// measuring agree on whether tags are markup or visible characters.
        /// </summary>
        public bool RichText { get {
                return richText;
            } set {
                richText = value;
                if (textMesh != null) textMesh.richText = value;
                if (textGUIStyle != null) textGUIStyle.richText = value;
            }
        }
        private string[] lines;

        /// <summary>
        /// Gate for LayoutText: when false, LayoutText returns without doing anything.
        /// </summary>
        private bool _textNeedsLayout = false;
        private GUIStyle textGUIStyle;
        /// <summary>
        /// Copy of _text as last processed; Update compares it with _text to catch direct writes to
        /// the public field.
        /// </summary>
        private string _oldText = string.Empty;
        /// <summary>
        /// Source text before localization, wrapping and truncation; Init replaces it with its
        /// localized form through the Text setter.
        /// </summary>
        public string _text = "Hello World";

        /// <summary>
        /// lineSpacing is forced to 1, and _realCharacterSize is seeded directly, bypassing the
        /// minimum check in the setter. Unity appends "(Clone)" to instantiated copies, which is
        /// what isClone keys on.
        /// </summary>
        public override void Awake()
        {
            lineSpacing = 1;
            _realCharacterSize = characterSize;
            if (name.EndsWith("(Clone)")) {
                isClone = true;
            }
            Init();            
        }

        /// <summary>
        /// Pushes whatever displayString Awake produced to the TextMesh, including the case where
        /// no layout ran.
        /// </summary>
        public virtual void Start()
        {
            UpdateMesh();
        }

        [HideInInspector]
        public float characterSpacing        = 1.0f;

        //line spacing is based off of the character's size property, this multiplier allows
        //for custom spacing
        [HideInInspector]
        public float lineSpacing = 1.0f;

        /// <summary>
        /// tabSpaces must be built before the Text assignment because ProcessString2 replaces every
        /// tab with it; a tabSize of 4 yields four spaces.
        /// </summary>
        protected virtual void Init() {
            var sb = new StringBuilder();
            for (var i = 0; i < tabSize;  i++) {
                sb.Append(' ');
            }
            tabSpaces = sb.ToString();

            Text = LocalizeString(_text);
		}

        /// <summary>
        /// Returns Localization.Localize of the key between the first two "%%" markers and drops
        /// any text outside them: "%%title%%" and "a %%title%% b" both become Localize("title").
        /// Text without a second marker is returned unchanged.
        /// </summary>
        protected string LocalizeString(string str)
        {
            if (str == null) return str;
            int fromIndex = 0;
            int index = str.IndexOf("%%", fromIndex);
            if (index == str.Length || index == -1 ) return str;

            int index1 = str.IndexOf("%%", index + 2);
            if (index1 == str.Length || index1 == -1) return str;

            string ts = str.Substring(index + 2, index1 - index - 2);
            return Localization.Localize(ts);
        }

        /// <summary>
        /// Places the child at the left edge, the center or the right edge of the box, then anchors
        /// the TextMesh on the matching side so the text grows inward from that point.
        /// </summary>
        public void UpdateMesh()
        {
            var tempPos = Vector3.zero;
            if (horizontalAlignment == HorizontalAlignment.Left)
            {
                tempPos = new Vector3(-size.x / 2, 0, 0);            //positioning
            }
            else if (horizontalAlignment == HorizontalAlignment.Center)
            {
                tempPos = new Vector3(0, 0, 0);            //positioning
            }
            else if (horizontalAlignment == HorizontalAlignment.Right)
            {
                tempPos = new Vector3(size.x / 2, 0, 0);            //positioning
            }
            TextMeshGameObject.transform.localPosition = tempPos;

            TextMesh.text = displayString;
            // The fixed characterSize of 10 makes fontSize alone control the scale; fontSize uses
            // the same formula as TextGUIStyle, so a size of 12 at PixelScale 2 renders and
            // measures at 24.
            TextMesh.characterSize = 10.0f;
            TextMesh.fontSize = Mathf.FloorToInt(_realCharacterSize*PixelScale);
            // The cast works because HorizontalAlignment declares Left, Center and Right in the
            // same order as TextAlignment.
            TextMesh.alignment = (TextAlignment)horizontalAlignment;
            if (horizontalAlignment == HorizontalAlignment.Left)
            {
                TextMesh.anchor = TextAnchor.MiddleLeft;
            }
            else if (horizontalAlignment == HorizontalAlignment.Center)
            {
                TextMesh.anchor = TextAnchor.MiddleCenter;
            }
            else if (horizontalAlignment == HorizontalAlignment.Right)
            {
                TextMesh.anchor = TextAnchor.MiddleRight;
            }
            // The font and its material are swapped together and only when the font differs, which
            // avoids reassigning the shared material on every update.
            if (TextMesh.font != font.font) {

                TextMesh.font = font.font;
                var textMeshRenderer = (MeshRenderer)TextMeshGameObject.GetComponent(typeof(MeshRenderer));
                textMeshRenderer.sharedMaterial = font.material;
            }
            UpdateColor();
        }


        /// <summary>
        /// Combines color with finalAlpha, so a color alpha of 0.8 with finalAlpha 0.5 gives 0.4.
        /// The TextMesh is written only when the result differs.
        /// </summary>
        void UpdateColor() {
            if (TextMesh != null)
            {
                finalColor = color;
                finalColor.a *= finalAlpha;
                if (TextMesh.color != finalColor)
                {
                    TextMesh.color = finalColor;
                }
            }
        }
        
        /// <summary>
        /// Adds the charDelta of every insert whose index is at or before the plain index. With
        /// inserts (5,1) and (12,1), plain index 7 maps to 8 and plain index 3 stays 3.
        /// </summary>
        public int PlainIndexToDisplayIndex(int plainCharIndex)
		{
			var displayCharIndex = plainCharIndex;
            for(var i=0; i < newLineInserts.Count; ++i) {
                NewlineInsertInfo nlinfo = newLineInserts[i];
                if(nlinfo.index <= plainCharIndex) {
                    displayCharIndex += newLineInserts[i].charDelta;
                } else {
					break;
				}
            }

			return displayCharIndex;
		}

        private StringBuilder displaySB = new StringBuilder();
		
		/// <summary>
		/// For the current Text this returns the cached width from the last layout; any other
		/// string is measured now with the current style and divided by PixelScale.
		/// </summary>
		public float GetTextWidth(string str){
            if (str == this.Text)
				return _realTextWidth;
            myContent.text = str;
			return TextGUIStyle.CalcSize(myContent).x/PixelScale;
		}
		/// <summary>
		/// The minimum is zeroed so the setter accepts any size, and the style picks up the
		/// temporary size because TextGUIStyle reads _realCharacterSize each time it is accessed.
		/// If size differs from the current size, both the change and the restore raise
		/// _textNeedsLayout, so the next LayoutText re-lays out.
		/// </summary>
		public float GetTextWidthForCharacterSize (string str, float size) {
			float tempRealCharacterSize = _realCharacterSize;
			float tempMinCharacterSize = this._minCharacterSize;
			this._minCharacterSize = 0;
			this.RealCharacterSize = size;
			myContent.text = str;
			float result = TextGUIStyle.CalcSize(myContent).x/PixelScale;
			this._minCharacterSize = tempMinCharacterSize;
			this.RealCharacterSize = tempRealCharacterSize;
			return result;
		}
		
		/// <summary>
		/// characterSize is written to the field rather than through BaseCharacterSize, so
		/// _realCharacterSize keeps its previous value. _hrefs is assigned by reference, so both
		/// controls share the same HrefInfo objects until ProcessTags gives this one its own. The
		/// text is processed but not pushed to the mesh here.
		/// </summary>
		public virtual void Copy(SpriteText s) {
            offsetZ = s.offsetZ;
            characterSize = s.characterSize;
			lineSpacing = s.lineSpacing;
			lineSpaceSize = s.lineSpaceSize;
			Anchor = s.Anchor;
			horizontalAlignment = s.horizontalAlignment;
			tabSize = s.tabSize;
			color = s.color;
			alpha = s.alpha;
			finalAlpha = s.finalAlpha;
			_text = s.Text;
            _hrefs = s._hrefs;

            ProcessString2 (_text);
            m_hidden = s.m_hidden;
		}

        /// <summary>
        /// Force-call text formatting
        /// </summary>
        protected void LayoutText()
        {
            if (!_textNeedsLayout)
                return;
            ProcessString2(_text);
            UpdateMesh();
            _textNeedsLayout = false;
            // prevSize lets OnLayout detect that the box was resized since the last layout.
            prevSize = size;
        }

        public override void OnLayout()
        {
            // Re-lays out when Dynamic mode changed the text, or when the container size changed
            // (unless IsSimple); resetting to the base size first lets resize-to-fit shrink again
            // from full size.
            if (stringContentChanged || (prevSize != size && !IsSimple))
            {
                RealCharacterSize = BaseCharacterSize;
                _textNeedsLayout = true;                
            }
            LayoutText();
            UpdateColor();
            stringContentChanged = false;
        }

        /// <summary>
        /// Only stores the color; the TextMesh receives it at the next UpdateColor, run by OnLayout
        /// and UpdateMesh.
        /// </summary>
        public void SetColor(Color c) {
			if (c != color)
            {
                color = c;
            }
        }

        /// <summary>
        /// With a vertical limit the width is only stored for the next layout; without one the text
        /// is laid out right away, because the width then decides the wrapping and the resulting
        /// height.
        /// </summary>
        public void SetExpectedWidth(float w) {
            if(_expectedWidth == w) return;
            _expectedWidth = w;
            if(!HasVerticalLimit) {
                _textNeedsLayout = true;
                LayoutText();
            }
        }

        /// <summary>
        /// Always forces a layout from the base size when either dimension changed, so the fit
        /// search starts over at the new box.
        /// </summary>
        public void SetExpectedWidthAndHeight(float w, float h) {
            if (_expectedWidth == w && _expectedHeight == h) return;
            _expectedWidth = w;
            _expectedHeight = h;
            _textNeedsLayout = true;
            RealCharacterSize = BaseCharacterSize;
            LayoutText();

        }

        /// <summary>
        /// The font goes straight onto the TextMesh; the next UpdateMesh replaces it with font.font
        /// whenever the two differ. UnloadUnusedAssets releases assets with no remaining
        /// references, such as a font no longer in use.
        /// </summary>
        public void SetFont(Font font)
        {
            TextMesh.font = font;
            LayoutText();
            Resources.UnloadUnusedAssets();
        }

		public bool IsHidden() {
			return m_hidden;
		}
		
        public virtual string Text
        {
            set
            {
                // Skips the work only when both copies already match, so Update can re-run the
                // setter after a direct write to _text even though _text already holds the new
                // value.
                if (_text == value && _oldText == value) return;
                _text = value;
                _oldText = _text;
                RealCharacterSize = BaseCharacterSize;
                // Dynamic mode lays out now and also flags the next OnLayout, so the text is laid
                // out again once the container has its final size.
                if (TruncateMode == TruncateMode.Dynamic && !IsSimple)
                {
                    ProcessString2(_text);
                    UpdateMesh();
                    stringContentChanged = true;
                }
                else
                {
                    _textNeedsLayout = true;
                    LayoutText();
                    stringContentChanged = false;
                }
                
            }
            get{
                return _text;
            }   
        }	
		
		public string DisplayString {
			get {
				return displayString;
			}
		}

        //for setting anchor from outside
		public void SetAnchor(Control.anchor[] a)
		{
			// LayoutText runs here only if a layout is already pending.
			Anchor=a;
			LayoutText();
		}

        public void SetHorizontalAlignment(HorizontalAlignment a)
        {
            horizontalAlignment = a;
            LayoutText();
        }


        public Material TextMaterial
        {
            get { return TextMesh.GetComponent<Renderer>().sharedMaterial; }
            // This sets sharedMaterial, so the change affects every renderer that uses the same
            // material.
            set { TextMesh.GetComponent<Renderer>().sharedMaterial = value; }
        }

        /// <summary>
        /// Catches writes that bypass the Text setter, such as inspector edits to _text, and runs
        /// them through the setter so they are localized-free but laid out.
        /// </summary>
        protected virtual void Update()
        {
            if (_text != _oldText)
            {
                Text = _text;
            }
        }

        /// <summary>
        /// Every access re-applies font, size, rich text and wrapping from current state, and
        /// resets alignment to MiddleLeft and fixed sizes to 0. Callers that need other values set
        /// them after fetching the style.
        /// </summary>
        private GUIStyle TextGUIStyle {
			get {
				if(null == textGUIStyle) {
					textGUIStyle = new GUIStyle();
				}
				textGUIStyle.alignment = TextAnchor.MiddleLeft;
				textGUIStyle.clipping = TextClipping.Overflow;
				textGUIStyle.fixedHeight = 0;
				textGUIStyle.fixedWidth = 0;
				textGUIStyle.font = this.font.font;
				textGUIStyle.fontSize = Mathf.FloorToInt(_realCharacterSize*PixelScale);
				textGUIStyle.fontStyle = TextMesh.fontStyle;
                textGUIStyle.richText = RichText;
				textGUIStyle.stretchHeight = false;
				textGUIStyle.stretchWidth = false;
            
                
				textGUIStyle.wordWrap = multiline;
				
				return textGUIStyle;
			}
		}

        /// <summary>
        /// Any value outside the three cases falls back to MiddleLeft.
        /// </summary>
        private TextAnchor HorizontalAlignmentToTextAnchor(HorizontalAlignment ha)
        {
            switch (ha)
            {
                case HorizontalAlignment.Left: { return TextAnchor.MiddleLeft; }
                case HorizontalAlignment.Center: { return TextAnchor.MiddleCenter; }
                case HorizontalAlignment.Right: { return TextAnchor.MiddleRight; }
                default: break;
            }
            return TextAnchor.MiddleLeft;
        }

        /// <summary>
        /// The tag map indexes the string left after &lt;a&gt; tags are removed; true marks
        /// characters that belong to Unity rich-text tags, which are kept in the string but not
        /// drawn.
        /// </summary>
        private struct TagProcessingResult
        {
            public bool[] IsTagMapWithoutNonUnityTags;
            public ICollection<HrefInfo> Hrefs;
            public string StringWithoutNonUnityTags;
        }


        /// <summary>
        /// start is an index into the string with &lt;a&gt; tags removed, and length covers the
        /// whole tag text.
        /// </summary>
        private struct tagRange {
            public tagType type;
            public int start;
            public int length;

            public tagRange(tagType type, int start, int length) {
                this.type = type;
                this.start = start;
                this.length = length;
            }
        }


        private enum tagType {
            B,
            I,
            SIZE,
            COLOR,
            MATERIAL,
            QUAD,
            A
        }


        /// <summary>
        /// Lays out _text for the Truncate and Dynamic modes and fills displayString with the text
        /// to draw. Resize, DoNothing and IsSimple go to ProcessStringSimple. If ShouldResizeToFit is set
        /// and the text overflows, it lowers RealCharacterSize by one and calls itself again.
        /// Otherwise it copies the text one character at a time. It inserts a newline wherever the
        /// measured cursor drops to a new row, and cuts the text with "..." once the box is
        /// exceeded.
        /// </summary>
        protected void ProcessString2(string str)
        {

            // Without a font nothing is measured, and displayString keeps its previous value.
            if (font==null) return;

            if (IsSimple || TruncateMode == TruncateMode.Resize || TruncateMode == TruncateMode.DoNothing) {
                ProcessStringSimple(str);
                return;
            }

            _realTextHeight = 0;
            _realTextWidth = 0;
                        
            // Recording the text here keeps Update from processing it a second time.
            _text = str;
            _oldText = _text;

            if (str == null || string.IsNullOrEmpty(str))
            {
                displayString = string.Empty;
                return;
            }

            var gs = TextGUIStyle;
            gs.alignment = HorizontalAlignmentToTextAnchor(horizontalAlignment);

            var pxWidth = size.x;            
            if (ShouldResizeToFit || !HasVerticalLimit)
            {
                if (_expectedWidth != 0)
                    pxWidth = _expectedWidth * PixelScale;
            }

            // Only multiline text gets a fixed width, so the GUIStyle wraps it at the box width;
            // single-line text is measured unwrapped.
            gs.fixedWidth=multiline ? pxWidth : 0;
            gs.fixedHeight = 0;

            // lineHeightCoef relates the font definition's line spacing per font size to the
            // GUIStyle's line height per font size, scaled by the TextMesh line spacing. pxHeight
            // is divided by it so height limits are compared in GUIStyle units, and the final
            // height is multiplied by it again.
            var lineRelativeHeight = (font.lineSpacing / font.fontSize);
            var guistyleRelativeLineheight = (gs.lineHeight / gs.fontSize);
            var lineHeightCoef = lineRelativeHeight / guistyleRelativeLineheight * TextMesh.lineSpacing;

            // A zero height is never compared, because every height check also requires
            // HasVerticalLimit.
            var pxHeight = HasVerticalLimit ? size.y : 0;
            if (ShouldResizeToFit && HasVerticalLimit)
            {
                if (_expectedHeight != 0)
                    pxHeight = _expectedHeight * PixelScale;
            }

            pxHeight /= lineHeightCoef;

            displaySB.Length = 0;

            if (str.IndexOf('\t') != -1)
			    str = str.Replace("\t", tabSpaces);

            var strInner = str;
            bool[] strInnerTagMap = null;
            
            // <a> tags are removed before measuring, while Unity tags stay in the string and are
            // marked in the tag map so the loop below copies them without placing them.
            if (RichText)
            {
                var tagRes = ProcessTags(strInner);
                strInnerTagMap = tagRes.IsTagMapWithoutNonUnityTags;
                _hrefs = tagRes.Hrefs;
                strInner = tagRes.StringWithoutNonUnityTags ?? strInner;

            }


            myContent.text = strInner;


            var measurement = gs.CalcSize(myContent);
            measurement.y = gs.CalcHeight(myContent, measurement.x);

            // && binds tighter than ||, so this reads: the width limit is exceeded, or the text is
            // multiline with a vertical limit and exceeds the height.
            if (pxWidth != 0 && measurement.x > pxWidth || multiline && HasVerticalLimit && measurement.y > pxHeight)
            {
                // Each recursion shrinks the font by one unit. It stops before one unit less
                // would fall below _minCharacterSize, or at 1, so a font that starts at 12
                // recurses at most 11 times. The RealCharacterSize setter ignores values below
                // _minCharacterSize, which is why the guard checks it before subtracting.
                if (ShouldResizeToFit && _realCharacterSize - 1 >= _minCharacterSize && _realCharacterSize > 1)
                {
                    RealCharacterSize -= 1;
                    ProcessString2(str);
                    return;                                            
                }
            }
            // positions receives one cursor position per drawn character and per inserted newline;
            // addedNewLines holds the displaySB indices of inserted newlines so that truncation
            // can drop a dangling one.
            positions.Clear();
            addedNewLines.Clear();
            // Finds the first character outside a Unity tag, so baseY is the row of the first
            // visible character; a string made only of tags leaves the index at its length.
            var firstMeaningfulCharInd = 0;
            if(RichText) {
                for(; firstMeaningfulCharInd < strInnerTagMap.Length; firstMeaningfulCharInd++) {
                    if(!strInnerTagMap[firstMeaningfulCharInd]) {
                        break;
                    }
                }
            }


            var rect = Rect.MinMaxRect(0, 0, measurement.x, measurement.y);

            var cur = gs.GetCursorPixelPosition(rect, myContent, firstMeaningfulCharInd);

            var prev = strInner[0];
            var baseY = cur.y;
            int hiddenTags = 0;
            displaySB.Append (prev);
            positions.Add(cur);

            var stringTooBig = false;

            var i = 1;
            // Tag characters are copied without a position and counted in hiddenTags. For a
            // visible character, a change in cursor row that did not follow an explicit '\n' means
            // the GUIStyle wrapped there, so a newline is inserted because the TextMesh does not
            // wrap by itself.
            for (; i < strInner.Length; ++i) {
                var next = gs.GetCursorPixelPosition(rect, myContent, i);
                if (RichText && strInnerTagMap[i])
                {
                    displaySB.Append(strInner[i]);
                    hiddenTags++;
                }
                else
                {
                    if (next.y != cur.y && prev != '\n')
                    {
                        displaySB.Append('\n');
                        positions.Add(next);
                        addedNewLines.Add(displaySB.Length - 1);
                        if (RichText)
                        {
                            // Href offsets count only characters outside every tag, so hiddenTags
                            // is subtracted to turn the display index into that coordinate.
                            FixHrefsForSymbolInsert(displaySB.Length - 1 - hiddenTags);
                        }                                               
                    }

                    // A character past the right edge right after whitespace does not count as
                    // overflow, so a trailing space can hang outside. On break, i is the first
                    // character that did not fit.
                    if (pxWidth != 0 && next.x > pxWidth && !char.IsWhiteSpace(prev) || multiline && HasVerticalLimit && next.y > pxHeight)
                    {
                        stringTooBig = true;
                        break;
                    }
                    cur = next;

                    prev = strInner[i];
                    displaySB.Append (strInner[i]);
                    positions.Add(next);
                }
            }


            // Positions are shifted so the first row sits at y 0, and the regex strips all tags so
            // string indices line up with the visible characters the positions describe.
            if (RichText)
            {
                var frames = new List<Vector2>(positions.Count);
                for (int frameInd = 0; frameInd != positions.Count; frameInd++)
                {
                    frames.Add(new Vector2(positions[frameInd].x, positions[frameInd].y - baseY));
                }                                
                CalcHrefFrames(frames.ToArray(), Regex.Replace(displaySB.ToString(), "<[^>]+>", string.Empty));
            }

            // The last cursor alone can miss overflow, so the built string is measured again as a
            // whole: its end position for width and its wrapped height.
            if (!stringTooBig) {
                if(pxWidth != 0 || (multiline && HasVerticalLimit)) {                    
                    myContent.text = displaySB.ToString();
                    cur = gs.GetCursorPixelPosition(rect, myContent, myContent.text.Length - 1);
                    cur.y = gs.CalcHeight(myContent, measurement.x);
                    if(pxWidth != 0 && cur.x > pxWidth || multiline && HasVerticalLimit && cur.y > pxHeight) {
                        stringTooBig = true;                     
                    }
				}
            }

            // Truncation measures with a left anchor so that cursor x is the distance from the
            // left edge for every alignment; the real alignment is restored after the "..." is
            // added.
            if (stringTooBig) {
				gs.alignment = TextAnchor.MiddleLeft;
                var j = i;
                // Backward pass: drop trailing tag characters and an inserted newline, try the
                // text plus "...", and remove one more character while that still does not fit.
                for(; j -1 > 0; j--) {
                    while(RichText && j - 1 > 0 && strInnerTagMap[j - 1]) {
                        displaySB.Remove(displaySB.Length - 1, 1);
                        j--;
                    }
                    if(addedNewLines.Contains(displaySB.Length - 1)) {
                        displaySB.Remove(displaySB.Length - 1, 1);
                    }
					myContent.text = displaySB.ToString() + "...";
					cur = gs.GetCursorPixelPosition(rect, myContent, myContent.text.Length - 1);
                    cur.y = gs.CalcHeight(myContent, measurement.x);
                    if ((pxWidth == 0 || cur.x <= pxWidth) && (!multiline || !HasVerticalLimit || cur.y <= pxHeight)) {
						break;
                    } else {
                        displaySB.Remove(displaySB.Length - 1, 1);
                    }
				}

				// Forward pass: add characters back while text plus the next character plus "..."
				// still fits; tag characters are added without testing.
				for (; j < strInner.Length - 1; j++)
                {
                    while (RichText && j < strInner.Length - 1 && strInnerTagMap[j])
                    {
                        displaySB.Append(strInner[j]);
                        j++;
                    }
                    myContent.text = displaySB.ToString() + strInner[j] + "...";
					cur = gs.GetCursorPixelPosition(rect, myContent, myContent.text.Length - 1);
                    cur.y = gs.CalcHeight(myContent, measurement.x);
                    if (pxWidth != 0 && cur.x > pxWidth || multiline && HasVerticalLimit && cur.y > pxHeight) {
						break;
                    }
                    displaySB.Append(strInner[j]);
				}

				displaySB.Append("...");

				gs.alignment = HorizontalAlignmentToTextAnchor(horizontalAlignment);
			}

            // Interpolating Display String.
            var StrDisplayed = displaySB.ToString();
            // Only the height is measured again on the final string; _realTextWidth keeps the
            // width measured before wrapping and truncation.
            myContent.text = StrDisplayed;
            measurement.y = gs.CalcHeight(myContent, measurement.x);
            _realTextHeight = measurement.y / PixelScale * lineHeightCoef;
            _realTextWidth = measurement.x / PixelScale;
            // When the height is free or the font shrinks to fit, DesignSize.y follows the
            // laid-out text.
            if (!HasVerticalLimit || ShouldResizeToFit) DesignSize.y = _realTextHeight;
            displayString = StrDisplayed;
        }

		/// <summary>
		/// Returns the size of str in units, with the height scaled by the same line-height factor,
		/// without touching displayString or the cached text size; a missing font or empty string
		/// gives zero.
		/// </summary>
		public Vector2 GetTextSizeSimple(string str)
		{
            if (font == null || string.IsNullOrEmpty(str))
            {
                return Vector2.zero;
            }
            var gs = TextGUIStyle;
            gs.fixedWidth = 0;
            gs.fixedHeight = 0;
            var lineRelativeHeight = (font.lineSpacing / font.fontSize);
            var guistyleRelativeLineheight = (gs.lineHeight / gs.fontSize);
            var lineHeightCoef = lineRelativeHeight / guistyleRelativeLineheight * TextMesh.lineSpacing;
            myContent.text = str;
            var measurement = gs.CalcSize(myContent);
            measurement.y = gs.CalcHeight(myContent, measurement.x);
            measurement /= PixelScale;
            measurement.y *= lineHeightCoef;
            return measurement;
        }

        
        /// <summary>
        /// Measures the raw string with no wrapping, tab replacement, tag handling or truncation,
        /// and draws it as is. Resize mode (or IsSimple) then sizes DesignSize to the text;
        /// DoNothing leaves the box alone.
        /// </summary>
        protected void ProcessStringSimple(string str) {

            if (font == null)
                return;

            _realTextHeight = 0;
            _realTextWidth = 0;
            
            _text = str;
            _oldText = _text;

            if (str == null || string.IsNullOrEmpty(str)) {
				displayString = string.Empty;
                return;
            }

            var gs = TextGUIStyle;
            gs.fixedWidth = 0;
            gs.fixedHeight = 0;
            var lineRelativeHeight = (font.lineSpacing / font.fontSize);
            var guistyleRelativeLineheight = (gs.lineHeight / gs.fontSize);
            var lineHeightCoef = lineRelativeHeight / guistyleRelativeLineheight * TextMesh.lineSpacing;

            var strInner = str;

            myContent.text = strInner;


            var measurement = gs.CalcSize(myContent);
            measurement.y = gs.CalcHeight(myContent, measurement.x);


            displayString = str;
            _realTextHeight = measurement.y / PixelScale * lineHeightCoef;
            _realTextWidth = measurement.x / PixelScale;
            if (IsSimple || TruncateMode == TruncateMode.Resize)
            {
                DesignSize.x = _realTextWidth;
                DesignSize.y = _realTextHeight;
            }
        }

        /// <summary>
        /// Visits each '&lt;'. Unity tags stay in the output and are recorded as ranges; &lt;a
        /// ...&gt; and &lt;/a&gt; are cut out and become HrefInfo entries. For "&lt;a
        /// href=\"x\"&gt;go&lt;/a&gt;" the output is "go" with Start 0, Length 2 and Href "x"; for
        /// "&lt;b&gt;hi&lt;/b&gt;" the output is unchanged with map entries 0..2 and 5..8 set.
        /// </summary>
        private TagProcessingResult ProcessTags(string str)
        {
            var hrefInfos = new List<HrefInfo>();
            StringBuilder outsb = new StringBuilder(str.Length);
            var tagStack = new Stack<tagRange>();
            var resultTags = new List<tagRange>();      //contains ranges of tags and <quad>
            // Running lengths of Unity tags and of cut <a> tags seen so far; subtracting them
            // converts input positions to positions in the output or in the tag-free text.
            int unitytagsLength = 0;
            int nonUnitytagsLength = 0;
            
            int tagStartPos = str.IndexOf("<", 0);
            int prevTagOffset = 0;

            // Returns true whenever the closer text matches and the stack is not empty, even if
            // the top has another type; such a closer is skipped without being marked. An opening
            // tag enters resultTags only when its closer is found.
            var tryClose = new Func<tagType, string, bool>((type, tag) => {
                if(str.IndexOf(tag, tagStartPos) == tagStartPos && tagStack.Count > 0) {
                    var parent = tagStack.Peek();
                    if(parent.type == type) {

                        tagStack.Pop();
                        resultTags.Add(parent);
                        var tr = new tagRange(type, tagStartPos - nonUnitytagsLength, tag.Length);
                        resultTags.Add(tr);

                        unitytagsLength += tr.length;
                    }
                    return true;
                }
                return false;
            });

            // The opening tag extends to the first '>' after its start, so attribute text is
            // included in the range.
            var tryOpenWithArgs = new Func<tagType, string, bool>((type, tag) => {
                if(str.IndexOf(tag, tagStartPos) == tagStartPos && str.IndexOf(">", tagStartPos) >= tagStartPos) {
                    var range = new tagRange(type, tagStartPos - nonUnitytagsLength, str.IndexOf(">", tagStartPos) + 1 - tagStartPos);
                    tagStack.Push(range);

                    unitytagsLength += range.length;
                    return true;
                }
                return false;
            });

            var tryOpenWithoutArgs = new Func<tagType, string, bool>((type, tag) => {
                if(str.IndexOf(tag, tagStartPos) == tagStartPos) {
                    var range = new tagRange(type, tagStartPos - nonUnitytagsLength, tag.Length);
                    tagStack.Push(range);
                    unitytagsLength += range.length;
                    return true;
                }
                return false;
            });


            //parsing tags
            while(tagStartPos >= 0) {

                // Self-closing <quad .../> is recorded at once up to the first "/>" and never goes
                // on the stack.
                if(str.IndexOf("<quad", tagStartPos) == tagStartPos && str.IndexOf("/>", tagStartPos) >= tagStartPos) {
                    var range = new tagRange(tagType.QUAD, tagStartPos - nonUnitytagsLength, str.IndexOf("/>", tagStartPos) + 2 - tagStartPos);
                    resultTags.Add(range);
                    unitytagsLength += range.length;
                }
                else if(!(tryOpenWithoutArgs(tagType.B, "<b>")
                    || tryOpenWithoutArgs(tagType.I, "<i>")
                    || tryOpenWithArgs(tagType.SIZE, "<size")
                    || tryOpenWithArgs(tagType.COLOR, "<color")
                    || tryOpenWithArgs(tagType.MATERIAL, "<material"))) {

                    if(str.IndexOf("<a ", tagStartPos) == tagStartPos && str.IndexOf(">", tagStartPos) >= tagStartPos) {
                        //opening 'a' has href as argument
                        var range = new tagRange(tagType.A, tagStartPos - nonUnitytagsLength, str.IndexOf(">", tagStartPos) + 1 - tagStartPos);
                        // <a> shares the stack with the Unity tags, so its </a> is matched only
                        // while it is on top.
                        tagStack.Push(range);
                        nonUnitytagsLength += range.length;

                        string href = null;
                        const string lookupStr = "href=\"";
                        // The href value lies between href=" and the next quote inside the tag;
                        // when it is missing, Href stays null and the entry is dropped from the
                        // result.
                        var index = str.IndexOf(lookupStr, tagStartPos, range.length);
                        if (index >= 0)
                        {
                            var startIndex = index + lookupStr.Length;
                            var remainingLength = range.length - (startIndex - tagStartPos);
                            var eqIndex = str.IndexOf("\"", startIndex, remainingLength);
                            if (eqIndex >= 0)
                            {
                                href = str.Substring(startIndex, eqIndex - startIndex);
                            }
                        }

                        // Start indexes the text with all tags removed: the position just past
                        // this tag minus every tag character seen so far.
                        hrefInfos.Add(new HrefInfo {Start = tagStartPos + range.length - (unitytagsLength + nonUnitytagsLength), Href = href});

                        // Copies the text between the previous cut tag and this one, so the cut
                        // tag itself is left out.
                        outsb.Append(str.Substring(prevTagOffset, tagStartPos - prevTagOffset));
                        prevTagOffset = tagStartPos + range.length;
                    }
                    else if(!(tryClose(tagType.B, "</b>")
                        || tryClose(tagType.I, "</i>")
                        || tryClose(tagType.SIZE, "</size>")
                        || tryClose(tagType.COLOR, "</color>")
                        || tryClose(tagType.MATERIAL, "</material>"))
                        && str.IndexOf("</a>", tagStartPos) == tagStartPos && tagStack.Count > 0) {
                        var parent = tagStack.Peek();
                        if(parent.type == tagType.A) {
                            tagStack.Pop();

                            var cr = new tagRange(tagType.A, tagStartPos - nonUnitytagsLength, 4);
                            nonUnitytagsLength += cr.length;

                            HrefInfo lasthi = null;
                            if (hrefInfos.Count > 0) lasthi = hrefInfos[hrefInfos.Count - 1];
                            // Length is measured in the same tag-free coordinates as Start, ending
                            // where the closing tag begins.
                            if (lasthi != null) lasthi.Length = tagStartPos + cr.length - (unitytagsLength + nonUnitytagsLength) - lasthi.Start;

                            outsb.Append(str.Substring(prevTagOffset, tagStartPos - prevTagOffset));
                            prevTagOffset = tagStartPos + cr.length;
                        }
                    }
                }
                
                // Advancing from tagStartPos + 1 means nested '<' inside a tag are visited too.
                if (tagStartPos + 1 < str.Length)
                {
                    tagStartPos = str.IndexOf("<", tagStartPos + 1);
                }
                else
                {
                    tagStartPos = -1;
                }
                
            }

            outsb.Append(str.Substring(prevTagOffset));

            // Only <a> tags were removed, so the map is exactly as long as the output string.
            var isTagMapWithoutNonUnityTags = new bool[str.Length - nonUnitytagsLength];
            for (int tagInd = 0; tagInd < resultTags.Count; tagInd++)
            {
                var startInd = resultTags[tagInd].start;
                for (int strInd = startInd; strInd < startInd + resultTags[tagInd].length; strInd++)
                {
                    isTagMapWithoutNonUnityTags[strInd] = true;
                }
            }
            var strWithoutNonUnityTags = outsb.ToString();

            return new TagProcessingResult { IsTagMapWithoutNonUnityTags = isTagMapWithoutNonUnityTags, Hrefs = hrefInfos.Where(hi => hi.Href != null).ToArray(), StringWithoutNonUnityTags = strWithoutNonUnityTags};
        }

        public override void OnClick(Vector2 pos)
        {
            base.OnClick(pos);
            if (_hrefs != null && _hrefs.Count > 0)
            {
                HrefHitTest(pos);
            }
        }

        /// <summary>
        /// Measures the last laid-out string to get the text rectangle, then moves the click into
        /// that rectangle's frame. With size.x 200, a 120-wide text and Center alignment, x 100
        /// becomes 60, the text's middle. The y axis is centered and then flipped to match the
        /// downward cursor positions. LastOrDefault lets a later link win on overlap.
        /// </summary>
        private void HrefHitTest(Vector2 pos)
        {
            if (textGUIStyle == null) return;
            var measurement = textGUIStyle.CalcSize(myContent);
            measurement.y = textGUIStyle.CalcHeight(myContent, measurement.x);
            var rect = Rect.MinMaxRect(0, 0, measurement.x, measurement.y);
            var localP = ScreenToLocal(pos);
            var sz = size;
            if (horizontalAlignment == HorizontalAlignment.Left)
            {
            }
            else if (horizontalAlignment == HorizontalAlignment.Center)
            {
                localP.x += 0.5f*(-sz.x + rect.width);
            }
            else if (horizontalAlignment == HorizontalAlignment.Right)
            {
                localP.x += (-sz.x + rect.width);
            }
            localP.y += 0.5f*(-sz.y + rect.height);
            localP.y = rect.height - localP.y;
            var resHref = _hrefs.LastOrDefault(hi => hi.Frames.Any(r => r.Contains(localP)));
            if (resHref != null)
            {
                OnOpenHref(resHref.Href);
            }
        }

        private Vector2 ScreenToLocal(Vector2 pos)
        {
            // With a 800x600 screen, size 200x100 and position (0,0), the local origin is at
            // (300,250).
            var originPoint = position + 0.5f*(new Vector2(UnityEngine.Screen.width,UnityEngine.Screen.height) - size);
            return pos - originPoint;
        }

        /// <summary>
        /// Inserting a character at or before a link's start moves the link; inserting inside it
        /// lengthens it. For Start 10 and Length 5, an insert at 8 gives Start 11, at 12 gives
        /// Length 6, and at 15 changes nothing.
        /// </summary>
        private void FixHrefsForSymbolInsert(int index)
        {
            if (_hrefs == null) return;
            foreach (var href in _hrefs)
            {
                if (index <= href.Start) href.Start++;
                else if (index < href.Start + href.Length) href.Length++;
            }
        }

        /// <summary>
        /// Splits each link into one rectangle per row: it walks the link's positions and closes a
        /// rectangle whenever y changes, sizing it by measuring that row's substring. Frames are
        /// cleared first so that repeated layouts do not pile up rectangles.
        /// </summary>
        private void CalcHrefFrames(IList<Vector2> positions, string str)
        {
            if (_hrefs == null) return;
            foreach (var hi in _hrefs)
            {
                hi.Frames.Clear();
                if (hi.Start >= positions.Count) continue;
                var ind = hi.Start;
                var end = hi.Start + hi.Length;
                var originPoint = positions[ind];
                int originInd = ind;
                ind++;
                // The lambda captures ind, originInd and originPoint as variables, so each call
                // measures the current row span rather than the values at creation.
                Action appendNewHrefFrame = () =>
                {
                    GUIContent contentPart = new GUIContent();
                    contentPart.text = str.Substring(originInd, ind - originInd);
                    var measurePart = TextGUIStyle.CalcSize(contentPart);
                    var rect = new Rect(originPoint.x, originPoint.y, measurePart.x, measurePart.y);
                    hi.Frames.Add(rect);
                };
                while (ind < end && ind < positions.Count)
                {
                    var pos = positions[ind];
                    if (pos.y != originPoint.y)
                    {
                        appendNewHrefFrame();
                        originPoint = pos;
                        originInd = ind;
                    }
                    ++ind;
                }
                appendNewHrefFrame();
            }
        }

        // parsed hrefs
        private ICollection<HrefInfo> _hrefs;

        /// <summary>
        /// Kept as a class so that changes to Start and Length made through foreach in
        /// FixHrefsForSymbolInsert persist in the collection.
        /// </summary>
        private class HrefInfo
        {
            private List<Rect> _frames = new List<Rect>();
            public int Start { get; set; }
            public int Length { get; set; }
            public string Href { get; set; }

            public IList<Rect> Frames
            {
                get { return _frames; }
            }
        }
		#region opening href event
		/// <summary>
		/// Raises OpenHref with this control as sender; nothing happens if there are no
		/// subscribers.
		/// </summary>
		protected void OnOpenHref(string href)
        {
            if (openHrefHandler != null)
            {
                openHrefHandler(this, new OpenHrefEventsArg(href));
            }
        }
		public delegate void OnUpdateMeshDelegate();
		public event EventHandler<OpenHrefEventsArg> OpenHref
		{
			add { openHrefHandler += value; }
			remove { openHrefHandler -= value; }
		}

		EventHandler<OpenHrefEventsArg> openHrefHandler;
		#endregion

		System.Collections.Generic.List<Vector2> positions = new System.Collections.Generic.List<Vector2>();
		System.Collections.Generic.List<int> addedNewLines = new System.Collections.Generic.List<int>();
		/// <summary>
		/// Shared scratch content for all measuring; after a layout it holds the displayed string,
		/// which HrefHitTest measures again.
		/// </summary>
		GUIContent myContent = new GUIContent();

		Vector2 prevSize = Vector2.zero;
	}
}
