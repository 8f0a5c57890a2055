/*
 * Shows one store entry either as a list row or as a banner card, chosen in Awake by whether an
 * "Image" child holding a "Banner" exists. Awake instantiates the action button prefab, finds its
 * named children and sizes the border, button, title, info and icon for the chosen mode. LoadData
 * binds a StoreEntry: it drops the previous entry's handlers, fills the title with either the icon
 * and info text or the banner texture, and wires the row tap to the nearest StoreView ancestor. It
 * then subscribes to state, progress and price events that drive the action button and the crossed
 * base price. OnDestroy detaches the subscriptions, and OnLayout places the base price beside the
 * button and narrows the text widths.
 */
using UnityEngine;

namespace Evrerel.Interface
{
	public class StoreItem : Control
	{
		/// <summary>
		/// Sizes in design units. The row height is the background height plus two borders, for
		/// example 70 + 8 = 78 on a phone and 92 + 8 = 100 on a tablet.
		/// </summary>
		public static float ITEM_BACKGROUND_HEIGHT_PHONE = 70;
		public static float ITEM_BACKGROUND_HEIGHT_TABLET = 92;
		public static float ITEM_BACKGROUND_BORDER = 4;

		private static float BANNER_BACKGROUND_BORDER = 16;

		private static float ITEM_BUY_BUTTON_HEIGHT = 22;
		private static float BANNER_BUY_BUTTON_HEIGHT_PHONE = 22;
		private static float BANNER_BUY_BUTTON_HEIGHT_TABLET = 32;

		private static float ITEM_BUY_BUTTON_MIN_WIDTH = 68;
		private static float BANNER_BUY_BUTTON_MIN_WIDTH_PHONE = 68;
		private static float BANNER_BUY_BUTTON_MIN_WIDTH_TABLET = 100;

		private static float BUY_BUTTON_BORDER = 4;

		private static float ITEM_IMAGE_HEIGHT_PHONE = 66;
		private static float ITEM_IMAGE_HEIGHT_TABLET = 84;
		private static float ITEM_IMAGE_BORDER = 4;

		/// <summary>
		/// Any state change clears both bubbles and hides the base price whatever the new state is;
		/// only a later LoadData shows them again.
		/// </summary>
		private void StateChanged(StoreEntry se)
		{
			UpdateBubbles (null);

			if (this.basePrice != null)
			{
				this.basePrice.SetActive(false);
			}

			StoreUtils.UpdateActionButton(actionButton, se);
		}
		
		private void ProgressChanged(StoreEntry se, float progress)
		{
			StoreActionButton button = null;
			if (se == _se) {
				button = actionButton;
			}
			if (button == null) return;
		
			button.Progress = progress;
		}
		
		private void SellPriceChanged(StoreEntry se)
		{
			StoreActionButton button = null;
			if (se == _se) {
				button = actionButton;
			}
			if (button == null)
				return;
			
			if (se.UnlockMode == UnlockMode.Buy)
			{
				button.BuyText = se.SellPrice;
			}
		}
		
		/// <summary>
		/// Refreshes the crossed price text and shows it only for a buy-mode entry whose store ID
		/// index is non-zero and whose button shows Buy.
		/// </summary>
		private void BasePriceChanged(StoreEntry se)
		{
			CrossedText text = null;
			if (se == _se) {
				text = this.basePrice;
			}
			if (text == null)
				return;
			
			if (se.UnlockMode == UnlockMode.Buy)
			{
				text.Text = se.BasePrice;
				text.SetActive( se.activeStoreIDIndex != 0 && se.ButtonState == StoreActionButtonState.Buy ); 
			}
		}

