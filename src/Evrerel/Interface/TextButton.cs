/*
 * Button made of a text label, a border and an optional icon, whose width follows the text: the
 * text width plus fixed borders plus the icon size when the icon shows, never below MinWidth.
 * Changing the text, the character size or the unlock mode recomputes the width, and OnLayout
 * reserves room for the icon beside the text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
	public class TextButton : Button
	{
		private UnlockMode _mode = UnlockMode.Buy;
		private SpriteText _text;
		private SpriteBase _border;
		private SpriteBase _iconSprite;

		private const float BORDERS = 16;
		private const float V_OFFSET = 320;

		private static readonly Dictionary<UnlockMode, float> U_OFFSETS = new Dictionary<UnlockMode, float>
		{
			{ UnlockMode.Buy, 0 },
			{ UnlockMode.Facebook, 128 },
			{ UnlockMode.Twitter, 160 },
			{ UnlockMode.Subscribe, 192 }
		};

		#region Lifecycle

		public override void Awake()
		{
            base.Awake();
			_text = GetChild<SpriteText>("Text");
			_border = GetChild<SpriteBase>("Border");
			_iconSprite = GetChild<SpriteBase>("Icon");
            UnlockMode = UnlockMode.Buy;
        }

		private void Start()
		{
			UpdateWidth();
		}

        #endregion

        public float MinWidth { get; set; }

        public string Text
		{
			get
			{
				return _text.Text;
			}
			set
			{
				if (_text != null)
				{
					_text.Text = value;
					UpdateWidth();
				}
				else
				{
					// Setting Text before Awake has found the child only logs an error.
					Debug.LogError("Error: _text is null in TextButton");
				}
			}
		}

		public Color Color
		{
			get
			{
				return _text.color;
			}
			set
			{
				_text.color = value;
				_border.color = value;
				if (HasIcon)
				{
					_iconSprite.color = value;
				}
			}
		}

		public UnlockMode UnlockMode
		{
			get
			{
				return _mode;
            }
			set
			{
				_mode = value;
				// Without an icon child, the mode is only stored.
				if (_iconSprite != null)
				{
					if (_mode == UnlockMode.Buy)
					{
						_text.BorderMax.x = 0;
						_iconSprite.SetActive(false);
					}
					else
					{
						_iconSprite.SetActive(true);
						// A mode missing from U_OFFSETS makes the dictionary lookup throw.
						_iconSprite.uv_left = U_OFFSETS[value];
						_iconSprite.uv_top = V_OFFSET;
						_iconSprite.UpdateMesh();
					}
					UpdateWidth();
				}
            }
		}

		public override void OnLayout()
		{
			// While the icon shows, the text's BorderMax.x and the icon width both equal IconSize.
			var iconSize = !IsIconActive ? 0 : IconSize;
			_text.BorderMax.x = iconSize;
            if (HasIcon)
            {
				_iconSprite.DesignSize.x = iconSize;
            }
		}

		private void UpdateWidth()
		{
			Width = DesiredWidth;
		}

		public float IconSize
		{
			get
			{
				// The icon's size tracks the character size, so changing CharacterSize also
				// changes the room kept for the icon.
				return HasIcon ? CharacterSize : 0;
			}
		}

		public float DesiredWidth
		{
			get
			{
                return GetDesiredWidth(Text, IsIconActive);
			}
		}

		public float TextAlpha
		{
			get
			{
				return _text.alpha;
			}
			set
			{
				// The border is not faded with the text, so StoreActionButton can fade the two
				// separately through BorderAlpha.
				_text.alpha = value;
				if (HasIcon)
				{
					_iconSprite.alpha = value;
				}
			}
		}

		public float BorderAlpha
		{
			get
			{
				return _border.alpha;
			}
			set
			{
				_border.alpha = value;
			}
		}

		public float Width
        {
            get
            {
                return DesignSize.x;
            }
			set
			{
				// Widths are rounded down to a multiple of 4 and then raised to MinWidth, so 131
				// becomes 128.
				DesignSize.x = Math.Max(MinWidth, value - value % 4);
			}
        }

		public float Height
		{
			get
			{
				return DesignSize.y;
			}
			set
			{
                DesignSize.y = value;
			}
		}

		public float CharacterSize
		{
			get
			{
				return _text.BaseCharacterSize;
			}
			set
			{
				_text.BaseCharacterSize = value;
				UpdateWidth();
			}
		}

        protected float GetTextWidth(string text)
        {
            return EvenSize(_text.GetTextWidth(text));
        }

        protected float GetDesiredWidth(string text, bool hasIcon)
        {
			// A text width of 90 with no icon asks for 106, which Width stores as 104.
			return Math.Max(MinWidth, GetTextWidth(text) + GetBorders(hasIcon));
		}

		private float GetBorders(bool hasIcon)
		{
			return BORDERS + (hasIcon ? IconSize : 0);
        }

		public bool HasIcon
		{
			get
			{
				return _iconSprite != null;
			}
		}

		public bool IsIconActive
		{
			get
            {
				return HasIcon && _iconSprite.gameObject.activeSelf;
            }
			// The setter needs an icon child to exist.
			protected set
			{
				_iconSprite.SetActive(value);
			}
		}
	} //TextButton
} //Evrerel.Interface
