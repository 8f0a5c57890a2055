/*
 * Menu row wrapping a slider bound to a float setting named by _name. Init loads the Settings
 * prefab named _name plus Item and writes every slider change to the controller with SetFloat. It
 * also reports SliderStopped or SliderEnded actions. Update copies the stored value back into the
 * slider, so changes made elsewhere show up.
 */
using UnityEngine;

namespace Evrerel.Interface.Menu
{
    public class SliderMenuItem : IMenuItem
    {

        private Control _control;
        private readonly string _name;
        private Slider _slider;

        public SliderMenuItem(string name)
        {
            _name = name;
        }

        public void Init(IMenuController controller, IMenuBuilder builder, Transform parent)
        {
            _control = builder.CreateWithFullPath<Control>("Prefabs/Interface/Settings/" + _name + "Item", parent, true);
            _slider = _control.GetComponentInChildren<Slider>();
            _slider.OnChanged = (who, progress, isMoving) =>
            {
                controller.SetFloat(_name, progress);
                // SliderStopped is sent for changes reported while the slider is not moving.
                // SliderEnded comes separately, from OnSlideEnd.
                if (!isMoving)
                {
                    controller.PerformAction("SliderStopped", _name);
                }
            };
            _slider.OnSlideEnd = delegate
                                 {
                                     controller.PerformAction("SliderEnded", _name);
                                 };
            _control.SetActive(false);
        }

        public void Open()
        {

        }

        public void Update(IMenuController controller)
        {
            if (_slider != null)
            {
                _slider.Progress = controller.GetFloat(_name);
            }
        }

        public float Space
        {
            // Fixed at 48, and since IsEnabled has no effect, the row never collapses.
            get { return 48; }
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
