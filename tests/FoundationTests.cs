// The framework's foundations through their public calls: animations and maths, localisation,
// Arabic shaping, bidi reordering, styles, downloads and archive extraction.
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Evrerel;
using Evrerel.MathLib;
using Evrerel.Network;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using Xunit;

public class FoundationTests : IDisposable
{
	private readonly string folder = Path.Combine(Path.GetTempPath(), "foundation-" + Guid.NewGuid().ToString("N"));

	public FoundationTests()
	{
		EngineHost.Reset();
		Directory.CreateDirectory(folder);
	}

	public void Dispose()
	{
		EngineHost.Reset();
		Directory.Delete(folder, true);
	}

	[Fact]
	public void AnimatedFloatEasesToItsTargetAndFinishesOnce()
	{
		var tween = new AnimatedFloat();
		int finished = 0;
		tween.OnFinish = () => finished++;
		tween.StartAnimation(10f, 0f, Curve.NonLinear, 1f);

		// A quarter of the time gives the cosine ease: (1 - cos(pi / 4)) / 2 of the way.
		Assert.Equal(10f * (1f - Mathf.Cos(Mathf.PI / 4)) / 2f, tween.Update(0.25f), 4);
		Assert.True(tween.Processing);
		Assert.Equal(10f, tween.Update(1f));
		Assert.Equal(10f, tween.Update(0.1f));
		Assert.Equal(1, finished);
		Assert.False(tween.Processing);
	}

	[Fact]
	public void CacheComputesOnTheFirstCallEvenForTheDefaultParameter()
	{
		var cache = new Cache<object, int, int>((obj, param) => param + 7);

		Assert.Equal(7, cache.CachedData(null, 0));
	}

	[Fact]
	public void MathfxSmoothDampTowardZeroTakesTheWholeGap()
	{
		// Target zero, from at least 1 away on either side: the gap counts as 1, so the step is
		// Mathf's own.
		foreach (float start in new[] { -5f, 100f }) {
			float val = start, speed = 0f, mathfSpeed = 0f;
			Mathfx.SmoothDamp(ref val, 0f, ref speed, 0.3f);
			Assert.Equal(Mathf.SmoothDamp(start, 0f, ref mathfSpeed, 0.3f), val);
		}
	}

	[Fact]
	public void MathfxLineIntersectionGivesTheCrossingPoint()
	{
		Vector2 crossing = Vector2.zero;

		Assert.True(Mathfx.LineIntersection(new Vector2(0, 0), new Vector2(2, 2), new Vector2(0, 2), new Vector2(2, 0), ref crossing));
		Assert.Equal(1f, crossing.x, 5);
		Assert.Equal(1f, crossing.y, 5);
	}

	[Fact]
	public void SplineFollowsTheSampledCurve()
	{
		var spline = new SplineD();
		spline.SetHashLimit(100);
		spline.CalcVal = t => new Vector3D(t * t, Math.Sin(t), 1.0);
		spline.Step = 0.1;

		Vector3D value = spline.GetValue(0.55);

		Assert.Equal(0.3025, value.x, 1e-4);
		Assert.Equal(Math.Sin(0.55), value.y, 1e-4);
		Assert.Equal(1.0, value.z, 1e-9);
	}

	[Fact]
	public void SplinesResampleAfterTheirStepChanges()
	{
		// The regular spline takes its samples without the accuracy test; the float spline's point
		// lies far along z, so its relative test lets samples of the old step pass too.
		var spline = new SplineD();
		spline.SetHashLimit(100);
		spline.Regular = true;
		spline.CalcVal = t => new Vector3D(t * t, Math.Sin(t), 1.0);
		var floatSpline = new Spline();
		floatSpline.CalcVal = t => new Vector3((float)(t * t), (float)Math.Sin(t), 100f);
		spline.Step = 0.1;
		floatSpline.Step = 0.1;
		spline.GetValue(0.55);
		floatSpline.GetValue(0.55);

		// 0.55 lies in sample interval 5 at both steps.
		spline.Step = 0.105;
		floatSpline.Step = 0.105;

		Assert.Equal(0.3025, spline.GetValue(0.55).x, 1e-4);
		Assert.Equal(0.3025f, floatSpline.GetValue(0.55).x, 4);
	}

