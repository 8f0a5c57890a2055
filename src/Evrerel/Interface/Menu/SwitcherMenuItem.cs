/*
 * Menu row with an on/off switcher bound to a boolean setting named _name, with an optional
 * multi-line comment below the label. It keeps an enabled row built in Init and a disabled row
 * built on first need, and CurrentItem picks between them by _isEnabled. Both rows write the
 * setting through SetBoolean, and Update pulls the stored value back into the current switcher.
 * Init must run before Control, Space or Update, since the disabled row reuses the controller and
 * the enabled row's parent.
 */
using UnityEngine;

namespace Evrerel.Interface.Menu
{
    public class SwitcherMenuItem : IMenuItem
    {
        /// <summary>
        /// Starts false, so until IsEnabled is set to true, CurrentItem returns the disabled row,
        /// and the first use creates it.
        /// </summary>
        private bool _isEnabled;
        private ListItem _enabledItem;
        private ListItem _disabledItem;
        private readonly string _text;
        private readonly string _name;
        private readonly string _comment;
        private IMenuController _controller;

        public SwitcherMenuItem(string text, string name, string comment)
        {
            _text = text;
            _name = name;
            _comment = comment;
        }

        public void Init(IMenuController controller, IMenuBuilder builder, Transform parent)
        {
            _controller = controller;
            _enabledItem = Create(controller, builder, parent, true);
        }

        public void Open()
        {
        }

        public void Update(IMenuController controller)
        {
            if (!string.IsNullOrEmpty(_comment))
            {
                var comment = CurrentItem.GetChild<SpriteText>("Comment", false);
                // The comment wraps to the panel width less its left inset on both sides, for
                // example 320 - 2 × 16 = 288.
                comment.SetExpectedWidth(Panel.PanelWidth - 2 * comment.BorderMin.x);
            }

            var switcher = CurrentItem.Right as Switcher;
            if (switcher != null)
            {
                var value = controller.GetBoolean(_name);
                // The switcher is set only when it differs from the stored value. The call passes
                // whether the switcher is active in the hierarchy as its second argument.
                if (switcher.GetOn() != value)
                {
                    switcher.SetOn(value, switcher.gameObject.activeInHierarchy);
                }
            }
        }

        public float Space
        {
            get
            {
                if (!string.IsNullOrEmpty(_comment))
                {
                    var comment = CurrentItem.GetChild<SpriteText>("Comment", false);
                    comment.SetExpectedWidth(Panel.PanelWidth - 2 * comment.BorderMin.x);
                    // The row grows by the comment's height less 10, for example 48 + 30 - 10 =
                    // 68.
                    return 48 + comment.DesignSize.y - 10;
                }

                return 48;
            }
        }

        public string Name
        {
            get { return _name; }
        }

        public Control Control
        {
            get { return CurrentItem; }
        }

        public bool IsEnabled
        {
            set { _isEnabled = value; }
        }

        private ListItem Create(IMenuController controller, IMenuBuilder builder, Transform parent, bool isEnabled)
        {
            var item = builder.CreateWithFullPath<ListItem>(isEnabled
                ? "Prefabs/Interface/ListItem"
                : "Prefabs/Interface/ListItemDisabled", parent, isEnabled);
            
            item.Text = Localization.Localize(_text);
            // The row's own mouse control is turned off, so state changes come from the switcher.
            item.MouseControl = false;
            //Switcher
            var switcher = builder.CreateWithFullPath<Switcher>(isEnabled
                ? "Prefabs/Interface/Switcher"
                : "Prefabs/Interface/SwitcherDisabled", null, isEnabled);
            switcher.SetOn(controller.GetBoolean(_name), false);
            // Every state change plays the click sound and stores the new value under _name. The
            // enabled and disabled rows each register this handler.
            switcher.OnStateChanged += (who, isOn) =>
            {
                controller.PlayClick();
                controller.SetBoolean(_name, isOn);
            };
            item.Right = switcher;

            item.SetActive(false);

            if (!string.IsNullOrEmpty(_comment))
            {
                item.Comment = Localization.Localize(_comment);

                var text = item.GetChild<SpriteText>("Text", false);
                // With a comment, the label and switcher are anchored to the vertical max side.
                // The comment is made multi-line with no height limit, so the row can grow as
                // Space computes.
                text.Anchor[1] = Control.anchor.MAX_SIDE;
                text.BorderMax[1] = 5f;
                text.BorderMin[1] = 0f;

                switcher.Anchor[1] = Control.anchor.MAX_SIDE;


                var comment = item.GetChild<SpriteText>("Comment", false);
                comment.multiline = true;
                comment.HasVerticalLimit = false;
                comment.BorderMax[1] += 5f;
                comment.colorTag = "cellDarkTextColor";
                comment.SetExpectedWidth(Panel.PanelWidth - 2 * comment.BorderMin.x);
            }

            return item;
        }

        private ListItem CurrentItem
        {
            get { return _isEnabled ? _enabledItem : DisabledItem; }
        }

        private ListItem DisabledItem
        {
            get
            {
                if (_disabledItem == null)
                {
                    // Built under the same parent as the enabled row, using the singleton builder.
                    _disabledItem = Create(_controller, MenuBuilder.Instance, _enabledItem.transform.parent, false);
                }
                return _disabledItem;
            }
        }
    }
}
