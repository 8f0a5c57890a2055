/*
 * Plain text row: the text is localized once in the constructor and drawn multi-line in the
 * "cellDarkTextColor" style color. Its height is the wrapped text height plus 20 at the current
 * panel width. Init must run before Update or Space.
 */
using UnityEngine;

namespace Evrerel.Interface.Menu
{
    public class TextItem : IMenuItem
    {
		private string      _name;
		private string      _text;
		private Color       _color;
		private SpriteText	_spriteText;
		private ListItem    _control;
		private bool        _isEnabled;

        public TextItem
        (
            string name, 
            string text 
        )
        {
        	_name		= name;
			_text       = Localization.Localize(text);
        }

		void IMenuItem.Init(IMenuController controller, IMenuBuilder builder, UnityEngine.Transform parent)
		{
			_control = builder.CreateWithFullPath<ListItem>("Prefabs/Interface/ListItem", parent);
			_control.SetActive(false);
			// The component is disabled as well as hidden, and no click handler is assigned.
			_control.enabled = false;

			_spriteText         = _control.GetChild<SpriteText>("Text");
			_spriteText.BaseCharacterSize = 15;
			_spriteText.Text    = BuildText();
			_spriteText.multiline = true;
			_spriteText.HasVerticalLimit = false;
			_spriteText.SetExpectedWidth(Panel.PanelWidth - 2 * _spriteText.BorderMin.x);
		}

		void IMenuItem.Open()
		{
		}

		void IMenuItem.Update(IMenuController controller)
		{
			_spriteText.SetExpectedWidth(Panel.PanelWidth - 2 * _spriteText.BorderMin.x);
			string key = "cellDarkTextColor";
			Color color = Styles.Instance.ColorByKey(key);
			// The color and color tag are reapplied only when the style color changes.
			if (color != _color)
			{
				_color = color;
				_spriteText.colorTag = key;
				_spriteText.color = color;
			}
		}

		float IMenuItem.Space 
		{ 
			get 
			{
				// The width is set first so that DesignSize is measured at the current panel
				// width.
				_spriteText.SetExpectedWidth(Panel.PanelWidth - 2 * _spriteText.BorderMin.x);
				return 20 + _spriteText.DesignSize.y;
			} 
		}

		string IMenuItem.Name
		{
			get
			{
				return _name;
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
			}
		}

		private string BuildText()
		{
			string text = string.Empty;

			if (!string.IsNullOrEmpty(_text))
			{
				text += _text;
			}

			return text;
		}
    }
}
