/*
 * Search source that reports results asynchronously through the Found event.
 */
using System;
using System.Collections.Generic;

namespace Evrerel.Interface {

    public interface IExternalSearchSource {
        event Action<IEnumerable<SearchItem>> Found;

        bool IsSearching { get; }

        void StartSearching(string searchText);
        void StopSearching();
    }

}
