/*
 * Tabbed store view made of a StoreTabbedHeader and a content area, both found by child name in
 * Awake. AddTab adds a header tab and parents the content under the content area, keyed by title.
 * The header is shown only when there is more than one tab; otherwise it is made transparent and
 * the content border is set to the header's own BorderMax. Selecting a tab raises
 * TabSelectionChanged and then shows the matching content.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Evrerel.Interface
{
    public class StoreTabbedView : Control
    {

        public event Action<int> TabSelectionChanged;
        StoreTabbedHeader tabHeader;
        Dictionary<string, GameObject> contentObjects;

        Control contentView;

        public override void Awake()
        {
            base.Awake();

            contentObjects = new Dictionary<string, GameObject>();

            tabHeader = GetChild< StoreTabbedHeader >("StoreTabbedHeader");
            contentView = GetChild<Control>("StoreTabbedContent");

            tabHeader.OnElementSelected += TabSelected;
        }

        void Update()
        {
        }

        public override void OnLayout()
        {
            // Fewer than two tabs: the header is transparent and the content border is taken from
            // the header's BorderMax.y instead of its height.
            if (contentObjects.Count > 1)
            {
                tabHeader.alpha = 1;
                contentView.BorderMax.y = tabHeader.DesignSize.y;
            }
            else
            {
                tabHeader.alpha = 0;
                contentView.BorderMax.y = tabHeader.BorderMax.y;
            }
        }

        public void AddTab(string title, GameObject content)
        {
            tabHeader.AddTab(title);
            // Adding a title twice replaces the stored content but still adds a second header tab.
            contentObjects[title] = content;
            content.transform.parent = contentView.gameObject.transform;
        }

        /// <summary>
        /// Hides the contents before showing the new one; the header has already selected the new
        /// tab. Content is keyed by title, matched to the tab's object name.
        /// </summary>
        private void TabSelected(TabControl who, CheckBox sender)
        {
            Audio.PlayClick();
            foreach (GameObject content in contentObjects.Values) content.SetActive(false);
            if (TabSelectionChanged != null)
                TabSelectionChanged(tabHeader.SelectedIndex);
            // The header names each tab object after its unlocalized title, so the name matches
            // the key used in AddTab.
            contentObjects[sender.name].SetActive(true);
        }
        public void SelectTab(int index)
        {
            tabHeader.SelectItem(index);
        }
    }
}
