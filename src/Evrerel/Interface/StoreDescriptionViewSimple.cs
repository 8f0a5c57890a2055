/*
 * Builds and lays out the store's detail view for one entry, with a main action button, an
 * optional bundle purchase button, a REDButton, a remove button and a share button. Awake creates
 * four instances of the big store button prefab, parenting the main action button under the item
 * image and the others under the view. LoadData looks up an optional enabled parent bundle entry
 * and rebinds event handlers through ResetStoreEntryDelegates. It then fills the title and
 * description, applies or strips the special color-tag suffix, and flags the view for layout. The
 * StateChanged, ProgressChanged and SellPriceChanged handlers keep captions and visibility in step
 * with the two bound entries. OnLayout resizes the image and description on every call, but only
 * re-places elements when _needsLayout is set or the orientation or view size changed since the
 * previous call.
 */
using System;
using UnityEngine;

namespace Evrerel.Interface
{
	public class StoreDescriptionViewSimple : StoreDescriptionViewBase
	{
		/// <summary>
		/// Gap unit used between the image, the description and the buttons; Awake also uses it as
		/// the main action button's BorderMin.y.
		/// </summary>
		public float X_SPACE;
		/// <summary>
		/// Outer margin used only in the portrait height calculations.
		/// </summary>
		public float Y_BORDER_SPACE;

		StoreButton actionButton;
		StoreButton actionButtonBundle;
		StoreButton REDButton;
		/// <summary>
		/// The orientation and size seen at the end of the previous OnLayout; a difference on the
		/// next call forces placement to run again.
		/// </summary>
		bool _wasPortrait;
		protected Vector2 prevSize = Vector2.zero;
		/// <summary>
		/// Set by OnEnableImplEvrerel and LoadData, and cleared at the end of every OnLayout call.
		/// </summary>
		public bool _needsLayout;

		[SerializeField]
		SpriteText itemTitle;

		[SerializeField]
		Sprite9 itemTitleBackground;

		public Button shareButton;

		public override void Awake()
		{
			// Fetched before the buttons are created because the main action button is parented
			// under this image's transform below.
			itemImage = GetChild<Sprite>("MovieTexture");

			base.Awake();

			var prefab = Resources.Load("Prefabs/Interface/Store/StoreButtonBig");

			var go = (GameObject)GameObject.Instantiate(prefab);
			go.transform.parent = itemImage.transform;
			actionButton = go.GetComponent<StoreButton>();
			// Horizontally centered on the image and pinned to its min side vertically, inset by
			// X_SPACE through BorderMin.y.
			actionButton.Anchor = new anchor[]{anchor.CENTER,anchor.MIN_SIDE};
			actionButton.name = "ActionButton-Description";
			actionButton.transform.localPosition = new Vector3(0,0,-1);
			actionButton.BorderMin.y = X_SPACE;

			go = (GameObject)GameObject.Instantiate(prefab);
			go.transform.parent = this.transform;
			actionButtonBundle = go.GetComponent<StoreButton>( );
			actionButtonBundle.name = "ActionButtonBundle";
			actionButtonBundle.transform.localPosition = new Vector3( 0, 0, -5 );

			go = (GameObject)GameObject.Instantiate(prefab);
			go.transform.parent = this.transform;
			REDButton = go.GetComponent<StoreButton>();
			REDButton.name = "REDButton";
			REDButton.transform.localPosition = new Vector3(0,0,-5);

			REDButton.SetCaption( Localization.Localize("RED_READ_MORE_BUTTON", "store"), true );
			// The suffix is appended as "_" plus SpecialSuffix; LoadData strips and re-adds the
			// same form on the title and the main button.
			if (TuneStore.HasSpecialSuffix) {
				REDButton.AddColorTagSuffix("_"+TuneStore.SpecialSuffix);
			}

			// Opens a fixed external page in the system browser; the button is only shown for
			// entries whose inappID carries the special suffix.
			REDButton.Clicked += (a) =>{
				Application.OpenURL("http://www.red.org");
			};

			var prefab2 = UnityEngine.Resources.Load( "Prefabs/Interface/Store/StoreButtonBig" );
			go = (GameObject)GameObject.Instantiate( prefab2 );
			go.transform.parent = this.transform;
			go.name = "REMOVE BUTTON";
			this.removeButton = go.GetComponent<StoreButton>();

			// Starts with the bundle button's anchor; OnLayout assigns its own anchor and borders
			// whenever placement runs.
			this.removeButton.Anchor = actionButtonBundle.Anchor;
			this.removeButton.transform.localPosition = new Vector3(0,0,-5);

			((StoreButton)this.removeButton).SetCaption( Localization.Localize( "Remove", "store" ), true );
		}

