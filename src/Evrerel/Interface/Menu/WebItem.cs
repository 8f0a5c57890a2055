/*
 * Menu row holding a WebView that fills its parent's height. It loads either a fixed URL or one
 * the controller supplies under the item's name, from local HTML or from the network. The list
 * sets IsEnabled before Open, and Open loads only when the item is enabled. With needRequest set,
 * each navigation is first offered to the controller through PerformResultAction.
 */
using System;
using UnityEngine;
using System.IO;

namespace Evrerel.Interface.Menu
{
	public class WebItem : IMenuItem
	{
		private string              _url;
		private string              _name;
		private bool                _isLocal;
		private bool                _needRequest;
		private WebView             _control;
		private IMenuController     _controller;
	    
	    private bool                _isEnabled;
	    
	    public WebItem(string url, string name, bool isLocal, bool needRequest)
		{
			_url            = url;
			_name           = name;
			_isLocal        = isLocal;
			_needRequest    = needRequest;
		}
	    
		void IMenuItem.Init(IMenuController controller, IMenuBuilder builder, UnityEngine.Transform parent)
		{
			_controller     = controller;
			_control        = builder.CreateWithFullPath<WebView>("Prefabs/Interface/WebView", parent);
	        _control.Init();
			_control.SetVisibility(false);
			_control.SetActive(false);
			_control.OnUrlLoading   = OnUrlLoading;
			_control.MouseControl   = true;
		}
	    
		void IMenuItem.Update(IMenuController controller)
		{
		}
	    
		float IMenuItem.Space 
		{
			get
			{
				// Parent height in design units: screen pixels divided by PixelScale, less the
				// parent's top and bottom borders.
				Control c = _control.get_parent();
				return Screen.height / _control.PixelScale - c.BorderMax.y - c.BorderMin.y;
			}
		}
	    
		string IMenuItem.Name 
		{
			get
			{
				return "Web";
			}
		}
	    
		Control IMenuItem.Control
		{
			get { return _control; }
		}
	    
		bool IMenuItem.IsEnabled
		{
			set 
			{ 
				_isEnabled = value;
				
				// Disabling hides the view at once; enabling waits for Open.
				if (!_isEnabled)
				{
					_control.SetVisibility(_isEnabled);
				}
			}
		}
	    
	    void IMenuItem.Open()
	    {
			_control.SetVisibility(_isEnabled);
	        if (_isEnabled)
			{
	        	OpenUrl(_url);
			}
	    }
	    
	    private bool OnUrlLoading(WebView who, string url)
	    {
			// Without needRequest, every navigation returns true.
			if (!_needRequest)
			{
				return true;
			}

			try
			{
		        bool isHandled = _controller.PerformResultAction(_name, url);
		        // When the controller does not handle a navigation, a reload of the item's own
		        // page is queued through Dispatcher and false is returned.
		        if (!isHandled)
				{
					Dispatcher.Add(delegate()
					{
						OpenUrl(_url);
					});
		        }

		        return isHandled;
			}
			catch
			{
				Debug.LogError("MenuItem.OnUrlLoading: can't PerformResultAction: " + url);
			}

			// Exceptions from the controller are logged and true is returned.
			return true;
	    }

		private void OpenUrl(string url)
		{
			string relativeUrl = url;

			if (_needRequest)
			{
				// With needRequest, the argument is ignored and the URL comes from the controller
				// string named by _name.
				relativeUrl = _controller.GetString(_name);
			}

			try
			{
	            if (_isLocal)
				{
	                // Local paths are joined to the view's local HTML base with Path.Combine, e.g.
	                // "help/index.html" resolves under that folder.
	                _control.LoadLocalURL(Path.Combine(_control.LocalHtmlUrl(), relativeUrl));
	            }
				else
				{
					_control.LoadURL(relativeUrl);
				}
			}
			catch (Exception e)
			{
				Debug.LogError("WebMenuItem: Can't parse url: " + e.Message);
			}
		}
	}
}
