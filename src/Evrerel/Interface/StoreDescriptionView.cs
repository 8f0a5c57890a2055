/*
 * Builds and lays out the detail page of one store item: a framed movie or still image, a
 * description, an action button, a bundle purchase button with its message, and a remove button.
 * Awake creates the buttons from prefabs. LoadData binds the page to an entry and its enabled
 * parent bundle through ResetStoreEntryDelegates, so later state, progress and price events from
 * those entries refresh the buttons. OnLayout first sizes everything via SetMovieBorderSize, then
 * positions each control for the current orientation and for phone or tablet. Sizes and margins
 * come from fractions of the screen size divided by PixelScale.
 */
using Evrerel;
using Evrerel.Interface;
using UnityEngine;

namespace Evrerel.Interface
{
    public class StoreDescriptionView : StoreDescriptionViewBase
    {
        /// <summary>
        /// Fraction of the longer screen side taken by the movie in landscape or on tablets.
        /// </summary>
        private static float MOVIE_WIDTH_COEF_PHONE = 0.47f;
        private static float MOVIE_WIDTH_COEF_TABLET = 0.44f;

        private static float BUY_BUNDLE_FONT_COEF = 0.6f;
        private static float BUTTON_FONT_COEF = 0.8F;
        public float MOVIE_SCREEN_WIDTH = 0;
        public float MOVIE_SCREEN_HEIGHT = 0;
        public float MOVIE_BORDER = 4;
        /// <summary>
        /// Movie left margin in landscape as a fraction of screen width: (0.5 - 0.47) * 2 / 3 =
        /// 0.02 for phones; the tablet value is computed from the same expression.
        /// </summary>
        private static float MOVIE_BORDER_LEFT_LANDSCAPE_COEF_PHONE = (0.5f - MOVIE_WIDTH_COEF_PHONE) * 2 / 3;
        private static float MOVIE_BORDER_LEFT_LANDSCAPE_COEF_TABLET = (0.5f - MOVIE_WIDTH_COEF_PHONE) * 2 / 3;

        /// <summary>
        /// The description's right margin mirrors the movie's left margin.
        /// </summary>
        private static float DESCRIPTION_BORDER_RIGHT_LANDSCAPE_COEF_PHONE = MOVIE_BORDER_LEFT_LANDSCAPE_COEF_PHONE;
        private static float DESCRIPTION_BORDER_RIGHT_LANDSCAPE_COEF_TABLET = MOVIE_BORDER_LEFT_LANDSCAPE_COEF_TABLET;


        /// <summary>
        /// Left edge of the description column: movie margin, plus movie width, plus twice the
        /// margin. On phones that is 0.02 + 0.47 + 0.04 = 0.53 of the screen width.
        /// </summary>
        private static float DESCRIPTION_BORDER_LEFT_COEF_PHONE = MOVIE_BORDER_LEFT_LANDSCAPE_COEF_PHONE + MOVIE_WIDTH_COEF_PHONE + 2 * MOVIE_BORDER_LEFT_LANDSCAPE_COEF_PHONE;
        private static float DESCRIPTION_BORDER_LEFT_COEF_TABLET = MOVIE_BORDER_LEFT_LANDSCAPE_COEF_TABLET + MOVIE_WIDTH_COEF_TABLET + 2 * MOVIE_BORDER_LEFT_LANDSCAPE_COEF_TABLET;



        public int TEXT_BORDER_TOP_PORTRAIT = 8;
        public int BUTTON_BORDER_TOP_PORTRAIT = 8;
        public int BUNDLE_BORDER_BOTTOM = 4;

        private StoreActionButton actionButton, actionButtonBundle;

        /// <summary>
        /// Height shared by the action, bundle and remove buttons; all their font sizes derive from
        /// it through BUTTON_FONT_COEF.
        /// </summary>
        private static float ITEM_BUY_BUTTON_HEIGHT_DESCRIPTION = 30;
        private static float BUNDLE_BUTTON_CORNER_BORDER = 4;
        /// <summary>
        /// Subtracted from the movie frame's top offset in SetMovieBorderSize.
        /// </summary>
        private static float NAVIGATION_HEIGHT = 32;

        private Control movieBorder;

        float DescriptionFontCoef
        {
            get
            {
                // The description font is 0.6 of the button font on tablets or in landscape, and
                // 0.5 on portrait phones.
                return (StoreHelper.IsTablet || !StoreUtils.IsPortrait) ? 0.6f : 0.5f;
            }
        }

