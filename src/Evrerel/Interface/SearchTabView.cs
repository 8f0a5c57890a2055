/*
 * Binds a SearchTab to a SearchList. Non-searchable tabs get a navigation bar with a title and
 * back button; searchable ones get an edit bar with a search field. Awake resolves child objects
 * by name, and Start wires the text field and the back buttons. Update shows a wait wheel while a
 * non-searchable tab is still loading. Back presses and text edits are passed on as events, and
 * tab loads rebuild the list rows.
 */
using System;
using UnityEngine;

namespace Evrerel.Interface
{
    /// <summary>
    /// View that handles both, navigation bar for root Search tab and search bar + field for detail one
    /// </summary>
    public class SearchTabView : Control
    {
        private Control _editBar;
        private EditText _editText;
        private Control _navigationBar;
        private SpriteText _title;
        private SearchList _list;

        private SimpleWaitWheel _wheel;

        private Button _editBackButton;
        private Button _navigationBackButton;

        public event Action OnBackButton;
        public event Action<EditText, string> OnSearchTextChanged;

        public SearchList List
        {
            get
            {
                return _list;
            }
        }

        public override void Awake()
        {
            // The 'List' and 'NavigationBar' children are required; 'EditBar' is optional, and the
            // edit-related members check for it.
            _list = transform.Find("List").GetComponent<SearchList>();
            _navigationBar = transform.Find("NavigationBar").GetComponent<Control>();

            var editBar = transform.Find("EditBar");
            if (editBar != null)
            {
                _editBar = editBar.GetComponent<Control>();
            }
        }

        private void Start()
        {
            if (_editBar != null)
            {
                _editText = _editBar.transform.Find("SearchBar/EditField").GetComponent<EditText>();
                _editText.OnTextChanged += HandleEditTextChanged;
                _editBackButton = _editBar.transform.Find("BackButton").GetComponent<Button>();
                _editBackButton.OnButtonClick += HandleBackButton;
            }

            var wheelTransform = _navigationBar.transform.Find("NavigationWaitWheel");

            // The wait wheel is optional and starts hidden; Update then drives its visibility.
            if (wheelTransform != null)
            {
                _wheel = wheelTransform.GetComponent<SimpleWaitWheel>();
                _wheel.SetActive(false);
            }

            _navigationBackButton = _navigationBar.transform.Find("BackButton").GetComponent<Button>();
            _navigationBackButton.OnButtonClick += HandleBackButton;
        }

        private void Update()
        {
            if (_wheel != null)
            {
                // Visible only for a non-searchable tab that has not finished loading; Tab must be
                // set once a wheel exists.
                _wheel.SetActive(!Tab.IsSearchable && !Tab.HasLoaded);
            }
        }

        public string SearchText
        {
            get
            {
                return _editText.GetText();
            }
        }

        public bool IsEditable
        {
            set
            {
                if (_editText != null)
                {
                    // Shows the field only if asked to and if the field is currently active and
                    // enabled.
                    _editText.SetVisibility(value && _editText.isActiveAndEnabled);
                }
            }
        }

        public SearchTab Tab
        {
            get
            {
                return _list.Tab;
            }
            set
            {
                if (Tab == value)
                {
                    return;
                }

                // The old tab's Loaded handler is removed first, so a tab that was switched away
                // from can no longer reset this list.
                if (Tab != null)
                {
                    Tab.Loaded -= OnTabUpdated;
                }

                _list.Tab = value;
                Tab.Loaded += OnTabUpdated;
                // Load may raise Loaded at once, which already resets the list; ResetContent below
                // also scrolls to the top.
                Tab.Load();

                // Navigation bar for browsing tabs, edit bar for the searchable one; the two are
                // never active together when an edit bar exists.
                _navigationBar.SetActive(!Tab.IsSearchable);

                Title.Text = Localization.Localize(Tab.Title);

                if (_editBar != null)
                {
                    _editBar.SetActive(Tab.IsSearchable);
                }

                ResetContent();
            }
        }

        public ISearchProvider SearchProvider
        {
            get
            {
                return _list.searchProvider;
            }
            set
            {
                _list.searchProvider = value;
            }
        }

        public float Shift
        {
            set
            {
                // Insets both horizontal borders by the same amount: a Shift of 10 sets
                // BorderMin.x to 10 and BorderMax.x to -10.
                BorderMin.x = value;
                BorderMax.x = -value;
            }
        }

        public void ResetContent()
        {
            _list.ResetContent();
            _list.ScrollToItem(0, 0, false);
            Layout(get_parent());
        }

        private SpriteText Title
        {
            // Looked up on first use and cached.
            get { return _title ?? (_title = _navigationBar.transform.Find("Title").GetComponent<SpriteText>()); }
        }

        private void HandleBackButton(Button sender)
        {
            // With a non-empty search, the edit-bar back button clears the text and hides and
            // reshows the field, without raising OnBackButton. A second press, or the navigation
            // back button, raises the event.
            if (sender == _editBackButton && !string.IsNullOrEmpty(SearchText))
            {
                _editText.SetText(string.Empty);
                _editText.SetVisibility(false);
                _editText.SetVisibility(true);
            }
            else if (OnBackButton != null)
            {
                OnBackButton();
            }
        }

        private void HandleEditTextChanged(EditText who, string text)
        {
            if (OnSearchTextChanged != null)
            {
                OnSearchTextChanged(who, text);
            }
        }

        private void OnTabUpdated()
        {
            // Unlike ResetContent, this keeps the scroll position.
            _list.ResetContent();
            Layout(get_parent());
        }
    }
}
