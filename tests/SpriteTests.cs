// The meshes the sprites build for their size and texture, at the pixel scale of 3.
using System;
using Evrerel.Interface;
using UnityEngine;
using Xunit;
using Sprite = Evrerel.Interface.Sprite;

/// <summary>
/// Each test gets a new screen root through a field initialiser; Dispose resets the engine host.
/// </summary>
public class SpriteTests : IDisposable
{
	private readonly Ui.Root root = Ui.NewScreen();

	public void Dispose()
	{
		EngineHost.Reset();
	}

	private static Mesh MeshOf(Component sprite)
	{
		return sprite.GetComponent<MeshFilter>().mesh;
	}

	[Fact]
	public void ASpriteMapsItsPartOfTheTextureOntoItsSize()
	{
		// At the pixel scale of 3, 40 by 20 units is 120 by 60 pixels, so the mesh runs from -60
		// to 60 and from -30 to 30 around the centre.
		Sprite sprite = Ui.Make<Sprite>(root, "Sprite", 40, 20);
		sprite.material = Ui.NewMaterial(new Texture2D(64, 32));
		// The part from (16, 8), 32 by 16 in size, of the 64 by 32 texture gives u from 16/64 =
		// 0.25 to 48/64 = 0.75, and v from 1 - 24/32 = 0.25 to 1 - 8/32 = 0.75.
		sprite.uv_left = 16;
		sprite.uv_top = 8;
		sprite.uv_width = 32;
		sprite.uv_height = 16;
		sprite.alpha = 0.5f;
		Ui.On(sprite);
		Ui.Frames(1);

		Mesh mesh = MeshOf(sprite);
		// Vertices run bottom-left, top-left, bottom-right, top-right, which is the order the two
		// triangles 0,1,2 and 2,1,3 expect.
		Assert.Equal(new[] { new Vector3(-60, -30, 0), new Vector3(-60, 30, 0), new Vector3(60, -30, 0), new Vector3(60, 30, 0) }, mesh.vertices);
		Assert.Equal(new[] { new Vector2(0.25f, 0.25f), new Vector2(0.25f, 0.75f), new Vector2(0.75f, 0.25f), new Vector2(0.75f, 0.75f) }, mesh.uv);
		Assert.Equal(new[] { 0, 1, 2, 2, 1, 3 }, mesh.triangles);
		// Alpha is carried in white vertex colours.
		Assert.All(mesh.colors, c => Assert.Equal(new Color(1, 1, 1, 0.5f), c));
	}

	[Fact]
	public void ASpriteEmptiedOfItsTextureAndThenItsMaterialShowsNeither()
	{
		Sprite sprite = Ui.Make<Sprite>(root, "Sprite", 40, 20);
		sprite.material = Ui.NewMaterial();
		sprite.optionalTexture = new Texture2D(64, 32);
		Ui.On(sprite);
		Ui.Frames(1);
		MeshRenderer renderer = sprite.GetComponent<MeshRenderer>();
		Assert.NotNull(renderer.material.mainTexture);

		// The texture is cleared before the material, so each of the two steps is checked on its
		// own.
		sprite.SetTexture(null);
		Ui.Frames(1);
		Assert.Null(renderer.material.mainTexture);
		sprite.SetMaterial(null);
		Ui.Frames(1);
		Assert.Null(renderer.sharedMaterial);
	}

	[Fact]
	public void ANinePartSpriteKeepsItsBordersAndAMaskedOneSpansItsMaskOnce()
	{
		MaskedSprite sprite = Ui.Make<MaskedSprite>(root, "Panel", 100, 50);
		sprite.material = Ui.NewMaterial(new Texture2D(32, 32));
		sprite.uv_width = 32;
		sprite.uv_height = 32;
		// At scale 3 a border of 8 units is 24 pixels: a 300 by 150 pixel panel has inner edges at
		// ±126 and ±51.
		sprite.BorderLeft = sprite.BorderRight = sprite.BorderTop = sprite.BorderBottom = 8;
		Ui.On(sprite);
		Ui.Frames(1);
		// SetImage puts the mask art in _AdditionalTex, loaded as the scale-3 art.
		Assert.True(sprite.SetImage("Textures/Interface", "Wheel"));

		// Columns of four vertices, left to right; the 8 unit borders stay 24 pixels wide.
		Mesh mesh = MeshOf(sprite);
		Assert.Equal(16, mesh.vertexCount);
		Assert.Equal(new[] { -150f, -126f, 126f, 150f }, new[] { mesh.vertices[0].x, mesh.vertices[4].x, mesh.vertices[8].x, mesh.vertices[12].x });
		Assert.Equal(new[] { -75f, -51f, 51f, 75f }, new[] { mesh.vertices[0].y, mesh.vertices[1].y, mesh.vertices[2].y, mesh.vertices[3].y });
		// On the 32 by 32 texture the 8 unit borders sit at 8/32 = 0.25 and 24/32 = 0.75.
		Assert.Equal(new[] { 0f, 0.25f, 0.75f, 1f }, new[] { mesh.uv[0].x, mesh.uv[4].x, mesh.uv[8].x, mesh.uv[12].x });
		// uv2 spans the whole panel once: 24/300 = 0.08 and 276/300 = 0.92 across, 24/150 = 0.16
		// and 0.84 up.
		Assert.Equal(new[] { 0f, 0.08f, 0.92f, 1f }, new[] { mesh.uv2[0].x, mesh.uv2[4].x, mesh.uv2[8].x, mesh.uv2[12].x });
		Assert.Equal(new[] { 0f, 0.16f, 0.84f, 1f }, new[] { mesh.uv2[0].y, mesh.uv2[1].y, mesh.uv2[2].y, mesh.uv2[3].y });
		Assert.Equal("Wheel@3", sprite.GetComponent<MeshRenderer>().material.GetTexture("_AdditionalTex").name);
	}

