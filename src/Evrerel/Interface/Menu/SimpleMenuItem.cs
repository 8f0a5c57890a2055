/*
 * Menu row with a localized label, an optional icon on the left and an optional button on the
 * right, which runs one configured controller action. Init builds the ListItem and places the icon
 * and button through its Left and Right setters, so the text insets adjust. Both the row and the
 * button are wired to Click, which plays the click sound and calls PerformAction with the stored
 * name and parameter.
 */
using UnityEngine;

namespace Evrerel.Interface.Menu
{
    public class SimpleMenuItem : IMenuItem
    {
        private ListItem _control;
        private readonly string _text;
        private readonly string _textColorTag, _icon;
        private readonly string _button, _actionName, _actionParam;

        public bool _isEnabled = true;

        public SimpleMenuItem(string text, string textColorTag, string icon, string button,  
            string actionName, string actionParam)
        {
            _text = text;
            _textColorTag = textColorTag;
            _icon = icon;
            _button = button;
            _actionName = actionName;
            _actionParam = actionParam;
        }

        public void Init(IMenuController controller, IMenuBuilder builder, Transform parent)
        {
            _control = builder.CreateWithFullPath<ListItem>("Prefabs/Interface/ListItem", parent, true);

            if (_textColorTag != null)
            {
                _control.TextColorTag = _textColorTag;
            }

            // The icon is an Icon container prefab holding the sprite prefab named by _icon. The
            // container is created without a parent because the Left setter reparents it.
            if (!string.IsNullOrEmpty(_icon))
            {
                _control.Left = builder.CreateWithFullPath<Control>("Prefabs/Interface/Menu/Icons/Icon", null, true);
                Sprite spriteIcon = builder.CreateWithFullPath<Sprite>("Prefabs/Interface/Menu/Icons/" + _icon, null, true);
                spriteIcon.transform.SetParent(_control.Left.transform, false);
            }

            _control.Text = Localization.Localize(_text);

            if (!string.IsNullOrEmpty(_button))
            {
                // The button prefab is looked up by name under Buttons and reparented by the Right
                // setter.
                var btn = builder.CreateWithFullPath<Button>("Prefabs/Interface/Buttons/" + _button, null, true);
                btn.OnButtonClick = _ => Click(controller);
                _control.Right = btn;
            }

            _control.OnButtonClick = _ => Click(controller);
            _control.SetActive(false);
        }

        public void Open()
        {

        }

        public void Update(IMenuController controller)
        {

        }

        public float Space
        {
            // 48 while enabled and 0 when disabled.
            get { return _isEnabled ? 48 : 0; }
        }

        public string Name
        {
            get { return _text; }
        }

        public Control Control
        {
            get { return _control; }
        }

        public bool IsEnabled
        {
            set { _isEnabled = value; }
        }

        private void Click(IMenuController controller)
        {
            controller.PlayClick();
            controller.PerformAction(_actionName, _actionParam);
        }
    }
}