		public override void Awake() 
		{
			base.Awake();

			var prefab = Resources.Load("Prefabs/Interface/Store/StoreActionButton");
			GameObject go = (GameObject)GameObject.Instantiate(prefab);
			Vector3 pos = go.transform.localPosition;
			pos.z = -15;
			go.transform.localPosition = pos;

			// The row's own height uses the same formula as GetStoreItemHeight.
			DesignSize.y = (StoreHelper.IsTablet?ITEM_BACKGROUND_HEIGHT_TABLET:ITEM_BACKGROUND_HEIGHT_PHONE) + 2 * ITEM_BACKGROUND_BORDER;

			border = GetChild<Control> ("Border");
			itemTitle = border.GetChild<SpriteText> ("StoreItemTitle");
			itemInfo = border.GetChild<SpriteText> ("StoreItemInfo"); 

			itemIcon = border.GetChild<MaskedSprite>("StoreItemIcon");

			image = border.GetChild<Control> ("Image");

			// IsBanner reads _banner, so it stays false until the assignment below and in every
			// row without an "Image" child.
			if (image != null) 
			{
				_banner = image.GetChild<CroppedSprite>("Banner");
				_banner.DesignSize.y = StoreHelper.IsTablet ? ITEM_IMAGE_HEIGHT_TABLET : ITEM_IMAGE_HEIGHT_PHONE;
				_bannerBorder = image.GetChild<SpriteBase>("Border");
			}
			
			go.transform.parent = border.gameObject.transform;
			actionButton =go.GetComponent<StoreActionButton>();
			actionButton.Anchor = new anchor[]{anchor.MAX_SIDE,anchor.MIN_SIDE};
			actionButton.BorderMax.x = BUY_BUTTON_BORDER;
			actionButton.BorderMin.y = BUY_BUTTON_BORDER;

			// In banner mode the button text is 80% of the button height, rounded by WholePixel,
			// for example 0.8 × 22 = 17.6 on a phone. The image fills the space between the button
			// row at the bottom and one title line at the top.
			if (IsBanner)
			{
				border.BorderMax = new Vector2 (BANNER_BACKGROUND_BORDER, ITEM_BACKGROUND_BORDER);
				border.BorderMin = new Vector2 (BANNER_BACKGROUND_BORDER, ITEM_BACKGROUND_BORDER);
				
				actionButton.DesignSize.y = StoreHelper.IsTablet ? BANNER_BUY_BUTTON_HEIGHT_TABLET : BANNER_BUY_BUTTON_HEIGHT_PHONE;
				actionButton.CharacterSize = WholePixel(0.8f * actionButton.DesignSize.y);
				actionButton.MinWidth = StoreHelper.IsTablet ? BANNER_BUY_BUTTON_MIN_WIDTH_TABLET : BANNER_BUY_BUTTON_MIN_WIDTH_PHONE;

				image.Anchor = new anchor[]{anchor.BOTH_SIDE,anchor.BOTH_SIDE};
				image.BorderMin.y = actionButton.DesignSize.y + 2 * BUY_BUTTON_BORDER;

				itemTitle.BaseCharacterSize = actionButton.CharacterSize;
				image.BorderMax.y =  (int) (itemTitle.BaseCharacterSize + 2 * BUY_BUTTON_BORDER);
			}
			else
			{
				border.BorderMax = new Vector2 (ITEM_BACKGROUND_BORDER, ITEM_BACKGROUND_BORDER);
				border.BorderMin = new Vector2 (ITEM_BACKGROUND_BORDER, ITEM_BACKGROUND_BORDER);

				actionButton.DesignSize.y = ITEM_BUY_BUTTON_HEIGHT;
				actionButton.MinWidth = ITEM_BUY_BUTTON_MIN_WIDTH;

				// In row mode the title is 1.2 times the button's character size, and the info
				// text is placed below the title.
				itemTitle.BaseCharacterSize = WholePixel(1.2f * actionButton.CharacterSize);

				itemInfo.Anchor[1] = anchor.MAX_SIDE;
				itemInfo.BorderMax.y = itemTitle.BaseCharacterSize + itemTitle.BorderMax.y + BUY_BUTTON_BORDER;
				itemInfo.BaseCharacterSize = actionButton.CharacterSize;
			}

			actionButton.OpenText = Localization.Localize( "Open", "store" );

			Vector2 imageSize = Vector2.zero;
			// The icon is 4:3 and fits inside the background less two image borders. For example,
			// on a phone the height is 70 − 8 = 62 and the width is about 82.7.
			imageSize.y = (StoreHelper.IsTablet?ITEM_BACKGROUND_HEIGHT_TABLET:ITEM_BACKGROUND_HEIGHT_PHONE) - 2 * ITEM_IMAGE_BORDER;
			imageSize.x = 4.0f * imageSize.y / 3;

			itemIcon.DesignSize = imageSize;

			itemIcon.BorderMin.x = ITEM_IMAGE_BORDER;
			itemIcon.BorderMin.y = ITEM_IMAGE_BORDER;
			itemIcon.BorderMax.y = ITEM_IMAGE_BORDER;
			itemIcon.Anchor =  new anchor[]{anchor.MIN_SIDE, anchor.BOTH_SIDE};

			if (!IsBanner)
			{
				// Text starts to the right of the icon plus two image borders.
				itemTitle.BorderMin.x = itemIcon.DesignSize.x + 2 * ITEM_IMAGE_BORDER;

				itemInfo.BorderMin.x = itemIcon.DesignSize.x + 2 * ITEM_IMAGE_BORDER;
			}

			itemButton = border.GetChild<Button>("StoreItemButton");

			basePrice = border.GetChild<CrossedText>("CrossedText");

			_borderSprite = border.GetChild<SpriteBase>("StoreItemBorder");

			_band = border.GetChild<Bubble>("Band");
			_star = border.GetChild<Bubble>("Star");
		}