	[Theory]
	[InlineData(0f, 3f, "Wheel@3", 96)]
	[InlineData(2f, 2f, "Wheel@2", 64)]
	public void ASpriteLoadsTheArtDrawnForItsPixelScale(float forcedScale, float scale, string name, int width)
	{
		Sprite sprite = Ui.Make<Sprite>(root, "Sprite", 32, 16);
		sprite.material = Ui.NewMaterial();
		sprite.textureFolder = "Textures/Interface";
		sprite.textureName = "Wheel";
		// With forcedScale at 0 the screen's scale of 3 is used and Wheel@3, 96 pixels wide, is
		// loaded; forcedScale 2 loads Wheel@2, 64 wide.
		sprite.forcedScale = forcedScale;
		// The part of the 32x16 art in design pixels.
		sprite.uv_size = new Vector2(32, 16);
		// Given in design pixels against uv_size, the part gives the same ratios whichever art is
		// loaded: 8/32 = 0.25 to 24/32 = 0.75.
		sprite.uv_left = 8;
		sprite.uv_top = 4;
		sprite.uv_width = 16;
		sprite.uv_height = 8;
		Ui.On(sprite);
		Ui.Frames(1);

		Texture texture = sprite.GetComponent<MeshRenderer>().material.mainTexture;
		Assert.Equal(name, texture.name);
		Assert.Equal(width, texture.width);
		// The top-right vertex lies at half of 32 by 16 units, times the scale used.
		Assert.Equal(new Vector3(16 * scale, 8 * scale, 0), MeshOf(sprite).vertices[3]);
		Assert.Equal(new[] { new Vector2(0.25f, 0.25f), new Vector2(0.25f, 0.75f), new Vector2(0.75f, 0.25f), new Vector2(0.75f, 0.75f) }, MeshOf(sprite).uv);
	}

	[Theory]
	[InlineData(CropMode.CropAll, 40, 40, 0f, 0f, 1f, 1f, 32, 16)]
	[InlineData(CropMode.CropX, 40, 40, 0.25f, 0f, 0.5f, 1f, 40, 40)]
	[InlineData(CropMode.CropY, 40, 10, 0f, 0.25f, 1f, 0.5f, 40, 10)]
	[InlineData(CropMode.HorizontalBanner, 40, 10, 0f, 0.25f, 1f, 0.5f, 40, 10)]
	[InlineData(CropMode.StoreBanner, 40, 40, 0.25f, 0f, 0.5f, 1f, 40, 40)]
	public void ACroppedSpriteCutsItsArtAroundTheCentre(CropMode mode, float width, float height, float left, float top, float uvWidth, float uvHeight, float imageWidth, float imageHeight)
	{
		// The 2:1 art (96x48 pixels) in a square or a 4:1 control.
		CroppedSprite cropped = Ui.Make<CroppedSprite>(root, "Banner", width, height);
		// On a square control, CropX and StoreBanner keep the middle half of the 2:1 art across;
		// on a 4:1 control, CropY and HorizontalBanner keep the middle half down.
		cropped.CropMode = mode;
		Sprite sprite = Ui.Make<Sprite>(cropped, "Sprite", 0, 0);
		sprite.material = Ui.NewMaterial();
		sprite.gameObject.AddComponent<MeshRenderer>().sharedMaterial = sprite.material;
		Ui.On(sprite);
		Ui.On(cropped);
		cropped.SetTexture("Textures/Interface", "Wheel");
		Ui.Frames(2);

		Assert.Equal(new[] { left, top, uvWidth, uvHeight }, new[] { sprite.uv_left, sprite.uv_top, sprite.uv_width, sprite.uv_height });
		// v is flipped against uv_top: the bottom edge is 1 - top - height and the top edge is 1 -
		// top.
		Assert.Equal(new[] { new Vector2(left, 1 - top - uvHeight), new Vector2(left, 1 - top), new Vector2(left + uvWidth, 1 - top - uvHeight), new Vector2(left + uvWidth, 1 - top) }, MeshOf(sprite).uv);
		// CropAll shows the whole art at its own size, 32x16 units; the others fill the control.
		Assert.Equal(new Vector2(imageWidth, imageHeight), cropped.ImageSize);
	}
}
