// The host example: registers the game's scenes (built in code, see Scenes.cs), loads the start menu, runs frames
// and takes typed commands, one a line, from standard input or from the file given as the first argument.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	static string shown = "";

	public static int Main(string[] args)
	{
		TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
		Scenes.Register();
		Engine.LoadScene(Scenes.First);
		Frames(0.1f);
		string line;
		while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
		{
			string[] w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#")) continue;
			Console.WriteLine("> " + line.Trim());
			string rest = line.Trim().Substring(w[0].Length).Trim();
			switch (w[0])
			{
				case "click": Engine.Click(rest); Frames(0.1f); break;
				case "key": Hold(w, v => Engine.SetKey(w[1], v)); break;
				case "button": Hold(w, v => Engine.SetButton(w[1], v)); break;
				case "axis": Engine.SetAxis(w[1], float.Parse(w[2])); Frames(0.1f); break;
				case "wait": Frames(float.Parse(w[1])); break;
				case "screen": Console.WriteLine(Engine.ScreenText); break;
				case "scene": Console.WriteLine(Engine.ActiveScene); break;
				case "quit": Application.Quit(); break;
				default: Console.WriteLine("commands: click TEXT | key NAME [SECONDS] | button NAME [SECONDS] | axis NAME VALUE | wait SECONDS | screen | scene | quit"); break;
			}
		}
		if (!Engine.QuitRequested) Application.Quit();
		return 0;
	}

	// Holds a key or button for the given seconds (one frame when none is given), then lets it go.
	static void Hold(string[] w, Action<bool> set)
	{
		set(true);
		Frames(w.Length > 2 ? float.Parse(w[2]) : 0.02f);
		set(false);
		Frames(0.1f);
	}

	static void Frames(float seconds)
	{
		for (float t = 0f; t < seconds - 1e-4f && !Engine.QuitRequested; t += 0.02f)
		{
			Engine.Step(0.02f);
			if (Engine.ScreenText != shown)
			{
				shown = Engine.ScreenText;
				Console.WriteLine("[screen] " + shown.Replace("\n", " | "));
			}
		}
	}
}