		/// <summary>
		/// Always hides both bubbles first, so passing null just clears them. At most one is shown,
		/// and only for a Stored entry.
		/// </summary>
		private void UpdateBubbles(StoreEntry data)
		{
			_band.SetActive (false);
			_star.SetActive (false);

			if ( data != null && data.State == StoreItemState.Stored )
			{
				if (data.bubbleType == BubbleType.Band )
				{
					_band.SetActive( true );
					_band.Text = Localization.Localize( data.bubbleText, "store" );
				}
				else if ( data.bubbleType == BubbleType.Star )
				{
					_star.SetActive( true );
					_star.Text = Localization.Localize( data.bubbleText, "store" );
				}
			}
		}

		public void LoadData(StoreEntry data)
		{
			// A null entry is ignored and the previous binding stays in place.
			if (data == null) return;

			if (this._se != null)
			{
				_se.StateChanged -= StateChanged;
				_se.ProgressChanged -= ProgressChanged;
				_se.SellPriceChanged -= SellPriceChanged;
				_se.BasePriceChanged -= BasePriceChanged;
				
				actionButton.Clicked -= _se.PerformAction;
			}
			
			this._se = data;

			itemTitle.Text = data.title;

			if (IsBanner)
			{
				itemIcon.gameObject.SetActive(false); 

				// The texture key is inappID + "_banner" + bannerIndex, and the banner is hidden
				// when no texture is found.
				_banner.SetActive( _banner.SetTexture("Textures/Interface/Store/Icons", data.inappID + "_banner" + _se.bannerIndex ) );
			}
			else
			{
				itemIcon.SetActive( itemIcon.SetImage("Textures/Interface/Store/Icons", data.inappID ) );

				// The info text is the localized "<inappID>_info" string. When dataSize is
				// positive a size line is added, preceded by a newline only if the localized text
				// is non-empty.
				string info = Localization.Localize( _se.inappID + "_info", "store" );
				if( data.dataSize > 0 ) {
					if( info != string.Empty ) {
						info = info + '\n';
					}
					info = info + Utils.GetSizeString( data.dataSize );
				}
				itemInfo.Text = info;
			}

			// Assigned with "=", so rebinding replaces the previous tap handler instead of adding
			// to it.
			itemButton.OnButtonClick = (who)=>
			{
				Audio.PlayClick();

				// Walks up the hierarchy to the nearest StoreView; if there is none, the tap only
				// plays the click sound.
				for (var parent = this.transform.parent; parent != null; parent = parent.parent)
				{
					var parentControl = parent.GetComponent<StoreView>();
					if (parentControl != null)
					{
						parentControl.OpenItem( data.entryIndex );
						break;
					}
				}
			};

			StoreUtils.SetStoreButtonWithStoreEntry(actionButton, _se);

			
			// Produces names such as "storemenuButton_<inappID>" for a row, or
			// "storemenuButton_banner2_<inappID>" for a banner with bannerIndex 2.
			actionButton.name = "storemenuButton_" + (!IsBanner ? string.Empty : ( "banner" + _se.bannerIndex + "_" ) ) + _se.inappID;
			actionButton.Progress = data.Progress;

			// The old entry's handlers were removed above, so each bound entry holds exactly one
			// subscription from this row.
			actionButton.Clicked += data.PerformAction;

			data.StateChanged += StateChanged;
			data.ProgressChanged += ProgressChanged;
			data.SellPriceChanged += SellPriceChanged;
			data.BasePriceChanged += BasePriceChanged;

			_borderSprite.color = data.ItemColor;
			_borderSprite.SetActive(data.BorderEnabled);

			actionButton.Color = data.ItemColor;
			itemTitle.color = data.ItemColor;

			if (IsBanner)
			{
				// Banners show the base price only for a buy-mode entry in the Buy state whose
				// store ID index is non-zero and whose base price is available.
				basePrice.SetActive( data.UnlockMode == UnlockMode.Buy && data.activeStoreIDIndex != 0 && data.ButtonState == StoreActionButtonState.Buy && data.BasePriceAvailable ); 

				if (basePrice.gameObject.activeSelf)
				{
					basePrice.SetCharacterSize(actionButton.CharacterSize);
					basePrice.Text = data.BasePrice;
				}
			}
			else
			{
				itemInfo.color = data.ItemColor;
			}

			UpdateBubbles (data);

			bool unsupported = StoreProvider.Instance.UnsupportedByDevice( _se.inappID );
			// Unsupported entries hide the price and the button, and anything already hidden stays
			// hidden.
			if (basePrice) 
			{
				basePrice.SetActive( !unsupported && basePrice.gameObject.activeSelf );
			}
			actionButton.SetActive( !unsupported &&  actionButton.gameObject.activeSelf );
		}

