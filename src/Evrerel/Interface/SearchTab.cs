/*
 * Groups search sections under a title and tracks whether its content has loaded. Load calls
 * LoadImpl until it reports success. The Loaded event is raised whenever HasLoaded changes, or
 * when a subclass calls OnLoaded after rebuilding its sections. A tab with no Parent counts as
 * root.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evrerel.Interface
{
    public class SearchTab
    {
        private bool _hasLoaded;
        private List<SearchSection> _sections;
        
        public event Action Loaded;

        public SearchTab(string title, bool isSearchable = false)
        {
            Title = title;
            IsSearchable = isSearchable;
            _sections = new List<SearchSection>();
        }

        public string Title { get; private set; }

        public bool IsSearchable { get; private set; }

        public SearchTab Parent { get; set; }

        public bool HasLoaded
        {
            get
            {
                return _hasLoaded;
            }
            protected set
            {
                // Loaded fires only on an actual change, so setting the same value twice notifies
                // once.
                if (_hasLoaded != value)
                {
                    _hasLoaded = value;
                    OnLoaded();
                }
            }
        }

        public bool IsRoot
        {
            get { return Parent == null; }
        }

        public int NumSections
        {
            get
            {
                return _sections.Count;
            }
        }

        public IEnumerable<SearchItem> Items
        {
            get
            {
                return _sections.SelectMany(section => section.Items);
            }
        }

        public SearchSection this[int index]
        {
            get
            {
                return _sections[index];
            }
        }

        public SearchSection AddSection(string name = null)
        {
            // A missing name becomes an empty title, which the default provider gives no header
            // space.
            var section = new SearchSection(name ?? string.Empty);
            _sections.Add(section);
            return section;
        }

        public void Clear()
        {
            _sections.Clear();
        }

        public void Load()
        {
            // A false result from LoadImpl leaves HasLoaded false, so the next Load call tries
            // again; once it is true, Load does nothing.
            if (!HasLoaded)
            {
                HasLoaded = LoadImpl();
            }
        }

        protected void OnLoaded()
        {
            if (Loaded != null)
            {
                Loaded();
            }
        }

        protected virtual bool LoadImpl()
        {
            return true;
        }
    }
}
