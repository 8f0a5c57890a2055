// The search panel driven by a caller with its own provider, and the search index's queries.
using System;
using System.Collections.Generic;
using System.Linq;
using Evrerel;
using Evrerel.Interface;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds the app's scene again, opens the search panel over a new Provider and ends in
/// Dispose, which closes the panels, runs a frame and resets the engine host.
/// </summary>
public class SearchTests : IDisposable
{
	// An outside search whose answer comes later, when the test gives it.
	private class Source : IExternalSearchSource
	{
		/// <summary>
		/// Raised only by Answer, which a test calls to hand over the outside results after a
		/// find-more tap has started a search.
		/// </summary>
		public event Action<IEnumerable<SearchItem>> Found;
		public bool IsSearching { get; private set; }

		/// <summary>
		/// The text is ignored: this only marks the source busy, so no results arrive until the
		/// test calls Answer.
		/// </summary>
		public void StartSearching(string searchText)
		{
			IsSearching = true;
		}

		public void StopSearching()
		{
			IsSearching = false;
		}

		public void Answer(params SearchItem[] items)
		{
			// IsSearching is cleared before Found is raised, so a handler that reads it already
			// sees the search as over.
			IsSearching = false;
			Found(items);
		}
	}

	/// <summary>
	/// Its constructor builds two tabs: "Stars", whose Lyra and Orion items each open a child tab,
	/// and "Planets" with one named section.
	/// </summary>
	private class Provider : SearchProvider
	{
		public SearchItem Selected;

		public Provider()
		{
			// The indexers run tab, section, item: stars[0][2] is Lyra, the third item of the
			// first section.
			SearchTab stars = Tab("Stars", true, Item("Sirius"), Item("Vega"), Item("Lyra"), Item("Orion"));
			// Lyra cannot be selected, so a tap on its row opens its child tab; Orion stays
			// selectable and is opened through its group button instead.
			stars[0][2].isSelectable = false;
			// Lyra's child tab holds a second Vega, so the same name can sit under two tabs.
			stars[0][2].AddChildren(Tab("Lyra", false, Item("Vega"), Item("Sheliak")), stars);
			stars[0][3].AddChildren(Tab("Orion", false, Item("Rigel")), stars);
			Tabs.Add(stars);
			Tabs.Add(new SearchTab("Planets", true));
			Tabs[1].AddSection("Inner").AddItems(new[] { Item("Mars"), Item("Venus") });
			// Only Mars gets an image, and the first test expects a Sprite at the left of its row
			// alone.
			Tabs[1][0][0].itemImage = new Texture2D(1, 1);
			// These three rows are the ones the results show beside the hits: find-more after
			// them, no-more, and nothing-found when there are none.
			SearchResults.FindMoreItem = Item("Find more");
			SearchResults.NoMoreItem = Item("No more");
			SearchResults.NothingFoundItem = Item("Nothing found");
		}

		public static SearchItem Item(string name)
		{
			// Every flag is set and searchTexts starts as an empty list, so a test can add search
			// texts to an item, as the index tests do.
			return new SearchItem { name = name, displayName = name, isAccessible = true, isSelectable = true, isSearchable = true, searchTexts = new List<string>() };
		}

		private static SearchTab Tab(string title, bool searchable, params SearchItem[] items)
		{
			SearchTab tab = new SearchTab(title, searchable);
			tab.AddSection().AddItems(items);
			return tab;
		}

		public override ListItemDetails.ItemDetailsType GetItemDetailType(SearchItem searchItem, SearchTab searchTab)
		{
			// Only an item with children gets the Group details type, which gives its row the
			// Right/Group button the group test taps.
			return searchItem.HasChildren ? ListItemDetails.ItemDetailsType.Group : ListItemDetails.ItemDetailsType.None;
		}

		public override void FilterItems(string filterString, ref List<SearchItem> result)
		{
			// The list is cleared first, so the caller's list holds only this call's hits.
			result.Clear();
			// Each name is lower-cased and checked for filterString as given; "si" matches only
			// Sirius, since no other name holds those two letters together.
			result.AddRange(Items.Where(item => item.name.ToLowerInvariant().Contains(filterString)));
		}

		public override bool SelectItem(SearchItem item)
		{
			if (item == SearchResults.FindMoreItem)
			{
				// The rows are made again so that find-more shows its wait wheel.
				SearchResults.FindMore();
				SearchResults.UpdateResults();
			}
			// Every item that reaches selection is recorded before the base call, so a test can
			// tell whether a tap selected anything at all.
			Selected = item;
			return base.SelectItem(item);
		}
	}

	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets a fresh provider and its tabs.
	/// </summary>
	private readonly Provider provider = new Provider();
	private readonly PanelManager panels;
	private SearchView view;

