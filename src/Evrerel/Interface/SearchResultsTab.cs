/*
 * Maintains the searchable results tab. Local matches from the provider's FilterItems go in a
 * first untitled section, and a second untitled section holds one status row: find more, nothing
 * found or no more. Setting SearchText filters again, and FindMore starts an external search. Its
 * Found event appends new items to the results, records them for later Items enumerations and adds
 * them to SearchIndex. Each rebuild raises Loaded so views reset their rows.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Evrerel.Interface
{
    public class SearchResultsTab : SearchTab
    {
        private IExternalSearchSource _externalSearchSource;
        private string _searchText;
        private List<SearchItem> _results;
        private SearchSection _resultsSection;
        private SearchSection _findMoreSection;
        private ISearchProvider _searchProvider;
        private HashSet<SearchItem> _previousExternalResults;

        public SearchResultsTab(ISearchProvider searchProvider)
            : base("SEARCH", true)
        {
            _results = new List<SearchItem>();
            _searchProvider = searchProvider;
            // Section order matters: index 0 holds the results and index 1 holds the status row.
            _resultsSection = AddSection();
            _findMoreSection = AddSection();
            _previousExternalResults = new HashSet<SearchItem>();
        }

        public IExternalSearchSource ExternalSearchSource
        {
            get
            {
                return _externalSearchSource;
            }
            // Moves the Found subscription from the old source to the new one, so only the current
            // source can update this tab.
            set
            {
                if (ExternalSearchSource != null)
                {
                    ExternalSearchSource.Found -= OnFoundExternal;
                }

                _externalSearchSource = value;

                if (ExternalSearchSource != null)
                {
                    ExternalSearchSource.Found += OnFoundExternal;
                }
            }
        }

        public SearchItem FindMoreItem { get; set; }

        public SearchItem NoMoreItem { get; set; }

        public SearchItem NothingFoundItem { get; set; }

        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                // Unchanged text skips filtering; otherwise any external search for the old text
                // is stopped before filtering for the new one.
                if (value == SearchText)
                {
                    return;
                }

                if (ExternalSearchSource != null)
                {
                    ExternalSearchSource.StopSearching();
                }

                // Filtering runs before the field is stored, so SearchText still holds the
                // previous value during UpdateResults.
                UpdateResults(value);
                _searchText = value;
            }
        }

        public IEnumerable<SearchItem> PreviousExternalResults
        {
            get { return _previousExternalResults; }
        }

        public void FindMore()
        {
            if (ExternalSearchSource != null && SearchText != null)
            {
                Debug.LogFormat("Searching for {0}", SearchText);
                ExternalSearchSource.StartSearching(SearchText);
            }
        }

        public void UpdateResults()
        {
            if (SearchText != null)
            {
                UpdateResults(SearchText);
            }
        }

        public void UpdateResults(string str)
        {
            // Passed by ref so an override may fill or replace the list; the results section is
            // then rebuilt from it.
            _searchProvider.FilterItems(str, ref _results);
            _resultsSection.Clear();
            _resultsSection.AddItems(_results);

            _findMoreSection.Clear();

            // Example: with no external source, FindMoreItem set and zero matches, the
            // NothingFoundItem row shows if it is set, and otherwise the FindMoreItem row. With an
            // external source, the find-more row wins even when nothing matched.
            if (ExternalSearchSource != null && FindMoreItem != null)
            {
                _findMoreSection.AddItem(FindMoreItem);
            }
            else if (_results.Count == 0 && NothingFoundItem != null)
            {
                _findMoreSection.AddItem(NothingFoundItem);
            }
            else if (FindMoreItem != null)
            {
                _findMoreSection.AddItem(FindMoreItem);
            }

            OnLoaded();
        }

        private void OnFoundExternal(IEnumerable<SearchItem> results)
        {
            _findMoreSection.Clear();
            bool foundNew = false;

            if (results != null && results.Any())
            {
                foreach (var item in results)
                {
                    // Items already in the current results are skipped, so a repeated external hit
                    // is not listed twice.
                    if (!_results.Contains(item))
                    {
                        _results.Add(item);
                        _resultsSection.AddItem(item);
                        _previousExternalResults.Add(item);
                        SearchIndex.Instance.AddItem(item);
                        foundNew = true;
                    }
                }
            }

            // Find more stays on offer while a batch brought something new; otherwise the no-more
            // row replaces it.
            _findMoreSection.AddItem(foundNew ? FindMoreItem : NoMoreItem);
            OnLoaded();
        }
    }
}