	[Fact]
	public void SplinesKeepAStraightAxisStraightWhenRefinementRunsOutOfLevels()
	{
		// The second axis is too rough for any level to meet the accuracy, so every first call in
		// an interval refines down to the last level; the first axis is a straight line.
		var spline = new SplineD();
		spline.SetHashLimit(100);
		spline.CalcVal = t => new Vector3D(t, Math.Sin(t * 1e7), 0.0);
		spline.Step = 0.01;
		var floatSpline = new Spline();
		floatSpline.CalcVal = t => new Vector3((float)t, (float)Math.Sin(t * 1e7), 0f);
		floatSpline.Step = 0.01;

		Assert.Equal(0.0026, spline.GetValue(0.0026).x, 1e-9);
		Assert.Equal(0.0013, spline.GetValue(0.0013).x, 1e-9);
		Assert.Equal(0.0026f, floatSpline.GetValue(0.0026).x, 6);
		Assert.Equal(0.0013f, floatSpline.GetValue(0.0013).x, 6);
	}

	[Fact]
	public void QuaternionTurnsForwardToTheRightAroundUp()
	{
		Vector3D turned = QuaternionD.AngleAxis(Math.PI / 2, Vector3D.up) * Vector3D.forward;

		Assert.Equal(1.0, turned.x, 9);
		Assert.Equal(0.0, turned.y, 9);
		Assert.Equal(0.0, turned.z, 9);
	}

	[Fact]
	public void QuaternionLookRotationTakesAForwardOfAnyLength()
	{
		QuaternionD look = QuaternionD.LookRotation(new Vector3D(3.0, 0.0, 4.0));
		Vector3D turned = look * Vector3D.forward;

		Assert.Equal(1.0, QuaternionD.Dot(look, look), 9);
		Assert.Equal(0.6, turned.x, 9);
		Assert.Equal(0.0, turned.y, 9);
		Assert.Equal(0.8, turned.z, 9);
	}

	[Fact]
	public void QuaternionProductsOnTwoThreadsStayTheirOwn()
	{
		QuaternionD a = QuaternionD.AngleAxis(0.5, Vector3D.up), b = QuaternionD.AngleAxis(1.0, Vector3D.forward);
		// Both threads multiply at the same time, each checking that it gets its own product.
		int mixed = 0;
		var together = new System.Threading.Barrier(2);
		System.Threading.ThreadStart multiply(QuaternionD p, QuaternionD q) => () => {
			QuaternionD expected = p * q;
			together.SignalAndWait();
			for (int i = 0; i < 3000000; i++) {
				QuaternionD product = p * q;
				if (product.x != expected.x || product.y != expected.y || product.z != expected.z || product.w != expected.w)
					System.Threading.Interlocked.Increment(ref mixed);
			}
		};
		var first = new System.Threading.Thread(multiply(a, b));
		var second = new System.Threading.Thread(multiply(b, a));
		first.Start();
		second.Start();
		first.Join();
		second.Join();

		Assert.Equal(0, mixed);
	}

	[Fact]
	public void MatrixGivesBackTheRotationAndScaleOfATransform()
	{
		// A half-turn about a slanted axis, and a non-uniform scale under a quarter turn.
		Quaternion halfTurn = Quaternion.AngleAxis(180f, new Vector3(1f, -1f, 0f));
		Quaternion rotation = Matrix4x4.TRS(Vector3.zero, halfTurn, Vector3.one).CalcRotation();
		Vector3 scale = Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(90f, Vector3.forward), new Vector3(1f, 2f, 3f)).CalcScale();