	public SearchTests()
	{
		// The caller is the app's scene, as the start builds it.
		AppProcess.Launch();
		panels = GameObject.Find("PanelManager").GetComponent<PanelManager>();
		Dispatcher.EnsureDispatcher();

		panels.RegisterPanel<SearchView>("Search/SearchView");
		view = panels.GetPanel<SearchView>();
		// The provider is set before Open so the panel's first build already uses it; the second
		// of frames afterwards lets the opening finish before any rows are read.
		view.SearchProvider = provider;
		panels.Open<SearchView>();
		EngineHost.Run(1);
	}

	public void Dispose()
	{
		// Closing unsubscribes the panel from the back key.
		panels.CloseAll();
		EngineHost.Run(1);
		EngineHost.Reset();
	}

	private T Find<T>(string path) where T : Component
	{
		// The path is relative to the panel, so the same paths work after the panel is made again.
		return view.transform.Find(path).GetComponent<T>();
	}

	// The rows on screen, top to bottom.
	private string[] Rows()
	{
		// Each row's text comes from its Text child, ordered by height on screen rather than by
		// its place among the children.
		return view.CurrentList.GetComponentsInChildren<ListItem>()
			.OrderByDescending(row => row.transform.position.y)
			.Select(row => row.GetChild<SpriteText>("Text").Text).ToArray();
	}

	private ListItem Row(string text)
	{
		// Single throws when no row or more than one row shows the text, so each use also checks
		// that the text is on screen just once.
		return view.CurrentList.GetComponentsInChildren<ListItem>().Single(row => row.GetChild<SpriteText>("Text").Text == text);
	}

	private void Tap(Control control)
	{
		Vector2 point = Ui.At(control);
		EngineHost.TouchDown(point.x, point.y);
		EngineHost.TouchUp(point.x, point.y);
		// A second of frames after the release lets any slide between pages finish before the test
		// looks.
		EngineHost.Run(1);
	}

	private void Type(string text)
	{
		// The field's text is set directly, and half a second passes for the filtered rows to
		// show.
		Find<EditText>("CurrentTab/EditBar/SearchBar/EditField").SetText(text);
		EngineHost.Run(0.5f);
	}

	private void Back()
	{
		EngineHost.KeyDown(KeyCode.Escape);
		EngineHost.KeyUp(KeyCode.Escape);
		EngineHost.Run(1);
	}

	[Fact]
	public void OpensWithATabPerProviderTabAndATapSwitchesTheList()
	{
		Assert.Equal(2, Find<TabControl>("TabBar").elements.Count);
		Assert.Equal(new[] { "Sirius", "Vega", "Lyra", "Orion" }, Rows());

		// The second check box is the Planets tab.
		Tap(Find<CheckBox>("TabBar/Check Box 1"));

		Assert.Equal(new[] { "Mars", "Venus" }, Rows());
		Assert.True(Find<CheckBox>("TabBar/Check Box 1").GetOn());
		Assert.Contains("Inner", view.CurrentList.GetComponentsInChildren<SpriteText>().Select(text => text.Text));
		Assert.IsType<Sprite>(Row("Mars").Left);
	}

	[Fact]
	public void APanelMadeAgainBuildsItsRowsAfterTheOldOnesRowsWereParked()
	{
		// The switch parks the four star rows; two of them are still parked when the panel goes.
		Tap(Find<CheckBox>("TabBar/Check Box 1"));
		// Destroy takes effect at the end of a frame, so a tenth of a second runs before the
		// manager is asked for the panel again.
		UnityEngine.Object.Destroy(view.gameObject);
		EngineHost.Run(0.1f);

		// The manager hands out a new panel here, which has to be given the provider again before
		// it opens.
		view = panels.GetPanel<SearchView>();
		view.SearchProvider = provider;
		panels.Open<SearchView>();
		EngineHost.Run(1);
		Assert.Equal(new[] { "Sirius", "Vega", "Lyra", "Orion" }, Rows());
	}

	[Fact]
	public void AGroupRowOrItsDetailsButtonOpensTheGroupAndBackReturns()
	{
		// Half way through the slide the group's view stands half a screen in.
		Vector2 point = Ui.At(Row("Lyra"));
		EngineHost.TouchDown(point.x, point.y);
		EngineHost.TouchUp(point.x, point.y);
		// Only 0.15 seconds run here, so the next tab is caught in mid-slide, within 120 pixels of
		// the screen's right edge.
		EngineHost.Run(0.15f);
		Assert.InRange(Ui.At(Find<SearchTabView>("NextTab")).x, Screen.width - 120, Screen.width + 120);
		EngineHost.Run(1);
		Assert.Equal(new[] { "Vega", "Sheliak" }, Rows());
		Assert.Equal("Lyra", Find<SpriteText>("CurrentTab/NavigationBar/Title").Text);

		Tap(Find<Button>("CurrentTab/NavigationBar/BackButton"));
		Assert.Equal(new[] { "Sirius", "Vega", "Lyra", "Orion" }, Rows());

		// Orion's details button opens its child tab without the row being selected.
		Tap(Row("Orion").GetChild<Button>("Right/Group"));
		Assert.Equal(new[] { "Rigel" }, Rows());
		// Neither opening went through SelectItem, so nothing has been recorded.
		Assert.Null(provider.Selected);
	}