        override public void Awake()
        {
            // Both action buttons are instances of the same prefab, parented to this view. Only
            // the first gets explicit anchors and Open text here; the bundle button keeps the
            // prefab's anchors.
            var actionButtonResource = Resources.Load("Prefabs/Interface/Store/StoreActionButton");
            var instance = (GameObject)Object.Instantiate(actionButtonResource);
            instance.transform.parent = transform;

            actionButton = instance.GetComponent<StoreActionButton>();
            actionButton.Anchor = new[] { Control.anchor.CENTER, Control.anchor.MIN_SIDE };
            actionButton.OpenText = Localization.Localize("Open", "store");
            actionButton.MinWidth = 170f;
            actionButton.name = "ActionButton";

            instance = (GameObject)Object.Instantiate(actionButtonResource);
            instance.transform.parent = transform;

            actionButtonBundle = instance.GetComponent<StoreActionButton>();
            actionButtonBundle.MinWidth = 170f;
            actionButtonBundle.name = "ActionButtonBundle";


            var removeButtonResource = Resources.Load("Prefabs/Interface/Buttons/TextButton");
            instance = (GameObject)Object.Instantiate(removeButtonResource);
            instance.transform.parent = transform;
            removeButton = instance.GetComponent<TextButton>();
            // The remove button takes the bundle button's anchors because OnLayout places both at
            // the same offsets.
            removeButton.Anchor = actionButtonBundle.Anchor;
            ((TextButton)removeButton).Text = Localization.Localize("Remove", "store");
            ((TextButton)removeButton).Color = new Color(0, 1, 1, 1);

            // These children are looked up before base.Awake, which fetches the remaining shared
            // children.
            movieBorder = GetChild<Control>("MovieBorder");
            itemImage = movieBorder.GetChild<Sprite>("MovieTexture");
            itemDescription = GetChild<SpriteText>("ItemDescription");
            base.Awake();
        }

        void StateChanged(StoreEntry se)
        {
            // If one entry is both the item and its bundle, both checks match and both buttons are
            // refreshed.
            if (se == this._se)
            {
                // Remove-button visibility depends on the item's state, so it is re-evaluated on
                // every state change.
                StoreUtils.UpdateActionButton(actionButton, this._se, false);
                UpdateRemove();
            }
            if (se == this._se_bundle)
            {
                StoreUtils.UpdateActionButton(actionButtonBundle, this._se_bundle, false);
            }
        }

        void ProgressChanged(StoreEntry se, float progress)
        {
            if (se == this._se)
            {
                // Only the main entry reports progress; the bundle is never subscribed to
                // ProgressChanged.
                actionButton.Progress = progress;
            }
        }

        void SellPriceChanged(StoreEntry se)
        {
            StoreActionButton btn = null;
            // The main entry takes precedence if the same object is also the bundle; price events
            // from any other entry are ignored.
            if (se == _se)
            {
                btn = actionButton;
            }
            else if (se == _se_bundle)
            {
                btn = actionButtonBundle;
            }


            if (btn == null) return;

            // Price text is updated only for entries unlocked by buying.
            if (se.UnlockMode == UnlockMode.Buy)
                btn.BuyText = se.SellPrice;
        }