		/// <summary>
		/// Subscribed on both bound entries. The two checks are independent, so an entry bound in
		/// both roles updates both buttons.
		/// </summary>
		void StateChanged(StoreEntry se)
		{
			if (se==_se)
			{
				StoreUtils.UpdateStoreButton( actionButton, _se );

				UpdateRemove();
			}

			if (se==_se_bundle)
			{
				StoreUtils.UpdateStoreButton( actionButtonBundle, _se_bundle );

				// Visibility is re-evaluated here because ActivateBuyBundleButton depends on the
				// state of both entries.
				actionButtonBundle.SetActive( ActivateBuyBundleButton );
			}
		}
		
		void ProgressChanged(StoreEntry se, float progress)
		{
			// Only the main entry reports progress; the bundle entry is never subscribed to
			// ProgressChanged.
			if (se!=_se)
				return;
			
			// The caption is rebuilt from GetButtonCaption on each progress tick, but only while
			// the button is in the Download state.
			if (_se.ButtonState==StoreActionButtonState.Download)
			{
				string text = StoreUtils.GetButtonCaption( _se );
				
				this.actionButton.SetCaption( text );
			}
		}
		
		/// <summary>
		/// Picks the button for whichever bound entry changed, preferring the main one, and ignores
		/// any other entry.
		/// </summary>
		void SellPriceChanged(StoreEntry se)
		{
			StoreButton button = null;
			if (se == _se)
			{
				button = actionButton;
			}
			else if (se == _se_bundle)
			{
				button = actionButtonBundle;
			}
			
			if (button == null)
				return;
			
			// The caption is rewritten only for a buy-mode entry whose button shows Buy, so
			// captions in other states are left alone.
			if (se.UnlockMode == UnlockMode.Buy)
			{
				if (se.ButtonState == StoreActionButtonState.Buy)
				{
					button.SetCaption (StoreUtils.GetButtonCaption (se));
				}
			}
		}

		/// <summary>
		/// Detaches every handler from the old entries before storing the new ones, so a reused
		/// view never reacts to an entry it no longer shows. Passing null for either argument just
		/// unbinds that role. The bundle entry gets only click, state and price handlers.
		/// </summary>
		protected override void ResetStoreEntryDelegates(StoreEntry newEntry, StoreEntry newBundleEntry)
		{
			if (_se != null)
			{
				actionButton.Clicked -= _se.PerformAction;
				
				_se.ProgressChanged -= ProgressChanged;
				
				_se.StateChanged -= StateChanged;
				
				_se.SellPriceChanged -= SellPriceChanged;

				// Paired with the subscription at 157, so the remove handler is attached exactly
				// when a main entry is bound.
				this.removeButton.OnButtonClick -= this.OnRemoveClick;
			}
			
			_se = newEntry;
			
			if (_se != null)
			{
				actionButton.Clicked += _se.PerformAction;
				
				_se.ProgressChanged += ProgressChanged;
				
				_se.StateChanged += StateChanged;
				
				_se.SellPriceChanged += SellPriceChanged;

				this.removeButton.OnButtonClick += OnRemoveClick;
			}

			
			if (_se_bundle != null)
			{
				actionButtonBundle.Clicked -= _se_bundle.PerformAction;
				
				_se_bundle.StateChanged -= StateChanged;
				
				_se_bundle.SellPriceChanged -= SellPriceChanged;
			}
			
			_se_bundle = newBundleEntry;
			
			if (_se_bundle != null)
			{
				actionButtonBundle.Clicked += _se_bundle.PerformAction;
				
				_se_bundle.StateChanged += StateChanged;
				
				_se_bundle.SellPriceChanged += SellPriceChanged;
			}
		}

