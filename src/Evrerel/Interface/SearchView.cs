/*
 * Drives a search screen with a tab bar and two tab views that take turns: the current one is
 * shown, and the other slides in when a tab is opened, after which OnShiftFinish swaps their
 * roles. Selecting a tab bar entry replaces the current view's tab, and typing switches it to the
 * provider's shared results tab. Clearing the text or pressing back returns to the parent tab, or
 * closes the panel at a root. SearchProvider must be assigned before Start, which reads tabs, the
 * tab count and the shadow prefab from it.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Interface
{
	public class SearchView : Panel
	{
		#region Exposed in inspector

		[SerializeField]
		private SearchTabView _currentTab;
		[SerializeField]
		private SearchTabView _nextTab;
		[SerializeField]
		private TabControl _tabBar;
		[SerializeField]
		private ClippingPanel _clippingPanel;
		[SerializeField]
		private float _animationTime;
		[SerializeField]
		private Rect[] _checkBoxRects;

		#endregion
		#region Fields

		private ISearchProvider _searchProvider;
		/// <summary>
		/// Runs from 0 up to 1 over _animationTime, and its value feeds Shift.
		/// </summary>
		private AnimatedFloat _shiftAnimation = new AnimatedFloat();
		private Dictionary<CheckBox, SearchTab> _checkBoxToTab;
		private bool _moveLeft;
		private float _shift;
		private float _lastPanelWidth;

		#endregion

		public ISearchProvider SearchProvider
		{
			get
			{
				return _searchProvider;
			}
			set
			{
				_searchProvider = value;
				_currentTab.SearchProvider = value;
				_nextTab.SearchProvider = value;
			}
		}

		public bool IsSwitchingTabs
		{
			get
			{
				return _shiftAnimation.Processing;
			}
		}

		public SearchList CurrentList
		{
			get
			{
				return _currentTab.List;
			}
		}

		#region Lifecycle

		public override void Awake()
		{
			base.Awake();
			_checkBoxToTab = new Dictionary<CheckBox, SearchTab>();
			_shiftAnimation.OnFinish = OnShiftFinish;
			Shift = 0;
		}

		void Start()
		{
			// Both views start on the provider's first tab, with only the current one active.
			InitTabView(_currentTab, true);
			InitTabView(_nextTab, false);
			CreateCheckBoxes();

			var shadowGo = Instantiate((GameObject)Resources.Load(SearchProvider.PanelShadowPrefabPath));
			shadowGo.transform.parent = transform;
			UIUtils.ColorizeRecursively(shadowGo.transform, Styles.Instance.ColorByKey);

		}

		public override void OnDestroy()
		{
			_currentTab.OnSearchTextChanged -= OnSearchTextChanged;
			_nextTab.OnSearchTextChanged -= OnSearchTextChanged;
			base.OnDestroy();
		}

		#endregion
		#region Init

		private void InitTabView(SearchTabView tabView, bool isActive)
		{
			tabView.SearchProvider = SearchProvider;
			tabView.SetActive(isActive);
			tabView.OnBackButton += HandleBackButton;
			tabView.OnSearchTextChanged += OnSearchTextChanged;
			tabView.Tab = SearchProvider.GetTab(0);
		}

		private void ScrollToStart()
		{
			_currentTab.List.ScrollToItem(0, 0, false);
			_nextTab.List.ScrollToItem(0, 0, false);
		}

		private void CreateCheckBoxes()
		{
			for (int i = 0; i < SearchProvider.NumTabs; i++)
			{
				var checkBoxGo = Instantiate((GameObject)Resources.Load("Prefabs/Interface/CheckBox"));
				var checkBox = checkBoxGo.GetComponent<CheckBox>();
				checkBox.name = "Check Box " + i.ToString();

				var offImage = checkBox.transform.FindChild("off").GetComponent<Sprite>();
				// _checkBoxRects needs an entry for each tab; each rect sets the UV window of both
				// the off and on images.
				var r = _checkBoxRects[i];
				offImage.uv_left = r.xMin;
				offImage.uv_top = r.yMin;
				offImage.uv_width = r.width;
				offImage.uv_height = r.height;
				offImage.UpdateMesh();

				var onImage = checkBox.transform.FindChild("on").GetComponent<Sprite>();
				onImage.uv_left = r.xMin;
				onImage.uv_top = r.yMin;
				onImage.uv_width = r.width;
				onImage.uv_height = r.height;
				onImage.UpdateMesh();

				checkBox.transform.localPosition = new Vector3(0, 0, _tabBar.transform.position.z);
				checkBox.Anchor[0] = anchor.RATIO;
                // Tabs share the bar width equally: a 300-wide bar with three tabs gives 100-wide
                // boxes at offsets 0, 100 and 200.
                checkBox.DesignSize.x = _tabBar.DesignSize.x / SearchProvider.NumTabs;
                checkBox.BorderMin = new Vector2(i * checkBox.DesignSize.x, 0);

                _tabBar.AddElement(checkBox, true);

                UIUtils.ColorizeRecursively(checkBox.transform, Styles.Instance.ColorByKey);

                _checkBoxToTab[checkBox] = SearchProvider.GetTab(i);
                if (i == 0)
                {
                    _tabBar.SelectElement(checkBox);
                    OnSearchTab(_tabBar, checkBox);
                }
            }
            // The handler is attached after the loop, so the first tab is applied by the direct
            // call above.
            _tabBar.OnElementSelected += OnSearchTab;
		}

		#endregion

		#region Handlers

		private void OnSearchTab(TabControl who, CheckBox sender)
		{
			// Stays at its default when the sender is null or has no mapped tab; the click sound
			// plays only when the tab actually changes.
			var tab = default(SearchTab);
            if (sender != null)
            {
                _checkBoxToTab.TryGetValue(sender, out tab);
            }

			if (_currentTab.Tab != tab)
			{
				Audio.PlayClick();
			}

			_currentTab.Tab = tab;

			ScrollToStart();
			ShowTabBar(true);
		}

		private void OnSearchTextChanged(EditText who, string text)
		{
			if (IsOpened)
			{
				if (text.Length == 0)
				{
					// Clearing the text goes back to the tab the search started from, if there is
					// one.
					var parent = _currentTab.Tab.Parent;
					if (parent != null)
					{
						_currentTab.Tab = parent;
						ShowTabBar(_currentTab.Tab.IsRoot);
					}
				}
				else
				{
					var resultsTab = SearchProvider.SearchResults;
					resultsTab.SearchText = text;
					var current = _currentTab.Tab;
					// The single results tab is reused, and its parent is set only when entering
					// it, so later keystrokes keep the tab it was opened from.
					if (current != resultsTab)
					{
						resultsTab.Parent = current;
						_currentTab.Tab = resultsTab;
					}
				
					ShowTabBar(false);
				}
			}
		}

		private void HandleBackButton()
		{
			// Back is ignored while closing; on a root tab it closes the panel, otherwise it
			// slides back to the parent with moveLeft false.
			if (IsClosing)
			{
				return;
			}

			Audio.PlayClick();

			if (_currentTab.Tab.IsRoot)
			{
				Close();
			}
			else
			{
				OpenTab(_currentTab.Tab.Parent, false);
			}
		}

		#endregion

		#region Public API

		public void OpenTab(SearchTab tab, bool moveLeft)
		{
			// The outgoing view stops accepting input, and the incoming one is editable only for
			// searchable tabs.
			_currentTab.IsEditable = false;
			StartAnimation(moveLeft);
			_nextTab.SetActive(true);
			_nextTab.Tab = tab;
			_nextTab.IsEditable = tab.IsSearchable;
			ShowTabBar(false);
		}

		private void StartAnimation(bool moveLeft)
		{
			_moveLeft = moveLeft;
			_shiftAnimation.StartAnimation(1, 0, Curve.Linear, _animationTime);
			// Places both views at Shift 0, with no wait for the first animation frame. The frames
			// that follow set Shift from the animation value, which runs from 0 to 1.
			Shift = 0;
		}

		#endregion

		#region Animator

		private void OnShiftFinish()
		{
			var t = _currentTab;
			_currentTab = _nextTab;
			_nextTab = t;

			// Names are swapped too, so each GameObject's name follows its role rather than its
			// instance.
			var n = _currentTab.name;
			_currentTab.name = _nextTab.name;
			_nextTab.name = n;

			_nextTab.SetActive(false);
			Shift = 0;
			ShowTabBar(_currentTab.Tab.IsRoot);
		}

		private float Shift
		{
			get
			{
				return _shift;
			}
			set
			{
				_shift = value;
				var width = size.x / PixelScale;
				// With moveLeft true and a width of 320, Shift 0.5 puts the current view at -160
				// and the next at 160, so the content moves left and the next view enters from the
				// right; moveLeft false mirrors this.
				var cur = Mathf.Lerp(0, (_moveLeft ? -width : width), Shift);
				var next = Mathf.Lerp((_moveLeft ? width : -width), 0, Shift);

				_currentTab.Shift = cur;
				_nextTab.Shift = next;

				_lastPanelWidth = width;
			}
		}

        public override void Update()
        {
            base.Update();
            SearchIndex.Instance.UpdateIndex(100);

			var width = size.x / PixelScale;
			if (_shiftAnimation.Processing)
			{
				var value = _shiftAnimation.Update(Time.deltaTime);
				// A value returned after the animation stops is not applied; the finished state is
				// set by OnShiftFinish, which swaps the views and resets Shift to 0.
				if (_shiftAnimation.Processing)
				{
					Shift = value;
				}
            }
            else if (_lastPanelWidth != width)
            {
                // Reassigning Shift recomputes both view offsets for the new panel width when the
                // size changes outside an animation.
                Shift = Shift;
            }

			_lastPanelWidth = width;
        }

        #endregion
        #region Opening logic

        public override void WillOpen()
        {
            base.WillOpen();
        }

        public override void WillClose()
        {
            base.WillClose();
            ChangeState(false);
        }

        public override void DidOpen()
        {
            base.DidOpen();
            // Hardware back is listened to only between DidOpen and DidClose.
            HardwareInputManager.BackPressed += HandleBackButton;
            ChangeState(true);
        }

        public override void DidClose()
        {
            HardwareInputManager.BackPressed -= HandleBackButton;
            base.DidClose();
        }

        public void ChangeState(bool val)
        {
            // The current view is editable only while the panel is open and when the last slide
            // was not leftward.
            _currentTab.IsEditable = val && !_moveLeft;
        }

		public void ResetContent()
		{
			if (CurrentList != null)
			{
				CurrentList.ResetContent();
			}

			if (_nextTab.List != null)
			{
				_nextTab.List.ResetContent();
			}
		}

		#endregion

		#region Private API

		private void ShowTabBar(bool show)
		{
			_tabBar.SetActive(show);

			var tabBarHeight = show ? _tabBar.DesignSize.y : 0;
			// The tab bar's height is reserved through BorderMin.y on the clipping panel and the
			// current view, or nothing when the bar is hidden, and then the layout is rerun.
			_clippingPanel.BorderMin.y = tabBarHeight;
			_currentTab.BorderMin.y = tabBarHeight;
			Layout(get_parent());
        }
        #endregion
		#region SharingProtocolImplementer

		public Control GetCurrentListItem(int section, int index)
		{
			return null;
		}

		#endregion
	}
}
