/*
 * Shows a stack of menu tabs that are built on first use from a JSON menu description. OpenItem
 * creates the named tab if needed, slides it in over the current one and pushes it onto _stack
 * when the slide ends. The back button pops the top tab and slides the one below back into view.
 * Init with a path must run before Start, because Start opens the root "MENU" item and building a
 * tab reads the loaded description. During a slide, _leftTab and _rightTab hold the two moving
 * tabs, Update advances the shared AnimatedFloat and the Shift setter places both tabs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Evrerel.Interface.Menu {

  public class NewMenuView : Panel {

		/// <summary>
		/// The top of the stack is the tab on screen. EndOpening pushes onto it and OnBackButton
		/// pops from it.
		/// </summary>
		private Stack<NewMenuTab> _stack = new Stack<NewMenuTab>();

		/// <summary>
		/// Tabs are cached by item name and never removed here, so opening the same item again
		/// reuses its tab and only changes its title.
		/// </summary>
		private Dictionary<string, NewMenuTab> _tabs = new Dictionary<string, NewMenuTab>();

		/// <summary>
		/// These are the outgoing and incoming tabs of a transition. Both are set back to null once
		/// the animation or EndOpening finishes.
		/// </summary>
		private NewMenuTab _leftTab, _rightTab;
    private Evrerel.MathLib.AnimatedFloat _shiftAnimation;

		private JsonMenuDescription _jsonDescription;

		private IMenuController _controller;
		private IMenuBuilder _builder;

    public NewMenuView() : base() {
    }

    public override void Awake() {
      base.Awake();
			// Puts the shadow to right side
			var shadow = GetChild<Control>("PanelShadow", isRaw: false);
			shadow.Anchor[0] = Control.anchor.MIN_SIDE;
			shadow.BorderMin.x = -12;
			shadow.BorderMax.x = 0;
			shadow.transform.localScale = new UnityEngine.Vector3(-1f, 1f, 1f);
    }

		public void Init(IMenuController controller, IMenuBuilder builder, string path = null) {
			if (path == null) {
				// When no path is given, the description is read from menu.json in the streaming
				// assets folder.
				path = Path.Combine(UnityEngine.Application.streamingAssetsPath, "menu.json");
			}
			_jsonDescription = new JsonMenuDescription(path);
			Init(controller, builder, _jsonDescription, path);
		}

		public void Init(IMenuController controller, IMenuBuilder builder, IMenuDescription description, string path) {
			this._controller = controller;
			this._builder = builder;
		}

    public void Start() {
      OpenItem("MENU", immediately: true);
    }

		public override void Update() {
			base.Update();
      if (_shiftAnimation != null && _shiftAnimation.Processing) {
        _shiftAnimation.Update(UnityEngine.Time.deltaTime);
        // The animated value is applied only while the animation is running, so a finished or
        // never-started animation leaves the tab positions alone.
        Shift = _shiftAnimation.Current;
      }
		}

    /// <summary>
    /// This places both tabs from one value, keeping the right tab exactly one width to the right
    /// of the left tab. For example, with Width 320 and value -0.5, the left tab is at -160 and the
    /// right tab is at 160.
    /// </summary>
    private float Shift {
      set {
        if (_leftTab != null) {
          _leftTab.Shift = Width * value;
        }
        if (_rightTab != null) {
          _rightTab.Shift = Width * (value + 1);
        }
      }
    }

    /// <summary>
    /// This is the panel width in design units, the distance a tab must move to leave the view.
    /// </summary>
    private float Width {
      get {
        return size.x / PixelScale;
      }
    }

		public override void WillOpen() {
			base.WillOpen();
      var tab = CurrentTab;
      if (tab != null) {
        tab.Open();
      }
		}

		public override void DidOpen() {
			base.DidOpen();
			// Back presses are handled only while the view is open; DidClose removes the handler.
			HardwareInputManager.BackPressed += OnBackButton;
		}

		public override void DidClose() {
			HardwareInputManager.BackPressed -= OnBackButton;
			var tab = CurrentTab;
			if (tab != null) {
				tab.Close();
			}
			base.DidClose();
		}

		/// <summary>
		/// The new tab starts inactive and is anchored to both sides on both axes so it stretches
		/// with the view. Its own back action goes through the same OnBackButton as the hardware
		/// back button.
		/// </summary>
		public void AddChild(string name, Control content, NavigationBar titleBar = null) {
			// Control.name will always show name of GameObject, so we need different name
			var gameObject = new UnityEngine.GameObject(name);
			var tab = gameObject.AddComponent<NewMenuTab>();
			tab.transform.parent = transform;
			tab.Init(content, titleBar);
			tab.SetActive(false);
      tab.DesignSize.x = DesignSize.x;
			tab.Anchor[0] = anchor.BOTH_SIDE;
			tab.Anchor[1] = anchor.BOTH_SIDE;
			_tabs[name] = tab;
			tab.SetBackAction(() => {
				OnBackButton();
			});
      var listControl = content as ListControl;
      if (listControl != null) {
        // List content is clipped by the view's shared clipping panel rather than its own.
        listControl.clippingPanel = GetChild<ClippingPanel>("ListClippingPanel", isRaw: false);
      }
		}

		public void ResetContent() {
			var tab = CurrentTab;
			if (tab != null) {
				tab.ResetContent();
			}
		}
    
		private Control CreateList(string listName, List<object> listSections) {
			var goList = new UnityEngine.GameObject(listName);
			var newMenuList = goList.AddComponent<NewMenuList>();
			newMenuList.Init(listName, listSections, _controller, _builder);
			newMenuList.MouseControl = true;
			return newMenuList;
		}

		public void OpenItem(string itemName, string title = null, bool immediately = false) {
			// The tab is built from the description entry whose key matches the item name. If no
			// entry matches, nothing is added and the lookup into _tabs below throws.
			if (!_tabs.ContainsKey(itemName)) {
				// Create tab from menu description
				foreach(var item in _jsonDescription.DJson) {
					if (item.Key == itemName) {
						AddChild(item.Key, CreateList(item.Key, item.Value as List<object>));
						break;
					}
				}
			}

			_leftTab = CurrentTab;
			if (_leftTab != null) {
				_leftTab.Close();
			}
			_rightTab = _tabs[itemName];
			// The title shown is the localized form of the given title, or of the item name when
			// no title is given.
			_rightTab.Title = Localization.Localize(title ?? itemName);
			// The new tab starts one width to the right, matching animation value 0, so it does
			// not flash at its final place.
			_rightTab.Shift = Width;
			_rightTab.SetActive(true);
			_rightTab.Open();
      if (immediately) {
        // With immediately set, no animation is created and the tab is pushed at once, as Start
        // does for the root menu.
        EndOpening();
      } else {
        _shiftAnimation = new Evrerel.MathLib.AnimatedFloat();
        _shiftAnimation.OnFinish = EndOpening;
        _shiftAnimation.StartAnimation(-1f, 0f, Evrerel.MathLib.Curve.NonLinear, 0.25f);
      }
		}

		public void ScrollToRow(int row) {
			// This needs a tab on the stack; when the stack is empty, CurrentTab is null and this
			// call throws.
			CurrentTab.ScrollToRow(row);
		}

		/// <summary>
		/// This ends an opening: it hides the outgoing tab, pushes the incoming one so it becomes
		/// CurrentTab, and rests it at shift 0.
		/// </summary>
		private void EndOpening() {
			if (_leftTab != null) {
				_leftTab.SetActive(false);
				_leftTab = null;
			}
			_stack.Push(_rightTab);
			_rightTab.Shift = 0f;
			_rightTab = null;
		}

		private void OnBackButton() {
			Audio.PlayClick();
			// The bottom tab is never popped; pressing back with only one tab left closes the
			// whole view instead.
			if (_stack.Count > 1) {
				_rightTab = _stack.Pop();
				if (_rightTab != null) {
					_rightTab.Close();
				}
				_leftTab = CurrentTab;
				_leftTab.SetActive(true);
				_leftTab.Open();
				// The revealed tab starts one width to the left and the animation runs -1 to 0 to
				// slide both tabs right.
				_leftTab.Shift = -Width;
				_shiftAnimation = new Evrerel.MathLib.AnimatedFloat();
				// The popped tab is hidden only after the slide finishes, so it stays visible
				// while it moves out.
				_shiftAnimation.OnFinish = () => {
					if (_rightTab != null) {
						_rightTab.SetActive(false);
						_rightTab = null;
					}
					_leftTab = null;
				};
				_shiftAnimation.StartAnimation(0f, -1f, Evrerel.MathLib.Curve.NonLinear, 0.25f);
			} else {
				Close();
			}
		}

		private NewMenuTab CurrentTab {
			get {
				// This is null while the stack is empty, which is the case before Start pushes the
				// first tab.
				return !_stack.Any() ? null : _stack.Peek();
			}
		}
  }
}
