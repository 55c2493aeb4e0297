using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

// Each test runs the scene that the program loads, with its own saved settings and console.
public abstract class GameTest : IDisposable
{
	protected readonly string dir = Directory.CreateTempSubdirectory("memory").FullName;
	protected readonly StringWriter output = new StringWriter();
	readonly TextWriter console = Console.Out;
	readonly CultureInfo culture = CultureInfo.CurrentUICulture;
	protected static string today => DateTime.Today.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);

	// Two custom themes: one with six pictures, one with two.
	protected const string customThemes = "<Theme key='mine'><customId>0</customId><customLabel>Mine</customLabel><Pictures>"
		+ "<Picture>p1</Picture><Picture>p2</Picture><Picture>p3</Picture><Picture>p4</Picture><Picture>p5</Picture><Picture>p6</Picture>"
		+ "</Pictures></Theme><Theme key='few'><customId>1</customId><Pictures><Picture>p1</Picture><Picture>p2</Picture></Pictures></Theme>";

	protected GameTest()
	{
		Application.persistentDataPath = dir;
		Console.SetOut(output);
	}

	// A player who launched before and saw the guide today.
	protected static void launched()
	{
		PlayerPrefs.SetString("alreadyLaunched", "yep");
		PlayerPrefs.SetString("lastTime", today);
	}

	protected static void start(string extraThemes = null, float seconds = 4)
	{
		Host.Build();
		GameManager gm = find<GameManager>("GameManager");
		if (extraThemes != null)
			gm.picturesXml = new TextAsset(gm.picturesXml.text.Replace("</ArrayOfTheme>", extraThemes + "</ArrayOfTheme>"));
		Engine.Load();
		Engine.Run(seconds);
	}

	protected static void restart()
	{
		Engine.End();
		start();
	}

	protected static void run(params string[] lines)
	{
		foreach (string line in lines)
			Host.Do(line);
	}

	// What "show" prints now.
	protected string show()
	{
		output.GetStringBuilder().Clear();
		run("show");
		return output.ToString();
	}

	protected static string[] children(string name)
	{
		Transform t = GameObject.Find(name).transform;
		return Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i).name).ToArray();
	}

	protected static T find<T>(string name) => GameObject.Find(name).GetComponent<T>();

	protected static Card[] cards() => find<Canvas>("boardScreen").GetComponentsInChildren<Card>();

	// The board's numbers (from 1) of the two cards of each pair.
	protected static int[][] pairs() => cards().Select((card, i) => (card.pictureId, i + 1)).GroupBy(c => c.pictureId)
		.Select(g => g.Select(c => c.Item2).ToArray()).ToArray();

	public void Dispose()
	{
		Engine.End();
		Console.SetOut(console);
		CultureInfo.CurrentUICulture = culture;
		Directory.Delete(dir, true);
	}
}
