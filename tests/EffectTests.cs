// Clipping panels, blur, the star field and the animation helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using Evrerel;
using Evrerel.Interface;
using UnityEngine;
using Xunit;
using Animator = Evrerel.Animator;

public class EffectTests : IDisposable
{
	private readonly Ui.Root root = Ui.NewScreen();

	public void Dispose()
	{
		EngineHost.Reset();
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void ATouchOutsideAClipReachesNothingInsideIt(bool fading)
	{
		ClippingPanel panel = fading ? Ui.Make<FadeClippingPanel>(root, "Clip", 100, 100) : Ui.Make<ClippingPanel>(root, "Clip", 100, 100);
		// A row of the list, wider than the panel, on the layer the panel clips.
		Button row = Ui.Make<Button>(panel, "Row", 300, 40);
		row.mouseControl = true;
		row.gameObject.layer = LayerMask.NameToLayer(panel.layerName);
		Ui.On(row);
		Ui.On(panel);
		int clicks = 0;
		row.OnButtonClick = b => clicks++;
		Ui.Frames(1);
		Vector2 centre = Ui.At(row);

		Ui.Tap(centre + new Vector2(300, 0));
		Assert.Equal(0, clicks);
		Ui.Tap(centre + new Vector2(100, 0));
		Assert.Equal(1, clicks);
		// The panel's camera draws just its own 300 pixel square.
		Assert.Equal(new Rect(390, 810, 300, 300), panel.GetComponent<Camera>().pixelRect);
	}

	[Fact]
	public void EachBlurredRectangleIsDrawnFromItsOwnBlur()
	{
		var go = new GameObject("Blur");
		Camera camera = go.AddComponent<Camera>();
		camera.targetTexture = new RenderTexture(1080, 1920, 0);
		BlurManager blur = go.AddComponent<BlurManager>();
		// What lies behind stays still, so each blur may be kept from frame to frame.
		blur.needRedraw = false;
		blur.screenTexture = new RenderTexture(1080, 1920, 0);
		var rects = new[] { new BlurManager.BluredRect(100, 100, 200, 100), new BlurManager.BluredRect(400, 600, 100, 300, 0.5f) };
		blur.bluredRects = rects;
		camera.Render();
		Graphics.DrawnTextures.Clear();

		// The next frame draws again from the blurs it kept.
		camera.Render();

		// Each blur is the rectangle with 6 pixels of margin, at half size.
		Assert.True(blur.begin);
		Assert.Equal(new[] { (Rect)rects[0], rects[1] }, Graphics.DrawnTextures.Select(d => d.Key));
		Assert.Equal(new[] { new Vector2(106, 56), new Vector2(56, 156) }, Graphics.DrawnTextures.Select(d => new Vector2(d.Value.width, d.Value.height)));
	}

	[Fact]
	public void AStarFieldBuildsItsStarsAndTwinkles()
	{
		var go = new GameObject("Stars");
		go.AddComponent<MeshRenderer>().sharedMaterial = Ui.NewMaterial();
		go.AddComponent<Stars>();
		Ui.Frames(1);

		Mesh mesh = go.GetComponent<MeshFilter>().mesh;
		Material material = go.GetComponent<MeshRenderer>().material;
		Assert.Equal(5000 * 4, mesh.vertexCount);
		Assert.Equal(5000 * 6, mesh.triangles.Length);
		Vector3[] vertices = mesh.vertices;
		Vector2[] uv = mesh.uv, corners = mesh.uv2;
		for (int i = 0; i < vertices.Length; i += 4)
		{
			// A star's four corners share its place; the shader spreads them by the size in uv2.
			Assert.True(vertices[i] == vertices[i + 3] && vertices[i].magnitude <= 2000);
			Assert.InRange(corners[i + 3].x, 0.2f, 1f);
			Assert.Equal(corners[i + 3] * -1, corners[i]);
			// One picture of the 2x4 atlas.
			Assert.Equal(new Vector2(0.5f, 0.25f), uv[i + 3] - uv[i]);
		}
		// The star pictures, smallest first, make one texture: the largest (2x2) is its top level.
		Assert.Equal(2, material.mainTexture.width);
		Assert.Equal(20 * 3, material.GetFloat("_Scale"));
		Assert.Equal(32 * 3, material.GetFloat("_MaxRadius"));
	}

	[Fact]
	public void AnimatorsRunOneAfterAnotherOrTogether()
	{
		float alpha = 1, width = 0;
		var seen = new List<string>();
		Animator animator = Animator.Queue(
			Animator.Lerp(1, 0, 8, x => alpha = x),
			Animator.Single(() => seen.Add("swap")),
			Animator.Parallel(Animator.Lerp(0, 1, 8, x => alpha = x), Animator.Lerp(0, 2, 16, x => width = x)));

		for (int i = 0; i < 6; i++)
		{
			animator.Update(1f / 16);
			seen.Add(alpha + " " + width + (animator.HasEnded ? " ended" : ""));
		}

		// Each step takes an eighth of a second; the next starts on the frame after.
		Assert.Equal(new[] { "0.5 0", "0 0", "swap", "0 0", "0.5 1", "1 2 ended", "1 2 ended" }, seen);
	}

	[Fact]
	public void AnAnimatedValueMovesOnFromWhereItIsWhenRetargeted()
	{
		Control owner = Ui.On(Ui.Make<Control>(root, "Owner", 10, 10));
		float shown = -1;
		var value = new UnityAnimatedFloat(0, v => shown = v, owner);
		Assert.Equal(0, shown);
		var results = new List<string>();

		value.ChangeValue(10, 0.5f, ok => results.Add("first " + ok));
		Ui.Frames(15);
		float halfway = value.Value;
		value.ChangeValue(20, 0.5f, ok => results.Add("second " + ok));
		Ui.Frames(1);
		float after = shown;
		Ui.Frames(40);

		Assert.InRange(halfway, 3, 7);
		Assert.InRange(after, halfway, halfway + 1);
		Assert.Equal(20, value.Value);
		Assert.Equal(20, shown);
		Assert.Equal(20, value.Target);
		Assert.Equal(new[] { "second True" }, results);

		Vector2 place = Vector2.zero;
		new UnityAnimatedVector2(Vector2.zero, v => place = v, owner).ChangeValue(new Vector2(4, 8), 0.25f);
		Ui.Frames(20);
		Assert.Equal(new Vector2(4, 8), place);
	}
}