	[Fact]
	public void TypingShowsTheFilteredItemsThenFindMoreAndNothingFound()
	{
		Source source = new Source();
		// With an outside source set, the filtered list ends in the find-more row.
		provider.SearchResults.ExternalSearchSource = source;

		Type("si");
		Assert.Equal(new[] { "Sirius", "Find more" }, Rows());
		// The tab bar is hidden while a filter is shown.
		Assert.False(Find<TabControl>("TabBar").gameObject.activeSelf);

		Tap(Row("Find more"));
		// SelectItem called FindMore and rebuilt the rows, so the find-more row now shows a wait
		// wheel at its left.
		Assert.IsType<SimpleWaitWheel>(Row("Find more").Left);
		// The answer is put after the filtered hits and before the find-more row.
		source.Answer(Provider.Item("Sirius B"));
		EngineHost.Run(0.5f);
		Assert.Equal(new[] { "Sirius", "Sirius B", "Find more" }, Rows());

		// With no source and no hits, the nothing-found row stands alone.
		provider.SearchResults.ExternalSearchSource = null;
		Type("xyz");
		Assert.Equal(new[] { "Nothing found" }, Rows());

		// An empty filter brings back the current tab's own rows.
		Type("");
		Assert.Equal(new[] { "Sirius", "Vega", "Lyra", "Orion" }, Rows());
	}

	[Fact]
	public void TheBackKeyGoesBackAPageThenClosesThePanel()
	{
		// Opening a group first gives the first Back a page to return from.
		Tap(Row("Lyra"));

		Back();
		Assert.Equal(new[] { "Sirius", "Vega", "Lyra", "Orion" }, Rows());
		Assert.True(view.IsOpened);

		Back();
		Assert.True(view.IsClosed);
	}

	// Indexes one item as a frame of the panel does; each query indexes the rest first.
	private static SearchIndex Index(params SearchItem[] items)
	{
		SearchIndex index = new SearchIndex();
		foreach (SearchItem item in items)
		{
			index.AddItem(item);
		}
		index.UpdateIndex(1);
		return index;
	}

	[Fact]
	public void TheIndexFindsExactSubstringsNameHitsFirstAndWordStartsBeforeInnerHits()
	{
		// Mars holds no "ab" anywhere, so it is left out of found.
		SearchItem inner = Provider.Item("Baab"), start = Provider.Item("Abc"), text = Provider.Item("Vega");
		text.searchTexts.Add("ab");
		SearchIndex index = Index(inner, text, start, Provider.Item("Mars"));
		List<SearchItem> found = new List<SearchItem>();

		// The query is upper-case, yet it finds "Abc", "Baab" and Vega's text "ab", so the match
		// ignores case.
		index.FindExactSubsting("AB", ref found);

		// A name at a word's start scores 10000, inside a word 1000, a search text 100 times less.
		Assert.Equal(new[] { start, inner, text }, found);
	}

	[Fact]
	public void TheIndexFindsTheLongestSharedSubstringForOneWordAndForMany()
	{
		SearchItem sirius = Provider.Item("Sirius"), vega = Provider.Item("Vega"), rigel = Provider.Item("Rigel");
		SearchIndex index = Index(sirius, vega, rigel);
		List<SearchItem> found = new List<SearchItem>();

		index.FindMaxSubstring("veg", ref found);
		Assert.Equal(vega, found[0]);

		// Sirius shares five letters with "siriu" and Rigel only three with "rig", and only Sirius
		// is returned.
		index.FindMaxSubstring(new[] { "rig", "siriu" }, ref found);
		Assert.Equal(new[] { sirius }, found);
	}

	[Fact]
	public void TheIndexRanksByEditDistance()
	{
		SearchItem cat = Provider.Item("cat"), car = Provider.Item("car"), dog = Provider.Item("dog");
		SearchIndex index = Index(cat, dog, car);
		List<SearchItem> found = new List<SearchItem>();

		Assert.Equal(0, index.FindMinDiff("car", ref found));
		// An exact match comes first, at a distance of 0; cat, one letter away, comes next.
		Assert.Equal(car, found[0]);
		Assert.Equal(cat, found[1]);

		// The costs are weighted: one changed letter is one substitution, 5. The last letter counts.
		Assert.Equal(5, index.FindMinDiff("cax", ref found));
	}

	[Fact]
	public void TheIndexSkipsOnlyTheSubtreeThatCannotMatch()
	{
		// The branch of "neptune" is pruned; "nix", its sibling under "n", is still looked at.
		SearchItem io = Provider.Item("Io"), nix = Provider.Item("Nix");
		SearchIndex index = Index(io, Provider.Item("Neptune"), nix);
		List<SearchItem> found = new List<SearchItem>();

		// Nix becomes "ix" without its first letter, and the best distance found is 4, below the 5
		// that Io's one substitution would cost.
		Assert.Equal(4, index.FindMinDiff("ix", ref found));
		Assert.Equal(nix, found[0]);
	}
}