		public override void OnEnableImplEvrerel ()
		{
			base.OnEnableImplEvrerel ();
			// Forces full placement on the first OnLayout after the view is enabled.
			_needsLayout = true;
		}

		public override void LoadData(StoreEntry data)
		{
			StoreEntry bundleEntry = null;
			// A parentIndex of -1 means the entry has no bundle. A bundle that exists but is
			// disabled is treated as absent. data itself must not be null.
			if (data.parentIndex != -1)
			{
				bundleEntry = StoreProvider.Instance.GetStoreEntryByIndex(data.parentIndex);
				if (!bundleEntry.enabled)
				{
					bundleEntry = null;
				}
			}
			ResetStoreEntryDelegates( data, bundleEntry );

			// The description box is sized before its text is assigned.
			itemDescription.SetExpectedWidthAndHeight( this.DescriptionWidth, DescriptionHeightLimit );
			itemDescription.Text = FormatString(_se.description);

			itemTitle.Text = _se.title;

			// The suffix is first stripped if the title still carries it from a previous entry,
			// then re-added if this entry's inappID ends with "." plus the suffix. For example,
			// with suffix "x" a tag "gold_x" is cut by 2 characters to "gold". The background tag
			// is cut on the title's check alone, so the two tags are kept in step.
			if (TuneStore.HasSpecialSuffix) {
				if (itemTitle.colorTag.EndsWith("_"+TuneStore.SpecialSuffix)) {
					itemTitle.colorTag = itemTitle.colorTag.Substring(0, itemTitle.colorTag.Length-TuneStore.SpecialSuffix.Length-1);
					itemTitleBackground.colorTag = itemTitleBackground.colorTag.Substring(0, itemTitleBackground.colorTag.Length-TuneStore.SpecialSuffix.Length-1);

					actionButton.RemoveColorTagSuffix("_"+TuneStore.SpecialSuffix);
				}

				if (_se.inappID.EndsWith("."+TuneStore.SpecialSuffix)) {
					shareButton.SetActive(true);
					itemTitle.colorTag += "_"+TuneStore.SpecialSuffix;
					itemTitleBackground.colorTag += "_"+TuneStore.SpecialSuffix;

					actionButton.AddColorTagSuffix("_"+TuneStore.SpecialSuffix);
				} else {
					shareButton.SetActive(false);
				}
			} else {
				shareButton.SetActive(false);
			}

			// Uses the same condition as the share button above.
			REDButton.SetActive( TuneStore.HasSpecialSuffix && _se.inappID.EndsWith("."+TuneStore.SpecialSuffix) );

			// The title width is the image width less the title's own left and right borders.
			itemTitle.DesignSize.x = itemImage.get_size(true).x - itemTitle.BorderMax.x - itemTitle.BorderMin.x;

			StoreUtils.UpdateStoreButton( actionButton, _se, true );

			if (_se_bundle != null)
			{
				StoreUtils.UpdateStoreButton( actionButtonBundle, _se_bundle, true );
				buyBundleMessage.Text = Localization.Localize("BUNDLE_BUTTON", "store" ).Replace("%bundle_name%", _se_bundle.title);
			}

			actionButtonBundle.SetActive( ActivateBuyBundleButton );

			// SetTexture's result decides visibility, so the skeleton is hidden when no texture is
			// found for this inappID.
			skeletonBackground.gameObject.SetActive(
				skeletonBackground.SetTexture("Textures/Interface/Store/Skeletons", data.inappID )
				);

			UpdateRemove();

			LoadMovie();

			bool unsupported = StoreProvider.Instance.UnsupportedByDevice( _se.inappID );
			// Hides the button for unsupported entries while keeping it hidden if
			// UpdateStoreButton already hid it. OnLayout re-reads activeSelf for the bundle button
			// afterwards.
			actionButton.SetActive( !unsupported && actionButton.gameObject.activeSelf );
			
			_needsLayout = true;

			// Runs last so the color tags changed above are resolved to colors.
			UIUtils.ColorizeRecursively( transform, key => { return Styles.Instance.ColorByKey( key ); } );
		}

