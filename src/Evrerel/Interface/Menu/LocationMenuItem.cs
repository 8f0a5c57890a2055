/*
 * Menu row that opens the location screen: both the row and a child button placed on its right
 * play a click and perform the controller's "OpenLocation" action. Update fills the row's text and
 * comment from controller strings each time it runs.
 */
using UnityEngine;

namespace Evrerel.Interface.Menu
{
    public class LocationMenuItem : IMenuItem
    {
        private ListItem _control;

        void IMenuItem.Init(IMenuController controller, IMenuBuilder builder, Transform parent)
        {
            _control = builder.CreateWithFullPath<ListItem>("Prefabs/Interface/ListItem", parent);
			Button b = builder.CreateWithFullPath<Button>("Prefabs/Interface/Buttons/ChildButton");
			_control.Right = b;
            b.OnButtonClick = _ => Click(controller);
			_control.OnButtonClick = _ => Click(controller);

            _control.SetActive(false);
        }

        void IMenuItem.Open()
        {
        }

        void IMenuItem.Update(IMenuController controller)
        {
            // Guards against Update running before Init has created the control.
            if (_control != null)
            {
                _control.Text = controller.GetString("Location");
                _control.Comment = controller.GetString("LocationComment");
            }
        }

        float IMenuItem.Space
        {
            // Fixed row height, whatever the text.
            get { return 48; }
        }

        string IMenuItem.Name
        {
            get { return "Location";}
        }

        Control IMenuItem.Control
        {
            get { return _control; }
        }

        bool IMenuItem.IsEnabled
        {
            set { }
        }

        private void Click(IMenuController controller)
        {
			controller.PlayClick();
			controller.PerformAction("OpenLocation", null);
        }
    }
}