        protected override void ResetStoreEntryDelegates(StoreEntry newEntry, StoreEntry newBundleEntry)
        {
            // Handlers on the old entries are detached before the new ones are attached, so
            // switching items does not leave buttons or events bound twice or bound to a previous
            // entry. Passing null for both detaches everything.
            if (_se != null)
            {
                actionButton.Clicked -= _se.PerformAction;
                _se.ProgressChanged -= ProgressChanged;
                _se.StateChanged -= StateChanged;
                _se.SellPriceChanged -= SellPriceChanged;
                removeButton.OnButtonClick -= OnRemoveClick;
            }

            _se = newEntry;

            if (_se != null)
            {
                actionButton.Clicked += _se.PerformAction;
                _se.ProgressChanged += ProgressChanged;
                _se.StateChanged += StateChanged;
                _se.SellPriceChanged += SellPriceChanged;
                // The remove button is wired only while a main entry exists, since OnRemoveClick
                // acts on _se.
                removeButton.OnButtonClick += OnRemoveClick;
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

        public override void LoadData(StoreEntry data)
        {
            // Описание
            StoreEntry bundle = null;
            // A parentIndex of -1 means no bundle; a parent that is not enabled is treated the
            // same way.
            if (data.parentIndex != -1)
            {
                bundle = StoreProvider.Instance.GetStoreEntryByIndex(data.parentIndex);
                if (!bundle.enabled)
                    bundle = null;
            }
            // This must run first, because the lines below read _se and _se_bundle, which this
            // call assigns.
            ResetStoreEntryDelegates(data, bundle);

            itemDescription.Text = FormatString(_se.description);
            StoreUtils.SetStoreButtonWithStoreEntry(actionButton, _se);
            actionButton.Progress = data.Progress;
            actionButton.Color = data.color;
            actionButtonBundle.SetActive(_se_bundle != null);
            if (_se_bundle != null)
            {
                // Описание покупки
                StoreUtils.SetStoreButtonWithStoreEntry(actionButtonBundle, _se_bundle);

                // Кнопка "Купи бандл"
                buyBundleMessage.Text = Localization.Localize("BUNDLE_BUTTON", "store").Replace("%bundle_name%", _se_bundle.title);

                // Цвет бандла
                actionButtonBundle.Color = _se.bundleColor;
            }
            // The skeleton background is shown only when SetTexture finds a texture for the item's
            // inapp ID.
            skeletonBackground.gameObject.SetActive(skeletonBackground.SetTexture("Textures/Interface/Store/Skeletons", data.inappID));

            UpdateRemove();
            LoadMovie();

            var unsupportedByDevice = StoreProvider.Instance.UnsupportedByDevice(_se.inappID);
            // Hides the action button when the device cannot use this item, and keeps it hidden if
            // it was already inactive.
            actionButton.SetActive(!unsupportedByDevice && actionButton.gameObject.activeSelf);
        }

        private void SetMovieBorderSize()
        {
            if (!StoreUtils.IsPortrait || StoreHelper.IsTablet)
            {
                // In landscape or on tablets the movie width is a fraction of the longer screen
                // side; on portrait phones it is 96% of the shorter side. Example: a 1920x1080
                // landscape phone with PixelScale 2 gives 0.47 * 1920 / 2 = 451.2 wide.
                MOVIE_SCREEN_WIDTH = (!StoreHelper.IsTablet ? MOVIE_WIDTH_COEF_PHONE : MOVIE_WIDTH_COEF_TABLET) * Mathf.Max(Screen.width, Screen.height) / PixelScale;

            }
            else
            {
                MOVIE_SCREEN_WIDTH = 0.96f * Mathf.Min(Screen.width, Screen.height) / PixelScale;
            }

            // The movie has a 4:3 shape: 451.2 wide gives 338.4 high. The frame then adds
            // MOVIE_BORDER on each side, so the width becomes 459.2 before WholePixel.
            MOVIE_SCREEN_HEIGHT = 3 * MOVIE_SCREEN_WIDTH / 4;
            movieBorder.DesignSize.y = WholePixel(MOVIE_SCREEN_HEIGHT + 2 * MOVIE_BORDER);
            movieBorder.DesignSize.x = WholePixel(MOVIE_SCREEN_WIDTH + 2 * MOVIE_BORDER);
            // Top offset of the frame: 32, 60, 34 or 70 by orientation and device, minus the
            // navigation height of 32. That leaves 0 or 28 in landscape and 2 or 38 in portrait,
            // for phone or tablet.
            movieBorder.BorderMax.y = (!StoreUtils.IsPortrait ? (!StoreHelper.IsTablet ? 32 : 60) : (!StoreHelper.IsTablet ? 34 : 70)) - NAVIGATION_HEIGHT;

            // Button size
            actionButton.DesignSize.y = ITEM_BUY_BUTTON_HEIGHT_DESCRIPTION;
            // With a height of 30, each button gets a minimum width of 90 and a character size of
            // WholePixel(24).
            actionButton.MinWidth = 3 * actionButton.DesignSize.y;
            actionButton.CharacterSize = WholePixel(BUTTON_FONT_COEF * actionButton.DesignSize.y);

            actionButtonBundle.DesignSize.y = ITEM_BUY_BUTTON_HEIGHT_DESCRIPTION;
            actionButtonBundle.MinWidth = 3 * actionButtonBundle.DesignSize.y;
            actionButtonBundle.CharacterSize = WholePixel(BUTTON_FONT_COEF * actionButtonBundle.DesignSize.y);

            ((TextButton)removeButton).Height = ITEM_BUY_BUTTON_HEIGHT_DESCRIPTION;
            ((TextButton)removeButton).MinWidth = 3 * ((TextButton)removeButton).Height;
            ((TextButton)removeButton).CharacterSize = WholePixel(BUTTON_FONT_COEF * ((TextButton)removeButton).Height);

            buyBundleMessage.DesignSize.x = movieBorder.DesignSize.x;
            // The bundle message and description fonts scale from the bundle button's character
            // size, e.g. 0.6 * 24 = 14.4 before WholePixel.
            buyBundleMessage.BaseCharacterSize = WholePixel(BUY_BUNDLE_FONT_COEF * actionButtonBundle.CharacterSize);
            itemDescription.BaseCharacterSize = WholePixel(DescriptionFontCoef * actionButtonBundle.CharacterSize);
        }

        public override void OnLayout()
        {
            // The bundle offer and its message appear only when all of these hold: a bundle
            // exists, the bundle and the item are both in the Stored state, and the item's action
            // button is active.
            var showPurchaseControl = _se_bundle != null && _se_bundle.State == StoreItemState.Stored && _se.State == StoreItemState.Stored && actionButton.gameObject.activeSelf;
            actionButtonBundle.SetActive(showPurchaseControl);
            buyBundleMessage.SetActive(showPurchaseControl);
            itemImage.BorderMax = new Vector2(MOVIE_BORDER, MOVIE_BORDER);
            itemImage.BorderMin = new Vector2(MOVIE_BORDER, MOVIE_BORDER);

            // Sizes are set before any positioning, because the offsets below read the frame and
            // button sizes.
            SetMovieBorderSize();

            // Trims the frame width down to a multiple of 4, e.g. 459 becomes 456.
            if (movieBorder.DesignSize.x % 4 != 0)
                movieBorder.DesignSize.x -= movieBorder.DesignSize.x % 4; //allign because of orientation change

            #region orientation if
            if (!StoreUtils.IsPortrait)
            {
                #region  landscape
                movieBorder.Anchor[0] = Control.anchor.MIN_SIDE;
                // Phone example at 1920 wide with PixelScale 2: the movie's left margin is 0.02 *
                // 960 = 19.2. The description then runs from 0.53 * 960 = 508.8 on the left to
                // 19.2 from the right edge.
                movieBorder.BorderMin.x = WholePixel((!StoreHelper.IsTablet ? MOVIE_BORDER_LEFT_LANDSCAPE_COEF_PHONE : MOVIE_BORDER_LEFT_LANDSCAPE_COEF_TABLET) * Screen.width / PixelScale);


                //Описание в ландшафте
                itemDescription.Anchor[0] = Control.anchor.BOTH_SIDE;
                itemDescription.BorderMin.x = WholePixel((!StoreHelper.IsTablet ? DESCRIPTION_BORDER_LEFT_COEF_PHONE : DESCRIPTION_BORDER_LEFT_COEF_TABLET) * Screen.width / PixelScale);
                itemDescription.BorderMax.x = WholePixel((!StoreHelper.IsTablet ? DESCRIPTION_BORDER_RIGHT_LANDSCAPE_COEF_PHONE : DESCRIPTION_BORDER_RIGHT_LANDSCAPE_COEF_TABLET) * Screen.width / PixelScale);
                // The description's top offset matches the movie frame's.
                itemDescription.BorderMax.y = movieBorder.BorderMax.y;

                // НЕ РАСТЯГИВАТЬ по вертикали
                itemDescription.DesignSize.y = WholePixel(itemDescription.DesignSize.y);

                // Кнопка покупки внутри
                actionButton.Anchor[0] = Control.anchor.MAX_SIDE;
                actionButton.Anchor[1] = Control.anchor.MIN_SIDE;
                // The offset is half the height left over after the frame, its top offset and the
                // button itself, which centres the button in that remaining space.
                actionButton.BorderMin.y = WholePixel((get_size(true).y - movieBorder.DesignSize.y - movieBorder.BorderMax.y - actionButton.DesignSize.y) / 2);
                // Measured from the max side, this offset is the description's right border plus
                // half its width, minus half the button width. That centres the button under the
                // description column.
                actionButton.BorderMax.x = WholePixel(itemDescription.BorderMax.x + itemDescription.get_size(true).x / 2 - actionButton.DesignSize.x / 2);

                // Кнопка покупки бандла
                actionButtonBundle.Anchor[0] = Control.anchor.MIN_SIDE;
                actionButtonBundle.Anchor[1] = Control.anchor.MIN_SIDE;
                actionButtonBundle.BorderMin.y = WholePixel((get_size(true).y - movieBorder.DesignSize.y - movieBorder.BorderMax.y - actionButtonBundle.DesignSize.y) / 2);
                // Centres the bundle button across the movie frame; the remove button is given the
                // same position next.
                actionButtonBundle.BorderMin.x = WholePixel(movieBorder.BorderMin.x + movieBorder.DesignSize.x / 2 - actionButtonBundle.get_size(true).x / 2);

                removeButton.BorderMin.y = WholePixel((get_size(true).y - movieBorder.DesignSize.y - movieBorder.BorderMax.y - removeButton.DesignSize.y) / 2);
                removeButton.BorderMin.x = WholePixel(movieBorder.BorderMin.x + movieBorder.DesignSize.x / 2 - removeButton.get_size(true).x / 2);

                // Сообщение "Купи бандл"
                buyBundleMessage.multiline = false;
                buyBundleMessage.ShouldResizeToFit = true;
                buyBundleMessage.Anchor[0] = Control.anchor.MIN_SIDE;
                buyBundleMessage.Anchor[1] = Control.anchor.MIN_SIDE;
                buyBundleMessage.BorderMin.x = WholePixel(movieBorder.BorderMin.x);
                // The message sits BUNDLE_BORDER_BOTTOM past the far edge of the bundle button.
                buyBundleMessage.BorderMin.y = WholePixel(actionButtonBundle.BorderMin.y + actionButtonBundle.DesignSize.y + BUNDLE_BORDER_BOTTOM);
                buyBundleMessage.DesignSize.x = WholePixel(movieBorder.DesignSize.x);
                #endregion landscape
            }
            else
            {
                #region portrait

                // ФОТО ПО ЦЕНТРУ и ПРИЖАТО СВЕРХУ
                movieBorder.Anchor[0] = Control.anchor.CENTER;
                movieBorder.BorderMin.x = 0;

                // Описание по центру и прижато книзу
                itemDescription.Anchor[0] = Control.anchor.CENTER;
                itemDescription.BorderMin.x = 0;
                itemDescription.BorderMax.x = 0;
                itemDescription.Anchor[1] = Control.anchor.MAX_SIDE;
                // The description is offset by the frame height, the frame's top offset and
                // TEXT_BORDER_TOP_PORTRAIT, which places it past the movie; it also takes the
                // frame's width.
                itemDescription.BorderMax.y = movieBorder.DesignSize.y + movieBorder.BorderMax.y + TEXT_BORDER_TOP_PORTRAIT;
                itemDescription.DesignSize.x = movieBorder.DesignSize.x;

                // Кнопка покупки по центру и прижата книзу
                actionButton.Anchor[0] = Control.anchor.CENTER;
                actionButton.BorderMin.x = 0;
                actionButton.BorderMax.x = 0;
                actionButton.Anchor[1] = Control.anchor.MAX_SIDE;
                // Fixed offset of 2.83 * 32 = 90.56 on phones, or 3.37 * 32 = 107.84 on tablets.
                var navbarSize = (StoreHelper.IsTablet ? 3.37f : 2.83f) * 32;
                // Uses the larger of two offsets: past the description plus
                // BUTTON_BORDER_TOP_PORTRAIT, or past the frame plus navbarSize. So the button
                // clears the text and also keeps that minimum distance from the movie.
                actionButton.BorderMax.y = Mathf.Max(WholePixel(itemDescription.get_size(true).y + itemDescription.BorderMax.y + BUTTON_BORDER_TOP_PORTRAIT), +movieBorder.DesignSize.y + movieBorder.BorderMax.y + navbarSize);

                // Кнопка покупки бандла
                actionButtonBundle.Anchor[0] = Control.anchor.CENTER;
                actionButtonBundle.Anchor[1] = Control.anchor.MIN_SIDE;
                // The bundle and remove buttons share the same corner offset in portrait.
                actionButtonBundle.BorderMin.y = BUNDLE_BUTTON_CORNER_BORDER;
                actionButtonBundle.BorderMin.x = 0;

                // Кнопка удаления бандла
                removeButton.BorderMin.y = BUNDLE_BUTTON_CORNER_BORDER;
                removeButton.BorderMin.x = 0;

                // Сообщение "Купи бандл"
                buyBundleMessage.multiline = true;
                buyBundleMessage.ShouldResizeToFit = false;
                buyBundleMessage.Anchor[0] = Control.anchor.CENTER;
                buyBundleMessage.Anchor[1] = Control.anchor.MIN_SIDE;
                buyBundleMessage.BorderMin.x = 0;
                buyBundleMessage.BorderMin.y = actionButtonBundle.BorderMin.y + actionButtonBundle.DesignSize.y + BUNDLE_BORDER_BOTTOM;
                #endregion portrait
            }
            #endregion orientation if


            if (skeletonBackground.gameObject.activeSelf)
            {
                // Fit background image to screen
                var size = Mathf.Min(Screen.width, Screen.height) / skeletonBackground.PixelScale;
                skeletonBackground.DesignSize = new Vector2(size, size);
            }

            // Applied again after layout so the remove button follows the anchors the branches
            // above gave the bundle button.
            removeButton.Anchor = actionButtonBundle.Anchor;
        }
    }
}
