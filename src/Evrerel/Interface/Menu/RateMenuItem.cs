/*
 * Menu row with five star check boxes and a submit button for rating. Init builds the row from a
 * prefab that must contain Stars, with children star0 to star4, and a ButtonSubmit. All stars
 * start on, and clicking a star sets the stars up to it. Submitting counts the stars that are on
 * and sends that number to the controller as the RateWithValue action.
 */
using UnityEngine;

namespace Evrerel.Interface.Menu
{
    public class RateMenuItem : IMenuItem
    {
        private Button buttonSubmit;
        private ListItem _control;
        private readonly string _text;
        private readonly string _textColorTag, _icon;
        private readonly string _button, _actionName, _actionParam;
        public bool _isEnabled = true;
        CheckBox[] stars = new CheckBox[5];

        public RateMenuItem(string text, string textColorTag)
        {
            _text = text;
            _textColorTag = textColorTag;
        }

        public void Open()
        {

        }

        public void Update(IMenuController controller)
        {
            if (buttonSubmit != null)
            {
                // Keeps the submit button 220 narrower than the panel but at most 120 wide. For
                // example, it is 80 for a 300-wide panel and 120 for any panel 340 or wider.
                buttonSubmit.DesignSize.x = Mathf.Min(Panel.PanelWidth - 220, 120);
            }
        }

        public void Init(IMenuController controller, IMenuBuilder builder, Transform parent)
        {
            _control = builder.CreateWithFullPath<ListItem>("Prefabs/Interface/ListItemRate", parent, true);

            var starsControl = _control.transform.Find("Stars").GetComponent<Control>();
            buttonSubmit = _control.transform.Find("ButtonSubmit").GetComponent<Button>();
            buttonSubmit.DesignSize.x = Mathf.Min(Panel.PanelWidth - 220, 120);
            buttonSubmit.OnButtonClick = who =>
            {
                controller.PlayClick();
                int mark = 0;

                // The mark is the number of stars that are on, from 0 to 5, sent as a string.
                foreach (var star in stars)
                    if (star != null && star.GetOn())
                        ++mark;

                controller.PerformAction("RateWithValue", mark.ToString());
            };

            if (_textColorTag != null)
            {
                _control.TextColorTag = _textColorTag;
            }

            _control.Text = Localization.Localize(_text);

            _control.OnButtonClick = _ => Click(controller);
            _control.SetActive(false);

            for (int i = 0; i < 5; i++)
            {
                stars[i] = starsControl.transform.Find("star" + i).GetComponent<CheckBox>();
                stars[i].SetOn(true);
                stars[i].OnButtonClick = ChangeStarsState;

            }


        }

        public float Space
        {
            // 80 while enabled and 0 when disabled.
            get { return _isEnabled ? 80.0f : 0.0f; }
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

        private void ChangeStarsState(Button who)
        {
            // Stars are switched on until the clicked one has been passed. The flag changes only
            // after the clicked star is set, so clicking star2 leaves star0 to star2 on and star3
            // and star4 off, a mark of 3. This needs Init to have filled every slot.
            bool star = false;

            foreach (var s in stars)
            {
                s.SetOn(!star);
                star |= s == who;
            }
        }

        private void Click(IMenuController controller)
        {
        }
    }
}