		Assert.True(rotation * new Vector3(1f, 0f, 0f) == new Vector3(0f, -1f, 0f));
		Assert.True(rotation * new Vector3(0f, 1f, 0f) == new Vector3(-1f, 0f, 0f));
		Assert.Equal(1f, scale.x, 5);
		Assert.Equal(2f, scale.y, 5);
		Assert.Equal(3f, scale.z, 5);
	}

	[Fact]
	public void LocalizeReadsTheStringsFileAndKeepsMissingKeys()
	{
		Assert.Equal("Listening\u2026", Localization.Localize("SPEECH_RECOGNITION_LISTENING"));
		Assert.Equal("Cancel", "Cancel".Localize());
		Assert.Contains("rate it.\nThank you", Localization.Localize("RATE_MESSAGE_PATTERN"));
		Assert.Equal("NO_SUCH_KEY", Localization.Localize("NO_SUCH_KEY"));
		Assert.Equal("05.03.2024", new DateTime(2024, 3, 5, 10, 7, 0).ToString(Localization.shortDateFormat));
	}

	[Fact]
	public void VersionsFallBackWhenTheFileIsNoJsonObject()
	{
		FieldInfo assets = typeof(Application).GetField("assetsPath", BindingFlags.NonPublic | BindingFlags.Static);
		object shipped = assets.GetValue(null);
		Directory.CreateDirectory(Path.Combine(folder, "StreamingAssets"));
		File.WriteAllText(Path.Combine(folder, "StreamingAssets", "versions.json"), "");
		assets.SetValue(null, folder);
		try
		{
			Versions.Init();
			Assert.Equal(new Version("0.0.0"), Versions.Version);
			Assert.Equal("Unknown", Versions.BundleId);
		}
		finally
		{
			assets.SetValue(null, shipped);
			Versions.Init();
		}
	}

	[Fact]
	public void ArabicLettersJoinAcrossAHarakah()
	{
		// beh, fatha, beh: the first beh takes its initial form and the second its final form.
		Assert.Equal("\uFE91\u064E\uFE90", Arabic.process("\u0628\u064E\u0628"));
	}

	[Fact]
	public void BidiReordersAMixedLine()
	{
		// Left-to-right paragraph: the Hebrew run, the number after it and the bracket pair holding
		// Hebrew read right to left; the number keeps its own order.
		string line = "abc \u05D0\u05D1 12 (\u05D2\u05D3)";

		Assert.Equal("abc )\u05D3\u05D2( 12 \u05D1\u05D0", BidiConvert.Instance.Convert(line));
	}

	[Fact]
	public void StylesGiveColourAndFontSizeByKey()
	{
		Assert.Equal(new Color(64 / 255f, 156 / 255f, 1f, 1f), Styles.Instance.ColorByKey("Href"));
		Assert.Equal(48, Styles.Instance.FontSizeByKey("Title"));
	}

	[Fact]
	public void ARectIsRoundedInPlace()
	{
		Rect rect = new Rect(1.4f, 2.6f, 3.2f, 4.7f);
		rect.RoundToInt();

		Assert.Equal(new Rect(1f, 3f, 3f, 5f), rect);
	}

	[Fact]
	public void PluginFormatCodesGiveTheirNamesakes()
	{
		// The plugin's codes 27 and 28: the signed single-channel and the two-channel EAC formats.
		Assert.Equal(TextureFormat.EAC_R_SIGNED, PluginFormatConverter.unityFormat(27));
		Assert.Equal(TextureFormat.EAC_RG, PluginFormatConverter.unityFormat(28));
	}

	private DownloadFile.DownloadStatus Wait(Action<DownloadFile.CompleteDelegate> load)
	{
		DownloadFile.DownloadStatus? status = null;
		Dispatcher.EnsureDispatcher();
		load(s => status = s);
		for (int frame = 0; status == null && frame < 600; frame++)
		{
			EngineHost.Step();
			System.Threading.Thread.Sleep(10);
		}
		return status.Value;
	}

	[Fact]
	public void DownloadFileLoadsThenAnswersNotModifiedByEtagAndByDate()
	{
		using (var server = new ServerStandIn())
		{
			string text = new string('x', 5000) + " config";
			var url = new Uri(server.Serve("config.example", "app/config", Encoding.UTF8.GetBytes(text)));
			string local = Path.Combine(folder, "config");

			// The server sends the body gzip-compressed, as every request asks.
			Assert.Equal(DownloadFile.DownloadStatus.Complete, Wait(done => DownloadFile.LoadWithEtag(url, local, done)));
			Assert.Equal(text, File.ReadAllText(local));
			Assert.Equal(DownloadFile.DownloadStatus.NotModified, Wait(done => DownloadFile.LoadWithEtag(url, local, done)));
			Assert.Equal(DownloadFile.DownloadStatus.NotModified, Wait(done => DownloadFile.LoadWithDate(url, local, done)));
		}
	}

	[Fact]
	public void ExtractorUnpacksAZipAndLeavesOutAnEscapingEntry()
	{
		string zip = Path.Combine(folder, "pack.zip");
		using (var stream = new ZipOutputStream(File.Create(zip)))
		{
			foreach (string name in new[] { "data/a.txt", "../escape.txt" })
			{
				stream.PutNextEntry(new ZipEntry(name));
				byte[] data = Encoding.UTF8.GetBytes(name);
				stream.Write(data, 0, data.Length);
			}
		}
		string target = Path.Combine(folder, "out");
		ThreadedExtractor.ExtractResult? result = null;

		ThreadedExtractor.Extract(zip, target, ThreadedExtractor.ExtractMode.FolderMode, r => result = r);
		for (int frame = 0; result == null && frame < 600; frame++)
		{
			EngineHost.Step();
			System.Threading.Thread.Sleep(5);
		}

		Assert.Equal(ThreadedExtractor.ExtractResult.Extracted, result);
		Assert.Equal("data/a.txt", File.ReadAllText(Path.Combine(target, "data", "a.txt")));
		Assert.False(File.Exists(Path.Combine(folder, "escape.txt")));
	}
}
