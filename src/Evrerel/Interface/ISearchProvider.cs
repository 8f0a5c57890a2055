/*
 * Supplies the data and look of a tabbed search panel. The panel reads tabs by index and asks the
 * provider for prefab paths, cache ids, spacing, color tags and click sounds per item or section.
 * It passes selections back through SelectItem and ShouldOpenGroup. Searchable items are
 * registered with AddToSearchableItems and narrowed by FilterItems.
 */
using System;
using System.Collections.Generic;

namespace Evrerel.Interface {

    public interface ISearchProvider {
        int NumTabs { get; }
        SearchTab GetTab(int tabIndex);

        bool SelectItem(SearchItem item);
        bool ShouldOpenGroup(SearchItem item);

        String PanelShadowPrefabPath { get; }
        String SectionHeaderPrefabPath { get; }
        SearchResultsTab SearchResults { get; }
        IEnumerable<SearchItem> Items { get; }

        SearchColorTags GetColorTags(SearchItem searchItem, SearchTab searchTab);
        /// <summary>
        /// Takes the same tab, section and index triple used by the prefab and audio lookups.
        /// </summary>
        string GetItemCacheId(int tabIndex, int section, int index);
        String GetItemPrefabPath(int tabIndex, int section, int index);
        String GetItemGroupControlPrefabPath(int tabIndex, int section, int index);
        ListItemDetails.ItemDetailsType GetItemDetailType(SearchItem searchEntry, SearchTab tab);
        String GetItemIconPrefabPath(int tabIndex, int section, int index);
        Control GetCustomIcon(SearchItem searchItem);
        float GetSectionSpace(SearchSection section, SearchTab tab);
        float GetItemSpace(SearchItem searchItem, SearchTab tab);
        bool GetPlayClickOnItemAudio(int tabIndex, int section, int index);
        bool GetPlayClickOnGroupAudio(int tabIndex, int section, int index);
        void AddToSearchableItems(SearchItem searchItem);
        /// <summary>
        /// The list is passed by ref, so an implementation may replace it; callers must read result
        /// after the call.
        /// </summary>
        void FilterItems(String filterString, ref List<SearchItem> result);
    }
}
