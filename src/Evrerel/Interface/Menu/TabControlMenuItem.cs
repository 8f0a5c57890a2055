/*
 * Menu row wrapping a tab control bound to a string setting named _name. Init loads the Settings
 * prefab of that name, and on each selection it stores the selected element's GameObject name
 * through SetString. Update reselects whatever the controller holds, so the tabs follow changes
 * made elsewhere.
 */
using UnityEngine;

namespace Evrerel.Interface.Menu
{
    public class TabControlMenuItem : IMenuItem
    {
        private Control _control;
        private readonly string _name;
        private TabControl _tabControl;

        public TabControlMenuItem(string name)
        {
            _name = name;
        }

        public void Init(IMenuController controller, IMenuBuilder builder, Transform parent)
        {
            _control = builder.CreateWithFullPath<Control>("Prefabs/Interface/Settings/" + _name, parent, true);
            _tabControl = _control.GetComponentInChildren<TabControl>();
            _tabControl.OnElementSelected += (who, sender) =>
            {
                controller.PlayClick();
                controller.SetString(_name, sender.name);
            };
            _control.SetActive(false);
        }

        public void Open()
        {

        }

        public void Update(IMenuController controller)
        {
            if (_tabControl != null)
            {
                _tabControl.SelectElement(controller.GetString(_name));
            }
        }

        public float Space
        {
            // The row's height is the prefab's design height, so Init must have run first.
            get { return _control.DesignSize.y; }
        }

        public string Name
        {
            get { return _name; }
        }

        public Control Control
        {
            get { return _control; }
        }

        public bool IsEnabled
        {
            set { }
        }
    }
}
