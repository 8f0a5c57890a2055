/*
 * Plain containers for a menu: a list holds named sections, and a section holds menu items. Both
 * keep the caller's list itself rather than a copy, so entries added to it later show up in the
 * counts and indexers. Indexing outside the list throws.
 */
using System.Collections;
using System.Collections.Generic;

namespace Evrerel.Interface.Menu
{
	public class SectionDescription
	{
		private readonly List<IMenuItem> _items;

		public SectionDescription(string name, List<IMenuItem> items)
		{
			Name = name;

			_items = items;
		}

		public string Name { get; private set; }
		public int ItemsCount { get { return _items.Count; } }
		public List<IMenuItem> Items { get{ return _items;} }

		public IMenuItem this[int index]
		{
			get { return _items[index];  }
		}
	}

	public class ListDescription
	{
		private List<SectionDescription> _sections;

		public ListDescription(string name, List<SectionDescription> list)
		{
			Name = name;
			_sections = list;
		}

		public string Name { get; private set; }
		public int SectionsCount { get { return _sections.Count; } }

		public SectionDescription this[int index]
		{
			get { return _sections[index];  }
		}

		public IEnumerable<SectionDescription> Sections
		{
			get { return _sections; }
		}
	}
}