		/// <summary>
		/// Detaches from the bound entry so its events no longer call into this destroyed row.
		/// </summary>
		void OnDestroy()
		{
			if (this._se != null)
			{
				_se.StateChanged -= StateChanged;
				_se.ProgressChanged -= ProgressChanged;
				_se.SellPriceChanged -= SellPriceChanged;
				_se.BasePriceChanged -= BasePriceChanged;

				actionButton.Clicked-=_se.PerformAction;
			}
			
			this._se = null;
		}

		void Start () 
		{
		}
		
		void Update () 
		{
		}

		bool IsBanner
		{
			get { return _banner != null; }
		}

		public override void OnLayout()
		{
			base.OnLayout();

			if (IsBanner)
			{
				// The banner takes the image area's current size, and its border matches the
				// banner's resulting image size.
				_banner.DesignSize = image.get_size(true);
				_bannerBorder.DesignSize = _banner.ImageSize;
			}

			if (basePrice != null)
			{
				// Places the price to the left of the button, with two button borders of gap, and
				// centers it vertically on the button. For example, with a border of 4, a button
				// height of 22 and a price height of 14, the offset is 4 + 11 − 7 = 8.
				basePrice.BorderMax.x = actionButton.BorderMax.x + actionButton.DesignSize.x + 2 * BUY_BUTTON_BORDER;
				basePrice.BorderMin.y = BUY_BUTTON_BORDER + actionButton.DesignSize.y / 2 - basePrice.get_size(true).y/2;
			}

			// The text widths shrink by the border insets on both sides.
			itemTitle.SetExpectedWidth (itemTitle.get_expected_size (this, true).x - border.BorderMax.x - border.BorderMin.x);
			if( itemInfo ) {
				itemInfo.SetExpectedWidth( itemInfo.get_expected_size( this, true ).x - border.BorderMax.x - border.BorderMin.x );
				itemInfo.BorderMax.y = itemTitle.DesignSize.y + itemTitle.BorderMax.y + BUY_BUTTON_BORDER;
			}
		}

		/// <summary>
		/// Static counterpart of the row height that Awake assigns, for callers that need it
		/// without an instance.
		/// </summary>
		public static float GetStoreItemHeight()
		{
			return ( StoreHelper.IsTablet ? ITEM_BACKGROUND_HEIGHT_TABLET : ITEM_BACKGROUND_HEIGHT_PHONE ) + 2*ITEM_BACKGROUND_BORDER;
		}

		StoreActionButton actionButton;

		Button itemButton;
		
		SpriteText itemTitle;
		SpriteText itemInfo;

		MaskedSprite itemIcon;

		CroppedSprite _banner;
		SpriteBase _bannerBorder;

		Control border;
		Control image;

		CrossedText basePrice;
		SpriteBase _borderSprite;

		StoreEntry _se;

		Bubble _band;
		Bubble _star;
	}
}
