// SpriteText and the texts built on it, in the regular font: at 16 design units a character is
// 8 units wide and a line 19.2 high (48 and 57.6 pixels at the pixel scale of 3).
using System;
using System.Collections.Generic;
using Evrerel.Interface;
using UnityEngine;
using Xunit;
using Side = Evrerel.Interface.Control.anchor;

public class TextTests : IDisposable
{
	private readonly Ui.Root root = Ui.NewScreen();

	public void Dispose()
	{
		EngineHost.Reset();
	}

	private SpriteText NewText(string text, float width, float height, TruncateMode mode, bool multiline = false)
	{
		SpriteText label = Ui.Text<SpriteText>(root, "Label", width, height, 16);
		label.TruncateMode = mode;
		label.multiline = multiline;
		Ui.On(label);
		label.Text = text;
		Ui.Frames(1);
		return label;
	}

	[Fact]
	public void AMultilineTextWrapsToItsWidthAndTakesTheHeightItNeeds()
	{
		SpriteText label = Ui.Text<SpriteText>(root, "Label", 80, 0, 16);
		label.multiline = true;
		label.HasVerticalLimit = false;
		label.TruncateMode = TruncateMode.Dynamic;
		Ui.On(label);
		label.Text = "one two three four five";
		Ui.Frames(2);

		// Ten characters fit on a line of 80.
		Assert.Equal("one two \nthree four \nfive", label.DisplayString);
		Assert.Equal(3 * 19.2f, label.DesignSize.y, 3);
		Assert.Equal(3 * 19.2f * 3, label.get_size(false).y, 2);
	}

	[Theory]
	[InlineData(TruncateMode.Truncate)]
	[InlineData(TruncateMode.Dynamic)]
	public void ATextTooLongForItsWidthEndsInDots(TruncateMode mode)
	{
		SpriteText label = NewText("Andromeda galaxy", 80, 20, mode);

		Assert.Equal("Andromed...", label.DisplayString);
		Assert.Equal("Andromeda galaxy", label.Text);
	}

	// 16 characters fit in 80 at a size of 10 (5 units each); a smallest size of 12.5 stops the
	// shrinking at 13, the last whole step above it, where the text is cut.
	[Theory]
	[InlineData(0f, 10f, "Andromeda galaxy")]
	[InlineData(12.5f, 13f, "Andromeda ...")]
	public void AShrinkingTextLowersItsSizeUntilItFits(float minSize, float size, string shown)
	{
		SpriteText label = Ui.Text<SpriteText>(root, "Label", 80, 20, 16);
		label.TruncateMode = TruncateMode.Dynamic;
		label.ShouldResizeToFit = true;
		Ui.Set(label, "_minCharacterSize", minSize);
		Ui.On(label);
		label.Text = "Andromeda galaxy";
		Ui.Frames(2);

		Assert.Equal(size, label.RealCharacterSize);
		Assert.Equal(shown, label.DisplayString);
	}

	[Fact]
	public void AKeyBetweenPercentSignsIsLocalised()
	{
		SpriteText label = Ui.Text<SpriteText>(root, "Label", 200, 20, 16);
		label._text = "%%MISSION_TYPE_TAG_NAME%%";
		Ui.On(label);

		Assert.Equal("Mission type", label.Text);
	}

	[Fact]
	public void ATapOnALinkOpensItsAddress()
	{
		SpriteText label = Ui.Text<SpriteText>(root, "Label", 300, 20, 16);
		label.richText = true;
		label.TruncateMode = TruncateMode.Dynamic;
		label.mouseControl = true;
		Ui.On(label);
		var opened = new List<string>();
		label.OpenHref += (sender, e) => opened.Add(e.Href);
		label.Text = "Read <b>the</b> <a href=\"https://example.org/guide\">guide</a> now";
		Ui.Frames(2);
		Vector2 left = Ui.At(label) - new Vector2(label.get_size(false).x / 2, 0);

		// "Read the " is 9 characters (72 units, 216 pixels); the link runs on for 5 more.
		Ui.Tap(left + new Vector2(216 + 60, 0));
		Ui.Tap(left + new Vector2(100, 0));

		Assert.Equal(new[] { "https://example.org/guide" }, opened);
		Assert.Equal("Read <b>the</b> guide now", label.DisplayString);
	}

	[Fact]
	public void ATextWiderThanItsLabelScrolls()
	{
		ScrollingText label = Ui.Text<ScrollingText>(root, "Label", 80, 20, 16);
		label.TruncateMode = TruncateMode.DoNothing;
		Ui.Set(label, "_spaces", 4);
		Ui.Set(label, "_scrollSpeed", 60f);
		Ui.Set(label, "_waitTime", 0.5f);
		// The text mesh and its material come with the label, as in its prefab.
		var mesh = new GameObject("TextMeshObject");
		mesh.transform.SetParent(label.transform, false);
		mesh.AddComponent<TextMesh>().GetComponent<MeshRenderer>().sharedMaterial = Ui.NewMaterial();
		Ui.On(label);
		label.Text = "Andromeda galaxy";
		Ui.Frames(1);

		Assert.Equal("Andromeda galaxy    Andromeda galaxy", label.DisplayString);
		Assert.Equal(0f, label.Shift);
		Ui.Frames(60);
		// Half a second of waiting, then half a second at 60 pixels a second.
		Assert.InRange(label.Shift, 29f, 33f);
		// One copy and the spaces (20 characters, 480 pixels) scroll by before it starts again.
		Assert.Equal(480f, label.MaxShift, 2);

		label.Text = "Vega";
		Ui.Frames(1);
		Assert.Equal("Vega", label.DisplayString);

		// Without a font a text measures nothing.
		label.font = null;
		Assert.Equal(Vector2.zero, label.GetTextSizeSimple("Andromeda galaxy"));
	}

	[Fact]
	public void ACrossedTextStrikesItsWholeWidth()
	{
		CrossedText price = Ui.Make<CrossedText>(root, "Price", 0, 20);
		Ui.On(Ui.Text<SpriteText>(price, "Text", 0, 0, 16, Side.BOTH_SIDE, Side.BOTH_SIDE));
		Ui.On(Ui.Make<Evrerel.Interface.Sprite>(price, "Line", 0, 1));
		Ui.On(price);
		price.Text = "$4.99";
		Ui.Frames(1);

		// Five characters are 40 wide; the line climbs 1.2 character heights over them.
		float angle = Mathf.Atan(1.2f * 16 / 40);
		Assert.Equal(40f, price.DesignSize.x, 3);
		Assert.Equal(angle * Mathf.Rad2Deg, price.GetChild<Evrerel.Interface.Sprite>("Line").transform.localRotation.eulerAngles.z, 2);
		Assert.Equal(40f / Mathf.Cos(angle), price.GetChild<Evrerel.Interface.Sprite>("Line").DesignSize.x, 3);
		Assert.Equal("$4.99", price.Text);
	}
}
