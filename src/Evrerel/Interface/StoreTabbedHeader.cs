/*
 * Lays out the store tabs centred in the header, all with one shared width, between two line
 * controls created in Awake. OnLayout takes the widest desired tab width and narrows it if the
 * tabs plus 4-unit gaps overflow. It then fits the widest tab's text to that width and applies
 * that character size to every tab. The left line reaches to the selected tab and the right line
 * starts after it, leaving the selected tab open.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Evrerel.Interface
{
    public class StoreTabbedHeader : TabControl 
    {
        List<StoreTab> tabItems;
        
        Control leftSpace;
        Control rightSpace;

        public override void Awake()
        {
            base.Awake();
            
            tabItems = new List<StoreTab>();
            
            UnityEngine.Object lineResource = Resources.Load("Prefabs/Interface/Store/TabbedHeader/StoreHeaderLine");

            GameObject leftGO = (GameObject)Instantiate(lineResource);
            leftGO.transform.parent = this.transform;
            leftSpace = leftGO.GetComponent<Control>();

            GameObject rightGO = (GameObject)Instantiate(lineResource);
            rightGO.transform.parent = this.transform;
            rightSpace = rightGO.GetComponent<Control>();
        }

        public override void Start()
        {
            base.Start();
            leftSpace.Anchor = new anchor[2];
            rightSpace.Anchor = new anchor[2];
        }

        void Update()
        {
        }

        public void SelectItem(int index)
        {
            // Invokes the tab's click handler, so selection follows the same path as a user click.
            tabItems[index].OnButtonClick.Invoke(tabItems[index]);
        }

        public int SelectedIndex 
        {
            // IndexOf returns -1 when the selected element is not in tabItems.
            get { return tabItems.IndexOf((StoreTab)GetSelected()); }
        }

        public void AddTab(string tabName)
        {
            GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/Interface/Store/TabbedHeader/StoreTab"));
            go.transform.parent = this.transform;
            StoreTab tab = go.GetComponent<StoreTab>();
            tabItems.Add(tab);
            go.name = tabName;
            tab.Title = Localization.Localize(tabName, "store");
            AddElement(tab);
            tab.Anchor = new anchor[2];
        }

        public override void OnLayout()
        {
            float[] tabSizes = new float[tabItems.Count];
            
            float maxWidth = 0;
            int maxTabIndex = -1;
            for (int i = 0; i < tabItems.Count; i++)
            {
                tabSizes[i] = tabItems[i].DesiredTabSize;
                if (maxWidth < tabSizes[i])
                {
                    maxWidth = tabSizes[i];
                    maxTabIndex = i;
                }
            }

            float totalWidth = 0;
            float size = get_size(true).x;
            if (tabItems.Count == 0)
            {
                // тут даже вкладок нет.
                leftSpace.DesignSize.x = size;
                leftSpace.BorderMin.x = 0;
                rightSpace.BorderMin.x = size;
                rightSpace.DesignSize.x = size - rightSpace.BorderMin.x;
                return;
            }

            const float SPACE_PX = 4; // space between tabs
            float totalSpace = (tabItems.Count - 1) * SPACE_PX;

            // For example, 3 tabs wanting 150 with gaps totalling 8 in a width of 400: 458 > 400,
            // so each tab gets WholePixel((400 - 8) / 3).
            if (maxWidth * tabItems.Count + totalSpace > size)
            {
                maxWidth = WholePixel((size - totalSpace) / tabItems.Count);
            }

            // Fitting the widest title gives a character size that fits every narrower title at
            // the same width.
            float csize = tabItems[maxTabIndex].FitText(maxWidth);
            
            foreach (StoreTab tab in tabItems)
            {
                tab.CharacterSize = csize;
            }

            totalWidth = maxWidth * tabItems.Count + totalSpace;

            float pos = WholePixel((size - totalWidth) / 2);

            // Covers the centring offset plus every tab and gap before the selected one: pos 20,
            // width 130 and selection 1 give 20 + 130 + 4 = 154.
            leftSpace.DesignSize.x = pos + SelectedIndex * maxWidth + SelectedIndex * SPACE_PX;
            leftSpace.BorderMin.x = 0;
            float shift = pos;

            for (int i = 0; i < tabItems.Count; i++)
            {
                // Tab i starts at pos + i * (maxWidth + 4).
                tabItems[i].BorderMin.x = shift + i * SPACE_PX;
                tabItems[i].DesignSize.x = maxWidth;
                shift += maxWidth;
            }

            // The right line starts where the selected tab ends.
            rightSpace.BorderMin.x = leftSpace.DesignSize.x + maxWidth;
            rightSpace.DesignSize.x = size - rightSpace.BorderMin.x;
        }

        public int TabCount
        {
            get {
                // tabItems is null until Awake, which this check covers.
                return tabItems == null ? 0
                    : tabItems.Count;
            }
        }
    }
}
