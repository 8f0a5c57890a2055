/*
 * Shows one of several detail controls at the end of a list row, chosen by an enum value used as
 * an index into detailsControls.
 */
using UnityEngine;

namespace Evrerel.Interface
{
    public class ListItemDetails : Control
    {

        public enum ItemDetailsType
        {
            None,
            Group,
            SelectableGroup,
        }

        private ItemDetailsType _currentType;

        public ItemDetailsType CurrentType
        {
            get { return _currentType; }
            set
            {
                _currentType = value;

                // Only the control whose index equals the enum value stays active, and this
                // control takes that control's design size, or zero when the slot is empty.
                // detailsControls needs at least three entries, one per value, or the lookup below
                // throws.
                for (int i = 0; i < detailsControls.Length; i++)
                {

                    if (detailsControls[i] != null)
                        detailsControls[i].SetActive(i == (int)value);
                }

                if (detailsControls[(int)value] != null)
                {
                    DesignSize = detailsControls[(int)value].DesignSize;
                }
                else
                {
                    DesignSize = Vector2.zero;
                }


            }
        }
        /// <summary>
        /// Applies only to the button of the control selected at that moment. Changing CurrentType
        /// afterwards does not move the handler, so set this after the type.
        /// </summary>
        public Button.OnClickDelegate OnDetailClick
        {
            set
            {
                if (detailsControls[(int)CurrentType] == null)
                    return;

                Button button = detailsControls[(int)CurrentType].GetComponent<Button>();
                if (button != null)
                    button.OnButtonClick = value;
            }

        }

        public Control[] detailsControls;

    }

}
