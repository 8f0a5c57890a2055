using UnityEngine;

namespace Evrerel.Interface.Menu
{
    /// <summary>
    /// One question or answer row; an empty answer shows a tooltip button, otherwise a details
    /// group holds the answer text.
    /// </summary>
    public class FAQItem : IMenuItem
    {
        ListItem Item;
        ListItemDetails itemDetails;
        TooltipButton tooltipButton;
        bool _isEnabled;
        public string nameText;
        public string answer;

        public FAQItem(string name, string text, string answer, int offset)
        {
            nameText = name;
            // The second assignment overwrites the first, so nameText ends as the text argument.
            this.nameText = text;
            this.answer = answer;
        }
        public FAQItem(string name, string text, string answer)
        {
            nameText = name;
            this.nameText = text;
            this.answer = answer;
        }
        public void Init(IMenuController controller, IMenuBuilder builder, Transform parent)
        {
            Item = builder.CreateWithFullPath<ListItem>("Prefabs/Interface/ListItem", parent, true);
            itemDetails = builder.CreateWithFullPath<ListItemDetails>("Prefabs/Interface/ListItemDetails", null, true);
            tooltipButton = builder.CreateWithFullPath<TooltipButton>("Prefabs/Interface/TooltipButton", null, true);
            Item.MouseControl = false;

            Item.Text = nameText;
            if (string.IsNullOrEmpty(answer))
            {
                Item.Right = tooltipButton;
            }
            else
            {
                itemDetails.CurrentType = ListItemDetails.ItemDetailsType.Group;
                
                // Index 1 is the Group slot of the detail panel.
                SpriteText text = (itemDetails.detailsControls[1].transform.Find("Text")).GetComponent<SpriteText>();
                text.HasVerticalLimit = false;
                SpriteText content = (itemDetails.detailsControls[1].transform.Find("Content")).GetComponent<SpriteText>();
                if (content)
                {
                    if (answer != null)
                        content.Text = answer;
                    else
                        content.Text = null;
                }

                // The answer starts collapsed; Update shows or hides it.
                itemDetails.detailsControls[1].SetActive(false);
                Item.Right = itemDetails;
            }

            Item.OnButtonClick = _ => Click(controller);
            Item.SetActive(false);
        }
        public void Open()
        {
        }

        public void Update(IMenuController controller)
        {
            // A row whose nameText is "q1", "q2" and so on takes its visibility from the matching
            // FAQBools entry, and the loop stops at the first match.
            for (int i = 0; i != controller.FAQItemsCount; i++)
            {
                if (nameText == "q" + (i + 1))
                {
                    itemDetails.detailsControls[1].SetActive(controller.FAQBools[i]);
                    return;
                }
            }
        }

        public float Space
        {
            get {                
                if (itemDetails.detailsControls[1].isActive)
                {
                    SpriteText content = itemDetails.detailsControls[1].GetComponentInChildren<SpriteText>().transform.Find("Content").GetComponent<SpriteText>();
                    content.SetExpectedWidth(Panel.PanelWidth - 10.0f);
                    
                    // Expanded height is the 56 row plus the wrapped answer plus 15 padding; for
                    // example a 40 tall answer gives 111.
                    return (56 + content.DesignSize.y + 15.0f);
                }
                else
                {
                    return 56;
                }
            }
        }
        public string Name
        {
            get { return nameText; }
        }
        public Control Control
        {
            get { return Item; }
        }

        public bool IsEnabled
        {
            set { _isEnabled = value; }
        }

        private void Click(IMenuController controller)
        {
            controller.PlayClick();
        }
    }
}
