/*
 * Builds two kinds of multi-line text rows for menu lists. LinkItem shows optional text around a
 * highlighted link and opens its URL on click. FAQItem shows a question, optionally followed by
 * its answer, and scrolls the list to a target row on click. Both create their ListItem control in
 * Init, which must run before Update or Space. Both put the current "MainInterface" style color
 * into rich-text color tags and rebuild the text whenever that style color changes, and both
 * report height as text height plus 20 at the current panel width.
 */
using System;
using UnityEngine;

namespace Evrerel.Interface.Menu
{
    public class LinkItem : IMenuItem
    {
        /// <summary>
        /// Hex digits, indexed by FloatToHex.
        /// </summary>
        private const string SYMBOLS = "0123456789abcdef";

        protected string    _name;
        protected string    _beforeLink;
        protected string    _link;
        protected string    _afterLink;
        protected Color     _color;
        protected string    _url;

        protected SpriteText    _spriteText;
        protected ListItem      _control;

        protected bool          _isEnabled;

        public LinkItem(string name, string beforeLink, string link, string afterLink, string url)
        {
            _name       = name;
            // Missing parts become empty strings so that BuildText can skip them.
            _beforeLink = !string.IsNullOrEmpty(beforeLink) ? Localization.Localize(beforeLink) : string.Empty;
            // For this credits key only, a version line built from Versions goes in front of the
            // localized text, ending in a newline so the label starts on its own line.
            if (beforeLink == "HELP_CREDITS_EVREREL_LABEL1")
            {
                _beforeLink = string.Format("Version {0} {1}\n", Versions.Version, Versions.GitHash) + _beforeLink;
            }
            _link       = Localization.Localize(link);
            _afterLink  = !string.IsNullOrEmpty(afterLink) ? Localization.Localize(afterLink) : string.Empty;
            _url        = url;
        }

        void IMenuItem.Open()
        {
        }

        void IMenuItem.Update(IMenuController controller)
        {
            // The expected width is set again on every update so that wrapping follows the current
            // panel width.
            _spriteText.SetExpectedWidth(Panel.PanelWidth - 2 * _spriteText.BorderMin.x);

            Color color = Styles.Instance.ColorByKey("MainInterface");
            // The color is part of the markup that BuildText produces, so the text is rebuilt only
            // when the style color differs from the one last used; Init builds the text before any
            // style color has been read.
            if (color != _color)
            {
                _color = color;
                _spriteText.Text = BuildText();
            }
        }

        string IMenuItem.Name
        {
            get
            {
                // A null or empty name falls back to "Credits", and this is the name the list
                // passes to the controller's enabled check.
                return !string.IsNullOrEmpty(_name) ? _name : "Credits";
            }
        }

        Control IMenuItem.Control
        {
            get { return _control; }
        }

        bool IMenuItem.IsEnabled
        {
            set { _isEnabled = value; }
        }

        public virtual void Init(IMenuController controller, IMenuBuilder builder, UnityEngine.Transform parent)
        {
            _control = builder.CreateWithFullPath<ListItem>("Prefabs/Interface/ListItemSimple", parent);
            // The URL goes to the controller as the parameter of the "OpenUrl" action; the item
            // does not open it itself.
            _control.OnButtonClick = _ => controller.PerformAction("OpenUrl", _url);
            // Starts hidden; the list's CreateItem activates it when the item is enabled.
            _control.SetActive(false);

            _spriteText         = _control.GetChild<SpriteText>("Text");
            _spriteText.BaseCharacterSize = 15;
            _spriteText.Text    = BuildText();
            _spriteText.multiline = true;
            _spriteText.HasVerticalLimit = false;
            _spriteText.SetExpectedWidth(Panel.PanelWidth - 2 * _spriteText.BorderMin.x);
        }

        public virtual float Space 
        { 
            get 
            {
                // A disabled link takes no space; the list sets IsEnabled just before it reads
                // Space.
                if (!_isEnabled)
                {
                    return 0;
                }

                // The width is set first so that DesignSize reflects wrapping at the current panel
                // width.
                _spriteText.SetExpectedWidth(Panel.PanelWidth - 2 * _spriteText.BorderMin.x);
                return 20 + _spriteText.DesignSize.y;
            } 
        }

        /// <summary>
        /// Joins the non-empty parts with single spaces and wraps the link in a color tag, e.g.
        /// before "See", link "site" and no after text give "See
        /// &lt;color=#rrggbb&gt;site&lt;/color&gt;".
        /// </summary>
        protected virtual string BuildText()
        {
            string text = string.Empty;

            if (!string.IsNullOrEmpty(_beforeLink))
			{
                text += _beforeLink; 
            }

			if (!string.IsNullOrEmpty(_link))
			{
				text += (!string.IsNullOrEmpty(text) ? " " : string.Empty) + string.Format("<color=#{0}>{1}</color>", ColorToHex(_color), _link);
			}

			if (!string.IsNullOrEmpty(_afterLink))
			{
				text += (!string.IsNullOrEmpty(text) ? " " : string.Empty) + _afterLink;
			}

            return text;
        }

