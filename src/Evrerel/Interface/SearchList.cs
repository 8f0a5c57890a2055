/*
 * Feeds a Unity list control from the sections and items of a SearchTab, and asks an
 * ISearchProvider for prefab paths, spacing, icons, colour tags and click behaviour. The base list
 * asks for counts and spaces, then calls CreateHeader and CreateItem to build rows. Rows it would
 * destroy are parked in a static pool that every SearchList shares, and later CreateItem calls
 * reuse them. A row click either selects the item through the provider or, for a group, opens the
 * item's children as a new tab on the scene's SearchView. Tab and searchProvider must be set
 * before rows are built.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
    public class SearchList : ListControl
    {
        /// <summary>
        /// Pool of row GameObjects shared by all SearchList instances. WillItemDestroy fills it and
        /// CreateItem drains it, always taking the first entry.
        /// </summary>
        private static List<GameObject> cacheItems = new List<GameObject>();

        private SearchView searchView;
        public ISearchProvider searchProvider;
        public int tabIndex;

        public SearchTab Tab { get; set; }

        private void Start()
        {
            searchView = UnityEngine.Object.FindObjectOfType<SearchView>();
        }

        public override int SectionCount()
        {
            // With no tab assigned the list shows nothing; the other overrides index Tab directly
            // and assume it is set.
            return Tab == null ? 0 : Tab.NumSections;
        }

        public override int ItemCount(int section)
        {
            return Tab[section].NumItems;
        }

        public override bool WillItemDestroy(Control ctrl, int section, int index)
        {
            // Keeps the row in the shared pool so that CreateItem can rebind it instead of
            // instantiating the prefab again.
            cacheItems.Add(ctrl.gameObject);
            return false;
        }

        public override Control CreateHeader(int sectionIndex)
        {
            var section = Tab[sectionIndex];

            if (section == null)
            {
                return null;
            }
            
            var prefabPath = searchProvider.SectionHeaderPrefabPath;
            var newHeaderObj = GameObject.Instantiate(Resources.Load<GameObject>(prefabPath));
            newHeaderObj.transform.Find("title").gameObject.GetComponent<SpriteText>().Text = section.Title;

            // Keeps the prefab's local x and y, but sets local z to the list's world z minus 2.
            newHeaderObj.transform.localPosition = new Vector3(
                newHeaderObj.transform.localPosition.x,
                newHeaderObj.transform.localPosition.y,
                transform.position.z - 2f);

            UIUtils.ColorizeRecursively(newHeaderObj.transform, Styles.Instance.ColorByKey);

            return newHeaderObj.GetComponent<Control>();
        }

        public override float GetHeaderSpace(int section)
        {
            return searchProvider.GetSectionSpace(Tab[section], Tab);
        }

        public override Control CreateItem(int section, int index)
        {
            var searchItem = Tab[section][index];

            GameObject listItemObj;
            ListItem listItem;

            // A parked row stays a child of its list, so it is gone once that list is destroyed.
            cacheItems.RemoveAll(item => item == null);
            // A pooled row already carries its details control, and may carry an icon, from its
            // last use; the code below rebinds them rather than rebuilding them.
            if (cacheItems.Count > 0)
            {
                listItemObj = cacheItems[0];
                cacheItems.RemoveAt(0);
                listItem = listItemObj.GetComponent<ListItem>();
            }
            else
            {
                // Only fresh rows get a group/details control: it is anchored to the row's far
                // side and centred, and its z is zeroed to put it in the row's plane.
                var prefabPath = searchProvider.GetItemPrefabPath(tabIndex, section, index);
                listItemObj = GameObject.Instantiate(Resources.Load<GameObject>(prefabPath));
                listItem = listItemObj.GetComponent<ListItem>();
                listItemObj.transform.position = transform.position;

                //create group control
                var groupControlPrefabPath = searchProvider.GetItemGroupControlPrefabPath(tabIndex, section, index);
                var groupControlObj = GameObject.Instantiate(Resources.Load<GameObject>(groupControlPrefabPath));
                var groupControlComp = groupControlObj.GetComponent<ListItemDetails>();

                groupControlComp.Anchor = new[] { Control.anchor.MAX_SIDE, Control.anchor.CENTER };
                listItem.Right = groupControlComp;

                //adjust group control transform
                var groupControlPos = groupControlComp.transform.localPosition;
                groupControlPos.z = 0;
                groupControlComp.transform.localPosition = groupControlPos;
            }

            //try to find details button and add an event listener
            if (listItem.Right != null)
            {
                // The details button gets the detail type the provider chooses. Its handler is
                // assigned with =, so a reused row drops the handler from its previous position.
                var actionButton = listItem.Right.GetComponent<ListItemDetails>();

                if (actionButton != null)
                {
                    var type = searchProvider.GetItemDetailType(searchItem, Tab);
                    actionButton.CurrentType = type;

                    //update button borders if there is button at right side the item
                    listItem.UpdateBorders();
                    actionButton.OnDetailClick = button =>
                    {
                        OnItemDetailButtonClick(section, index);
                    };
                }
            }

            // Assigned rather than added, so a pooled row reports only its current section and
            // index; the lambda captures both and reads Tab again at click time.
            listItemObj.GetComponent<Button>().OnButtonClick = button =>
            {
                OnItemClick(section, index);
            };

            listItem.Text = searchItem.displayName;
            listItem.Comment = searchItem.comment;

            //let the search provider to set up custom icon
            var customIcon = searchProvider.GetCustomIcon(searchItem);
            // An icon from the provider replaces any left control; otherwise the item's own image
            // texture drives the left icon. iconComponent is only found on the custom-icon path,
            // so icon colour tags apply only there.
            Sprite iconComponent = null;
            if (customIcon == null)
            {
                //attempt to find whether item has icon
                var iconTexture = searchItem.itemImage;
                var currentIconComponent = listItem.Left as Sprite;

                //destroy previous left control if needed
                if (listItem.Left != null)
                {
                    //destroy it if there is no texture or current left control is not a sprite
                    if (iconTexture == null || listItem.Left.GetType() != typeof(Sprite))
                    {
                        // Destroy only takes effect later in the frame, so the old control is
                        // unparented first to drop it from the row at once. The check is on the
                        // exact type, so a Sprite subclass is also replaced.
                        listItem.Left.transform.parent = null;
                        GameObject.Destroy(listItem.Left.gameObject);
                        
                        currentIconComponent = null;

                        //if there is no icon at all, we should break
                        if (iconTexture == null)
                        {
                            listItem.Left = null;
                        }
                    }
                }

                //set icon texture if exists
                if (iconTexture != null)
                {
                    //if sprite component does not exist, instantiate it
                    if (currentIconComponent == null)
                    {
                        // Builds a new icon from the provider's prefab. The Sprite may sit on the
                        // root or on a child, while Left is set to the root's Control.
                        var searchIconPrefabPath = searchProvider.GetItemIconPrefabPath(tabIndex, section, index);
                        var listIconObj = GameObject.Instantiate(Resources.Load<GameObject>(searchIconPrefabPath));
                        currentIconComponent = listIconObj.GetComponent<Sprite>() ?? listIconObj.GetComponentInChildren<Sprite>();
                        listItem.Left = listIconObj.GetComponent<Control>();
                    }

                    //set icon texture
                    if (currentIconComponent != null)
                    {
                        currentIconComponent.SetTexture(iconTexture);
                    }
                }

            }
            else
            {
                //destroy previous left control
                if (listItem.Left != null)
                {
                    // Same unparent-then-destroy step as above before the custom icon takes the
                    // left slot; the later 'Icon' lookup finds a sprite nested inside a custom
                    // background.
                    listItem.Left.transform.parent = null;
                    GameObject.Destroy(listItem.Left.gameObject);
                }

                listItem.Left = customIcon;

                //in case it has custom background, try to find its sprite object
                iconComponent = customIcon.GetChild<Sprite>("Icon", false);
            }


            //adjust transform
            if (listItem.Left != null)
            {
                // Zeroing z keeps the left control in the row's plane, whichever path created it.
                var leftControlTransform = listItem.Left.transform.localPosition;
                leftControlTransform.z = 0;
                listItem.Left.transform.localPosition = leftControlTransform;
            }

            //color tags and style element
            var colorTags = searchProvider.GetColorTags(searchItem, Tab);
            // The provider's colour tags override the row's own tags only where they are non-null.
            listItem.TextColorTag = colorTags.TitleColorTag ?? listItem.TextColorTag;
            listItem.CommentColorTag = colorTags.CommentColorTag ?? listItem.CommentColorTag;

            if (iconComponent != null)
            {
                iconComponent.colorTag = colorTags.IconColorTag ?? iconComponent.colorTag;
            }

            UIUtils.ChangeStyleRecursively(listItemObj.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);


            // Mouse input on the row follows the item's accessibility flag.
            listItem.MouseControl = searchItem.isAccessible;
            // Example: section 0 holds three items and section 1 is untitled (header space 0 with
            // the default provider). Items 0 and 1 get separators. Item 2 is last in its section,
            // but 0 < 1 and section 1 has no header, so it gets one too. The last item of the last
            // section never does.
            listItem.HasSeparator = 
                !IsLastItemInSection(section, index) || //if it is not the last item on this section, draw separator
                (section < Tab.NumSections - 1 && GetHeaderSpace(section + 1) == 0); //if it is the last item on the section (but not last section) and no header on next section - draw separator 

            return listItem;
        }

        public override float GetItemSpace(int sectionIndex, int itemIndex)
        {
            return searchProvider.GetItemSpace(Tab[sectionIndex][itemIndex], Tab);
        }

        public override void OnItemClick(int section, int index)
        {
            // Clicks are ignored while the view is closing or switching tabs, so a row from the
            // outgoing tab cannot act.
            if (searchView.IsClosing || searchView.IsSwitchingTabs)
            {
                return;
            }

            if (searchProvider.GetPlayClickOnItemAudio(tabIndex, section, index))
            {
                Audio.PlayClick();
            }

            var searchItem = Tab[section][index];

            // An item that is not selectable but has children opens the way a details click does;
            // every other item is handed to the provider to select.
            if (searchProvider.ShouldOpenGroup(searchItem))
            {
                OnItemDetailButtonClick(section, index);
            }
            else
            {
                searchProvider.SelectItem(searchItem);
            }
        }

        public void OnItemDetailButtonClick(int section, int index)
        {
            if (searchView.IsClosing || searchView.IsSwitchingTabs)
            {
                return;
            }

            if (searchProvider.GetPlayClickOnGroupAudio(tabIndex, section, index))
            {
                Audio.PlayClick();
            }

            var searchItem = Tab[section][index];
            // An item without children does nothing here; otherwise its group opens on the
            // SearchView as a new tab.
            var itemGroup = searchItem.Children;

            if (itemGroup != null)
            {
                searchView.OpenTab(itemGroup, true);
            }
        }
    }
}