		/// <summary>
		/// True only when a bundle is bound, both entries are in the Stored state and the main
		/// action button is visible.
		/// </summary>
		private bool ActivateBuyBundleButton
		{
			get { return _se_bundle != null && _se_bundle.State == StoreItemState.Stored && _se.State == StoreItemState.Stored && actionButton.gameObject.activeSelf; }
		}

		private float DescriptionWidth
		{
			// Landscape: screen width in design units minus three gaps and the image width. For
			// example, with a width of 1024, PixelScale 2, X_SPACE 10 and image width 256, this
			// gives 512 − 30 − 256 = 226. Portrait: the image width.
			get { return !StoreUtils.IsPortrait ? Screen.width / PixelScale - 3f * X_SPACE - itemImage.DesignSize.x : itemImage.DesignSize.x; }
		}

		/// <summary>
		/// Landscape: image height less the bundle button and one gap. Portrait: for example, with
		/// a height of 960, PixelScale 2, Y_BORDER_SPACE 20, button 40 and X_SPACE 10, this gives
		/// 480 − 40 − 40 − 30 = 370, then 370 − 10 − 192 = 168 for a 192-high image.
		/// </summary>
		private float DescriptionHeightLimit
		{
			get 
			{
				if( !StoreUtils.IsPortrait ) {
					return itemImage.DesignSize.y - actionButtonBundle.DesignSize.y - X_SPACE;
				} else {
					float h = Screen.height / PixelScale - 2F * Y_BORDER_SPACE - actionButtonBundle.DesignSize.y - 3f * X_SPACE;
					return h - X_SPACE - itemImage.DesignSize.y;
				}
			}
		}

