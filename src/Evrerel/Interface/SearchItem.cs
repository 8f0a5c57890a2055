/*
 * Holds what the search shows and matches for one entry: display name, search texts, image, flags
 * deciding whether it can be indexed, and an optional nested SearchTab of child items.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// Modal window item for the search.
	/// Equals checks if these are the same item (==)
	/// </summary>
	public class SearchItem
	{
		private SearchTab _children;
		
		public virtual int Priority { get; set; }

		public virtual string name { get; set; }

		public virtual string displayName { get; set; }

		public virtual string original { get; set; }

		public virtual string comment { get; set; }

		public virtual IList<string> searchTexts { get; set; }

		public virtual Texture itemImage { get; set; }

		public virtual bool isAccessible { get; set; }

		public virtual bool isSelectable { get; set; }
		
		public virtual bool isSearchable { get; set; }
		/// <summary>
		/// Custom object that you can pass along.
		/// </summary>
		public virtual object optionalParam { get; set; }

		public SearchTab Children
		{
			get { return _children; }
		}

		public bool HasChildren
		{
			get { return !(_children == null); }
		}

		/// <summary>
		/// Replaces any earlier child tab and links it back to parent through its Parent property.
		/// </summary>
		public SearchTab AddChildren(SearchTab children, SearchTab parent)
		{
			_children = children;
			_children.Parent = parent;
			return _children;
		}

		/// <summary>
		/// Yields this item, then the direct items of Children; grandchildren are not visited.
		/// </summary>
		public IEnumerable<SearchItem> ThisAndChildren
		{
			get
			{
				yield return this;
				if (Children != null)
				{
					foreach (var item in Children.Items)
					{
						yield return item;
					}
				}
			}
		}
	}

}