        /// <summary>
        /// Gives six hex digits, red then green then blue, with alpha left out.
        /// </summary>
        protected string ColorToHex(Color color)
        {
            return FloatToHex(color.r) + FloatToHex(color.g) + FloatToHex(color.b);
        }

        private string FloatToHex(float value)
        {
            // Channels in 0..1 map to 0..255, which always gives two digits: 1.0 becomes 255,
            // "ff", and 0.5 rounds to 128, "80".
            int n = Mathf.RoundToInt(value * 255);
            return SYMBOLS[n / 16] + "" + SYMBOLS[n % 16];
        }
    }

    /// <summary>
    /// Row for one FAQ entry. Unlike LinkItem, it keeps the question and answer as given, without
    /// localizing them, and it ignores IsEnabled, so its Space never returns 0.
    /// </summary>
    public class FAQItem : IMenuItem
    {
        private const string SYMBOLS = "0123456789abcdef";

        protected string    _name;
        protected string    _question;
        protected string    _answer;
        protected int 	    _targetRow;

        protected Color     _color;
        protected Color     _color2;

        protected SpriteText    _spriteText;
        protected ListItem      _control;

        public FAQItem(string name, string question, string answer, int targetRow)
        {
            _name       = name;
            _question   = question;
            _answer     = answer;
            _targetRow  = targetRow;
        }

        void IMenuItem.Open()
        {
        }

        void IMenuItem.Update(IMenuController controller)
        {
            _spriteText.SetExpectedWidth(Panel.PanelWidth - 2 * _spriteText.BorderMin.x);

            Color color = Styles.Instance.ColorByKey("MainInterface");
            if (color != _color)
            {
                _color = color;
                // A half-transparent copy of the style color, used for the question when an answer
                // is shown below it.
                _color2=color;
                _color2.a = 0.5f;
                _spriteText.Text = BuildText();
            }
        }

        string IMenuItem.Name
        {
            get
            {
                return !string.IsNullOrEmpty(_name) ? _name : "Credits";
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
            }
        }

        public virtual void Init(IMenuController controller, IMenuBuilder builder, UnityEngine.Transform parent)
        {
            _control = builder.CreateWithFullPath<ListItem>("Prefabs/Interface/ListItemSimple", parent);

            if (string.IsNullOrEmpty(_answer))
            {
				// The row number goes to the controller as a string parameter of "ScrollToRow".
				_control.OnButtonClick = _ => controller.PerformAction("ScrollToRow", _targetRow.ToString());
            }
            else
            {
				_control.OnButtonClick = _ => controller.PerformAction("ScrollToRow", _targetRow.ToString());
            }

            _control.SetActive(false);

            _spriteText         = _control.GetChild<SpriteText>("Text");
            _spriteText.BaseCharacterSize = 15;
            _spriteText.Text    = BuildText();
            _spriteText.multiline = true;
            _spriteText.HasVerticalLimit = false;
            _spriteText.SetExpectedWidth(Panel.PanelWidth - 2 * _spriteText.BorderMin.x);
        }

        public virtual float Space 
        { 
            get 
            {
                _spriteText.SetExpectedWidth(Panel.PanelWidth - 2 * _spriteText.BorderMin.x);
                return 20 + _spriteText.DesignSize.y;
            } 
        }

        protected virtual string BuildText()
        {
            string text = string.Empty;

            // A question without an answer is drawn in the full style color; one with an answer
            // uses the half-alpha color, so its hex ends in "80".
            if (string.IsNullOrEmpty(_answer))
			{
				text += (!string.IsNullOrEmpty(text) ? " " : string.Empty) + string.Format("<color=#{0}>{1}</color>", ColorToHex(_color), _question);
            }
            else
            {
				text += (!string.IsNullOrEmpty(text) ? " " : string.Empty) + string.Format("<color=#{0}>{1}</color>", ColorToHex(_color2), _question);
            }

			if (!string.IsNullOrEmpty(_answer))
			{
				// The answer follows the question after a blank line.
				text += (!string.IsNullOrEmpty(text) ? "\n\n" : string.Empty) + _answer;
			}

            return text;
        }

        protected string ColorToHex(Color color)
        {
            // Gives eight hex digits including alpha, since _color2 differs from _color only in
            // its alpha.
            return FloatToHex(color.r) + FloatToHex(color.g) + FloatToHex(color.b) + FloatToHex(color.a);
        }

        private string FloatToHex(float value)
        {
            int n = Mathf.RoundToInt(value * 255);
            return SYMBOLS[n / 16] + "" + SYMBOLS[n % 16];
        }
    }
}