		public override void OnLayout()
		{
			// Bundle visibility is refreshed on every call, even when no placement is needed.
			bool buyBundleActive = ActivateBuyBundleButton;
			actionButtonBundle.SetActive( buyBundleActive );
			buyBundleMessage.SetActive( buyBundleActive );

			// Width is half the longer screen side in design units, and height is three quarters
			// of that. For example, 1024×768 at PixelScale 2 gives 256×192.
			itemImage.DesignSize.x = Mathf.Max(Screen.width, Screen.height) / this.PixelScale / 2f;
			itemImage.DesignSize.y = 0.75f * itemImage.DesignSize.x;

			itemDescription.SetExpectedWidthAndHeight( this.DescriptionWidth, this.DescriptionHeightLimit );

			if (_wasPortrait != StoreUtils.IsPortrait || prevSize != this.get_size(true))
			{
				_needsLayout = true;
			}

			if (_needsLayout)
			{
				float freeHeight; 
				float occupiedHeight;
				if (!StoreUtils.IsPortrait)
				{
					// Landscape: image on the left, description to its right, and buttons and
					// message centered under the description's column.
					itemImage.Anchor = new anchor[]{anchor.MIN_SIDE,anchor.CENTER};
					itemImage.BorderMin.x = X_SPACE;
					itemImage.BorderMin.y = itemImage.BorderMax.y = 0;

					itemDescription.Anchor = new anchor[]{anchor.MIN_SIDE,anchor.MAX_SIDE};
					itemDescription.BorderMin.x= itemImage.BorderMin.x + itemImage.DesignSize.x + X_SPACE;
					itemDescription.DesignSize.x = this.get_size(true).x - itemDescription.BorderMin.x - X_SPACE;
					// Uses the same top margin that vertically centers the image's band in the
					// view.
					itemDescription.BorderMax.y = (this.get_size(true).y - itemImage.DesignSize.y)/2F;
					itemDescription.DesignSize.y = itemImage.DesignSize.y - actionButtonBundle.DesignSize.y - X_SPACE;
					itemDescription.Layout((itemDescription.gameObject.transform.parent.GetComponent<Control>()));

					actionButtonBundle.Anchor = new anchor[2];
					actionButtonBundle.BorderMin.x = itemDescription.BorderMin.x + (itemDescription.DesignSize.x - actionButtonBundle.DesignSize.x)/2F;
					actionButtonBundle.BorderMin.y = itemDescription.BorderMax.y + X_SPACE;

					REDButton.Anchor = actionButtonBundle.Anchor;
					REDButton.BorderMin.x = itemDescription.BorderMin.x + (itemDescription.DesignSize.x - REDButton.DesignSize.x)/2F;
					REDButton.BorderMin.y = itemDescription.BorderMax.y + X_SPACE;

					buyBundleMessage.Anchor = new anchor[]{anchor.MIN_SIDE, anchor.MAX_SIDE};
					buyBundleMessage.BorderMin.x = itemDescription.BorderMin.x;
					buyBundleMessage.DesignSize.x = itemDescription.DesignSize.x;
					buyBundleMessage.BorderMax.y = itemDescription.BorderMax.y + itemImage.DesignSize.y;

					this.removeButton.Anchor = new anchor[2];
					// Vector2 is a struct, so changing x on the next line does not move the bundle
					// button; it re-centers for the remove button's own width.
					this.removeButton.BorderMin = actionButtonBundle.BorderMin;
					this.removeButton.BorderMin.x = itemDescription.BorderMin.x + (itemDescription.DesignSize.x - this.removeButton.DesignSize.x)/2F;
				}
				else
				{
					// Height left after the outer margins, the bottom button row and three gaps;
					// the image and description are centered inside it.
					freeHeight = Screen.height / PixelScale - 2f * Y_BORDER_SPACE - actionButtonBundle.DesignSize.y - 3f * X_SPACE;
					itemImage.Anchor = new anchor[]{anchor.CENTER,anchor.MAX_SIDE};
					itemImage.BorderMin.x = itemImage.BorderMax.x = 0;

					itemDescription.Anchor = new anchor[]{anchor.CENTER,anchor.MAX_SIDE};
					itemDescription.BorderMin.x = itemDescription.BorderMax.x = 0;
					itemDescription.DesignSize.x = itemImage.DesignSize.x;
					occupiedHeight = itemImage.DesignSize.y + itemDescription.DesignSize.y + X_SPACE;
					// For example, with freeHeight 370 and 192 + 150 + 10 = 352 occupied, the top
					// margin is 9.
					itemImage.BorderMax.y = (freeHeight - occupiedHeight)/2f;
					itemDescription.BorderMax.y = itemImage.BorderMax.y + itemImage.DesignSize.y + X_SPACE;

					actionButtonBundle.Anchor= new anchor[]{anchor.CENTER,anchor.MIN_SIDE};
					actionButtonBundle.BorderMin.x = actionButtonBundle.BorderMax.x =0;
					// The bundle, RED and remove buttons share one bottom offset, and the bundle
					// message sits under them at Y_BORDER_SPACE.
					actionButtonBundle.BorderMin.y = Y_BORDER_SPACE + 2 * X_SPACE;

					REDButton.Anchor= new anchor[]{anchor.CENTER,anchor.MIN_SIDE};
					REDButton.BorderMin.x = REDButton.BorderMax.x = 0;
					REDButton.BorderMin.y = Y_BORDER_SPACE + 2 * X_SPACE;

					buyBundleMessage.Anchor = new anchor[]{anchor.CENTER,anchor.MIN_SIDE};
					buyBundleMessage.BorderMin.x = buyBundleMessage.BorderMax.x = 0;
					buyBundleMessage.BorderMin.y = Y_BORDER_SPACE;
					buyBundleMessage.DesignSize.x = itemImage.DesignSize.x;

					this.removeButton.Anchor = new anchor[]{anchor.CENTER,anchor.MIN_SIDE};
					this.removeButton.BorderMin = actionButtonBundle.BorderMin;
					this.removeButton.BorderMax = actionButtonBundle.BorderMax;
				}

				itemDescription.SetExpectedWidth(this.DescriptionWidth);
				
				if (this.skeletonBackground.gameObject.activeSelf)
				{
					// The skeleton background is square, with its side set to the shorter screen
					// side in its own design units.
					var size = Mathf.Min(Screen.width, Screen.height)  / skeletonBackground.PixelScale;
					skeletonBackground.DesignSize = new Vector2(size, size);
				}
			}
			
			// Snapshots the state that the next call compares against.
			_needsLayout = false;
			_wasPortrait = StoreUtils.IsPortrait;
			prevSize = this.get_size(true);
		}
	}
}
