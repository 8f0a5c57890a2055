using UnityEngine;

namespace Evrerel.Interface.Menu
{
    public class CopyrightMenuItem : IMenuItem
    {
        public CopyrightMenuItem(string text)
        {
            _text = text;
        }

        private string _text;
        private Control _control;

        public void Init(IMenuController controller, IMenuBuilder builder, Transform parent)
        {
            _control = builder.CreateWithFullPath<Control>("Prefabs/Interface/Menu/Copyright", parent, true);
            // The prefab must have a child named Text that holds a SpriteText.
            _control.GetChild<SpriteText>("Text", false).Text = Localization.Localize(_text);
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
            get { return -1; }
        }

        public string Name
        {
            get { return "Copyright"; }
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
