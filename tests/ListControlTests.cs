// ListControl's rules, through a SearchList on a tab of more rows than fit on the screen.
using System;
using System.Linq;
using Evrerel.Interface;
using UnityEngine;
using Xunit;

public class ListControlTests : IDisposable
{
	private class Provider : SearchProvider
	{
		public Provider(SearchTab tab)
		{
			Tabs.Add(tab);
		}
	}

	private readonly SearchTab tab = new SearchTab("Stars");
	private readonly SearchList list;

	public ListControlTests()
	{
		EngineHost.Reset();
		Fill("Star");
		list = new GameObject("List").AddComponent<SearchList>();
		list.Anchor = new[] { Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE };
		list.MouseControl = true;
		list.searchProvider = new Provider(tab);
		list.Tab = tab;
		Frame();
	}

	public void Dispose()
	{
		EngineHost.Reset();
	}

	private void Fill(string name)
	{
		tab.Clear();
		SearchSection section = tab.AddSection();
		for (int i = 0; i < 100; i++)
		{
			section.AddItem(new SearchItem { name = name + " " + i, displayName = name + " " + i, isAccessible = true });
		}
	}

	// A frame as the main screen runs it: touches handed to the controls, then the layout.
	private void Frame()
	{
		EngineHost.Step();
		MouseManager.Update();
		list.Layout(null);
	}

	private float RowHeight
	{
		get { return 48 * list.PixelScale; }
	}

	// The rows on screen, top to bottom.
	private string[] Rows()
	{
		return list.GetComponentsInChildren<ListItem>()
			.OrderByDescending(row => row.transform.position.y)
			.Select(row => row.GetChild<SpriteText>("Text").Text).ToArray();
	}

	private string[] Names(string name, int first)
	{
		int count = (int)Math.Ceiling(Screen.height / RowHeight);
		return Enumerable.Range(first, count).Select(i => name + " " + i).ToArray();
	}

	[Fact]
	public void CreatesOnlyTheRowsInTheView()
	{
		Assert.Equal(Names("Star", 0), Rows());
	}

	[Fact]
	public void ADragHandsTheRowsThatLeaveBackToTheList()
	{
		ListItem[] before = list.GetComponentsInChildren<ListItem>();
		float x = Screen.width / 2f, y = Screen.height / 2f;
		EngineHost.TouchDown(x, y);
		for (int i = 1; i <= 10; i++)
		{
			EngineHost.TouchMove(x, y + i * RowHeight / 2);
		}
		EngineHost.TouchMove(x, y + 5 * RowHeight);
		EngineHost.TouchUp(x, y + 5 * RowHeight);
		for (int i = 0; i < 60; i++)
		{
			Frame();
		}

		Assert.Equal(Names("Star", 5), Rows());
		// SearchList keeps the rows WillItemDestroy hands it and shows the new items on them.
		Assert.Subset(before.ToHashSet(), list.GetComponentsInChildren<ListItem>().ToHashSet());
	}

	[Fact]
	public void ResetContentAsksForEveryRowAgain()
	{
		Fill("Planet");
		Frame();
		Assert.Equal(Names("Star", 0), Rows());

		list.ResetContent();
		Frame();

		Assert.Equal(Names("Planet", 0), Rows());
	}

	[Fact]
	public void ScrollToItemPutsTheItemAtTheTop()
	{
		list.ScrollToItem(0, 30);
		Frame();

		Assert.Equal(Names("Star", 30), Rows());
	}
}
