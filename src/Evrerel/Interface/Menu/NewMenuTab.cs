/*
 * Hosts one menu page: a content control, such as a NewMenuList or WebView, placed under a
 * navigation bar that has a title, a back button and a search field. Init must run first, since
 * Title and SetBackAction read the bar. Open and Close show and hide the search field, and Open
 * also makes a web view visible or resets and opens a list.
 */
using System;
using UnityEngine;

namespace Evrerel.Interface.Menu
{
	public class NewMenuTab : Control
	{
		private NavigationBar _bar;
		private Control _content;
	    private SpriteText  _text;
	    private EditText    _editText;

	    public void Init(Control content, NavigationBar bar)
		{
			_content = content;
	        _content.name = "Content";
	        _content.transform.parent = transform;
	        _content.Anchor[0] = Control.anchor.BOTH_SIDE;
	        _content.Anchor[1] = Control.anchor.BOTH_SIDE;

	        // A bar can be passed in; otherwise one is built from the title bar prefab.
	        _bar = bar ?? CreateBar();
			_bar.transform.parent = transform;
	        // The search field may be absent, so every later use checks it for null.
	        _editText = _bar.GetChild<EditText>("SearchBar/EditField");

			// The content's BorderMax y is set to the bar's height, leaving that band for the bar.
			_content.BorderMax[1] = _bar.DesignSize.y;

	        UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
		}

		public string Title
		{
			set 
			{
				if (_text ==  null)
				{
				    // Looked up on first use and cached; if there is no "Title" child, the value
				    // is dropped.
				    _text = _bar.GetChild<SpriteText>("Title");
				}
                if (_text != null)
				{
				    _text.Text = value;
				}
			}
		}

		public float Shift
		{
			set
			{
				// Left and right borders take opposite values, e.g. 100 gives 100 and -100.
				BorderMin.x = value;
				BorderMax.x = - value;
			}
		}

		public void Open() 
		{
		    SetEditTextVisibility(true);
            var webView = _content as WebView;
            if (webView != null)
            {
                webView.SetVisibility(true);
            }
            var list = _content as ListControl;
            if (list != null)
            {
				list.ResetContent();

                var menuList = list as NewMenuList;
                if (menuList != null)
                {
                    menuList.Open();
                }
                
            }

            if (_editText != null)
            {
                _editText.SetText(string.Empty);
            }
        }

		public void ResetContent()
		{
			var list = _content as ListControl;
			if (list != null)
			{
				list.ResetContent();
			}
		}

		public void ScrollToRow(int row)
		{
			var list = _content as ListControl;
			if (list != null)
			{
				list.ScrollToItem(0, row, true);
			}
		}

		public void Close()
		{
			SetEditTextVisibility(false);
		}

		private void SetEditTextVisibility(bool isVisible)
		{
			if (_editText != null)
			{
				_editText.SetVisibility(isVisible);
			}
		}

		public void SetBackAction(System.Action action)
		{
			_bar.GetChild<Button>("BackButton").OnButtonClick = _ => 
			{
				// When search text is present, Back clears it instead of running the action; the
				// hide-then-show cycle refreshes the field.
				if (_editText != null && !string.IsNullOrEmpty(_editText.GetText()))
				{
					_editText.SetText(string.Empty);
					_editText.SetVisibility(false);
					_editText.SetVisibility(true);
				}
				else
				{
					action();
				}
			};
		}

		private NavigationBar CreateBar()
		{
			return Utils.CreateComponent<NavigationBar>("Prefabs/Interface/TitleBar");
		}
	}
}
