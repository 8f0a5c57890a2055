// The start: plays the host's part and no more. It makes the boot scene (a camera with
// RunApplication), registers the builder of the scene "Main" that RunApplication loads, and runs the
// player loop at a fixed 1/60 s on commands read from standard input, one a line:
// tap X Y | tap NAME | drag X1 Y1 X2 Y2 | key escape|menu | wait SECONDS | rotate | show | quit.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Evrerel.Interface;
using UnityEngine;

public static class Program
{
	public static void Main()
	{
		Boot();

		string line;
		while (!Application.HasQuit && (line = Console.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length > 0 && !Run(words))
			{
				Console.WriteLine("unknown command: " + line);
			}
		}
		if (!Application.HasQuit)
		{
			Application.Quit();
		}
	}

	// The player's settings and the boot scene, then its first frame.
	public static void Boot()
	{
		Application.productName = "Museum";
		EngineHost.RegisterScene("Main", MainScene.Build);
		GameObject boot = new GameObject("BootCamera");
		boot.AddComponent<Camera>();
		boot.AddComponent<RunApplication>();
		EngineHost.Step();
	}

	private static float Number(string text)
	{
		return float.Parse(text, CultureInfo.InvariantCulture);
	}

	public static bool Run(string[] words)
	{
		switch (words[0])
		{
			case "tap":
				Vector2 point = words.Length == 3 ? new Vector2(Number(words[1]), Number(words[2])) : ScreenPointOf(words[1]);
				EngineHost.TouchDown(point.x, point.y);
				EngineHost.TouchUp(point.x, point.y);
				Frames(2);
				return true;
			case "drag":
				Vector2 from = new Vector2(Number(words[1]), Number(words[2]));
				Vector2 to = new Vector2(Number(words[3]), Number(words[4]));
				EngineHost.TouchDown(from.x, from.y);
				for (int step = 1; step <= 10; step++)
				{
					Vector2 at = from + (to - from) * (step / 10f);
					EngineHost.TouchMove(at.x, at.y);
				}
				EngineHost.TouchUp(to.x, to.y);
				Frames(12);
				return true;
			case "key":
				KeyCode key = words[1] == "menu" ? KeyCode.Menu : KeyCode.Escape;
				EngineHost.KeyDown(key);
				EngineHost.KeyUp(key);
				Frames(2);
				return true;
			case "wait":
				Wait(Number(words[1]));
				return true;
			case "rotate":
				EngineHost.Rotate();
				Frames(1);
				return true;
			case "show":
				Show();
				return true;
			case "quit":
				Application.Quit();
				return true;
		}
		return false;
	}

	// Runs that much game time at the phone's pace, so that answers from the servers arrive within it
	// as they would on the phone.
	private static void Wait(float seconds)
	{
		Stopwatch clock = Stopwatch.StartNew();
		float start = Time.time;
		while (Time.time - start < seconds - 1e-4f)
		{
			EngineHost.Step();
			double ahead = Time.time - start - clock.Elapsed.TotalSeconds;
			if (ahead > 0)
			{
				Thread.Sleep(TimeSpan.FromSeconds(ahead));
			}
		}
	}

	private static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			EngineHost.Step();
		}
	}

	// The screen point of the active object of that name, seen by the camera that draws its layer.
	private static Vector2 ScreenPointOf(string name)
	{
		foreach (GameObject go in EngineHost.SceneObjects())
		{
			if (go.name == name && go.activeInHierarchy)
			{
				foreach (Camera camera in Camera.allCameras)
				{
					if ((camera.cullingMask & (1 << go.layer)) != 0)
					{
						return camera.WorldToScreenPoint(go.transform.position);
					}
				}
			}
		}
		Console.WriteLine("no active object named " + name);
		return new Vector2(-1, -1);
	}

	// Prints every visible text: its screen rectangle (origin bottom left), object name and text.
	private static void Show()
	{
		foreach (GameObject go in EngineHost.SceneObjects())
		{
			SpriteText text = go.GetComponent<SpriteText>();
			if (text == null || !go.activeInHierarchy || text.FinalAlpha <= 0 || string.IsNullOrEmpty(text.Text))
			{
				continue;
			}
			Vector2 size = text.get_size(false);
			Vector2 corner = new Vector2(Screen.width / 2f, Screen.height / 2f) + text.get_position() - size / 2f;
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[{0:0} {1:0} {2:0}x{3:0}] {4}: {5}",
				corner.x, corner.y, size.x, size.y, go.name, text.Text.Replace("\n", "\\n")));
		}
	}
}
