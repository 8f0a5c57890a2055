/*
 * Default ISearchProvider: it supplies fixed prefab paths, row and header spacing and click-audio
 * flags to SearchList. It also owns the tabs and a SearchResultsTab that is wired back to itself.
 * Most members are virtual. In this base, filtering yields nothing and colour tags and detail
 * types are empty, so subclasses supply the real search behaviour.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Evrerel.Interface
{
    public class SearchProvider : ISearchProvider
    {
        public SearchResultsTab SearchResults {get; private set;}

        protected List<SearchTab> Tabs { get; set; }

        public SearchProvider()
        {
            Tabs = new List<SearchTab>();
            SearchResults = new SearchResultsTab(this);
        }

        public virtual bool SelectItem(SearchItem item)
        {
            // Reports success only for accessible items; the base does nothing else with the
            // selection.
            return item.isAccessible;
        }

        public bool ShouldOpenGroup(SearchItem item)
        {
            // A group opens when it has children and cannot itself be selected; a selectable item
            // with children is selected instead.
            return !item.isSelectable && item.HasChildren;
        }

        public virtual SearchColorTags GetColorTags(SearchItem searchItem, SearchTab searchTab)
        {
            return SearchColorTags.Empty;
        }

        public virtual string GetItemCacheId(int tabIndex, int section, int index)
        {
            // Rows built from the same prefab are interchangeable.
            return GetItemPrefabPath(tabIndex, section, index);
        }

        public virtual string GetItemPrefabPath(int tabIndex, int section, int index)
        {
            return "Prefabs/Interface/ListItem";
        }

        public string GetItemIconPrefabPath(int tabIndex, int section, int index)
        {
            return "Prefabs/Interface/Search/Icon";
        }

        public virtual Control GetCustomIcon(SearchItem searchItem)
        {
            //spinner for search results update
            if (searchItem == SearchResults.FindMoreItem &&
                SearchResults.ExternalSearchSource != null &&
                SearchResults.ExternalSearchSource.IsSearching)
            {
                var spinnerPrefab = Resources.Load<GameObject>("Prefabs/Interface/WaitWheel");
                return GameObject.Instantiate(spinnerPrefab).GetComponent<Control>();
            }

            return null;
        }

        public string GetItemGroupControlPrefabPath(int tabIndex, int section, int index)
        {
            return "Prefabs/Interface/ListItemDetails";
        }

        public virtual ListItemDetails.ItemDetailsType GetItemDetailType(SearchItem searchItem, SearchTab searchTab)
        {
            return ListItemDetails.ItemDetailsType.None;
        }

        public float GetSectionSpace(SearchSection searchSection, SearchTab searchTab)
        {
            // An untitled section gets no header space; SearchList reads this zero to draw a
            // separator under the previous section's last row.
            return string.IsNullOrEmpty(searchSection.Title) ? 0 : 20;
        }

        public virtual float GetItemSpace(SearchItem searchItem, SearchTab searchTab)
        {
            return 48;
        }

        public string PanelShadowPrefabPath
        {
            get
            {
                return "Prefabs/Interface/PanelShadow";
            }
        }

        public string SectionHeaderPrefabPath
        {
            get
            {
                return "Prefabs/Interface/Header";
            }
        }

        public int NumTabs
        {
            get { return Tabs.Count; }
        }

        public SearchTab GetTab(int tabIndex)
        {
            return Tabs[tabIndex];
        }

        public virtual IEnumerable<SearchItem> Items
        {
            get
            {
                // Every read loads each tab first; Load does nothing for tabs already loaded.
                foreach (var tab in Tabs)
                {
                    tab.Load();
                }
                // Flattens each tab's items, nested children included, and appends earlier
                // external results so they remain searchable.
                return Tabs.SelectMany(tab => tab.Items).Concat(SearchResults.PreviousExternalResults);
            }
        }

        public virtual void AddToSearchableItems(SearchItem item)
        {
        }

        public virtual void FilterItems(string filterString, ref List<SearchItem> result)
        {
            // The base leaves the result empty, so without an override the results tab shows no
            // local matches.
            result.Clear();
        }

        public virtual bool GetPlayClickOnItemAudio(int tabIndex, int section, int index)
        {
            return true;
        }

        public virtual bool GetPlayClickOnGroupAudio(int tabIndex, int section, int index)
        {
            return true;
        }
    }
}
