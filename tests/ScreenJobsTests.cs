/*
 * Checks the screens around the game: info screens and their links, the quit alert, the sound
 * button cycle, the black-screen fade, the mascot's tilt movement, custom themes read from picture
 * files in the data folder, and the file browser. Opened links and the chosen file show up as
 * console lines, which the tests read back from GameTest's output.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScreenJobsTests : GameTest
{
	[Fact]
	public void InfoScreensAndLinksCloseByEscapeUnlessAnAlertShows()
	{
		// French culture picks the French texts and the French variants of the links.
		CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
		launched();
		start();
		run("tap genInfoBtn");
		Assert.True(find<Canvas>("genInfoScreen").enabled);
		run("tap closeGenInfoBtn", "tap trulyFreeBtn");
		Assert.False(find<Canvas>("genInfoScreen").enabled);
		Assert.Equal("Ce jeu est vraiment gratuit : ni publicité, ni achat.", find<Text>("infoMainText").text);
		Assert.Equal("La version premium offre plus de thèmes.", find<Text>("infoLowerText").text);
		// A slide to 0.8 snaps back to 0 without opening the link; 0.85 opens it, giving three
		// opened links in all.
		run("tap twitterBtn", "tap websiteBtn", "tap customizeInfoBtn", "slide getCustomVersionSlider 0.8");
		Assert.Equal(0, find<Slider>("getCustomVersionSlider").value);
		run("slide getCustomVersionSlider 0.85");
		// Only lines starting with the eight-character "OpenURL " prefix are kept, and the prefix
		// is cut off.
		Assert.Equal(new[] { "https://www.twitter.com/ExampleStudio", "http://www.studio-games.example/fr", "http://www.studio-games.example/links/get-memory-fr" },
			output.ToString().Split('\n').Where(l => l.StartsWith("OpenURL ")).Select(l => l.Substring(8).Trim()));
		// While the quit alert shows, Escape leaves all three screens open; once the alert is
		// closed, the same key closes them all.
		run("tap genInfoBtn", "tap quitBtn", "key Escape");
		Assert.True(find<Canvas>("genInfoScreen").enabled && find<Canvas>("infoScreen").enabled && find<Canvas>("customInfoScreen").enabled);
		run("tap alertCloseBtn", "key Escape");
		Assert.False(find<Canvas>("genInfoScreen").enabled || find<Canvas>("infoScreen").enabled || find<Canvas>("customInfoScreen").enabled);
	}

	[Fact]
	public void QuitAsksFirstThenEndsTheProgram()
	{
		launched();
		start();
		run("tap quitBtn");
		Assert.Equal("Do you really want to quit?", find<Text>("alertLabel").text);
		Assert.Equal("Cancel", find<Text>("alertCloseBtnLabel").text);
		run("tap alertCloseBtn");
		Assert.False(find<Canvas>("alertPanel").enabled);
		// Closing the alert also clears its label.
		Assert.Equal("", find<Text>("alertLabel").text);
		run("tap quitBtn", "tap quitAppBtn");
		Assert.True(Engine.quitting);
		Assert.Contains("Quitting app", output.ToString());
	}

	[Fact]
	public void TheSoundButtonCyclesAndItsStepIsKept()
	{
		launched();
		start();
		AudioSource music = SoundManager.instance.musicSource;
		// The button cycles through three steps: music off with effects on, everything off, then
		// music back at 0.5.
		run("tap soundBtn");
		Assert.Equal((0, 1), (music.volume, SoundManager.instance.efxSource.volume));
		Assert.True(find<Image>("musicOffIcon").enabled);
		run("tap soundBtn");
		restart();
		// After the restart both volumes are still 0, so the second step was saved.
		Assert.Equal((0, 0), (SoundManager.instance.musicSource.volume, SoundManager.instance.efxSingleSource.volume));
		Assert.True(find<Image>("soundOffIcon").enabled);
		Assert.False(find<Image>("soundOnIcon").enabled);
		run("tap soundBtn");
		Assert.Equal(0.5f, SoundManager.instance.musicSource.volume);
		Assert.True(find<Image>("soundOnIcon").enabled);
	}

	[Fact]
	public void TheBlackScreenFadesOnTheClock()
	{
		launched();
		// At 0.25 seconds the fade-out is about half done yet still counts as opaque; 0.3 seconds
		// later it is clear and opaque is false.
		start(seconds: 0.25f);
		BlackScreen black = find<BlackScreen>("blackScreen");
		CanvasRenderer renderer = find<CanvasRenderer>("blackScreen");
		Assert.InRange(renderer.GetAlpha(), 0.4f, 0.6f);
		Assert.True(black.opaque);
		run("wait 0.3");
		Assert.Equal((0, false), (renderer.GetAlpha(), black.opaque));
		// FadeIn(1) takes about one second: half alpha at 0.5 seconds, full and opaque after 1.1.
		black.FadeIn(1);
		run("wait 0.5");
		Assert.InRange(renderer.GetAlpha(), 0.4f, 0.6f);
		run("wait 0.6");
		Assert.Equal((1, true), (renderer.GetAlpha(), black.opaque));
	}

	[Fact]
	public void TheMascotFollowsTheTiltAndComesBack()
	{
		launched();
		start();
		Transform kid = GameObject.Find("logoKid").transform;
		// Tilting moves the mascot right within three seconds; 1.5 seconds later it has drifted
		// back toward 0, and starting a game puts it almost at 0.
		run("tilt 1", "wait 3");
		Assert.InRange(kid.position.x, 100, 250);
		run("wait 1.5");
		Assert.InRange(kid.position.x, 0, 100);
		run("tap startBtn");
		Assert.InRange(kid.position.x, 0, 5);
	}

	[Fact]
	public void CustomThemesShowTheirPicturesFromFiles()
	{
		Directory.CreateDirectory(Path.Combine(dir, "customData"));
		byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAAAAAC4HznGAAAADklEQVR4nGNoaGhgAGIADAgDAcWhuYYAAAAASUVORK5CYII=");
		// The same image is written for p1 to p5 only, so mine_p6 has no file.
		foreach (string picture in new[] { "p1", "p2", "p3", "p4", "p5" })
			File.WriteAllBytes(Path.Combine(dir, "customData", "mine_" + picture + ".png"), png);
		launched();
		start(customThemes);
		// The theme 'few' gets no toggle in the menu.
		Assert.Null(GameObject.Find("few"));
		Assert.Equal("Mine", find<Toggle>("mine").GetComponentInChildren<Text>().text);
		Texture2D preview = find<Image>("mine/container/subContainer/centerPicture").overrideSprite.texture;
		// The preview uses the loaded file's own size.
		Assert.Equal((3, 2), (preview.width, preview.height));
		run("tap mine", "tap startBtn");
		foreach (Card card in cards())
		{
			Sprite picture = card.transform.Find("frontImg/picture").GetComponent<Image>().overrideSprite;
			// A card whose file is missing has no sprite, so the null checks turn its width into
			// 0.
			Assert.Equal(card.pictureId == "mine_p6" ? 0 : 3, picture?.texture.width ?? 0);
		}
	}

	[Fact]
	public void TheFileBrowserListsPicturesAndLogsTheChosenOne()
	{
		string folder = Directory.CreateDirectory(Path.Combine(dir, "files")).FullName;
		foreach (string file in new[] { "img10.png", "img2.jpg", "c.jpeg", "notes.txt" })
			File.WriteAllText(Path.Combine(folder, file), "");
		string current = Directory.GetCurrentDirectory();
		// The file browser is expected to list the current directory; the finally block restores
		// it even when an assertion fails, since later tests share the process.
		Directory.SetCurrentDirectory(folder);
		try
		{
			launched();
			start();
			run("tap openFileBrowserBtn");
			// notes.txt is left out and names sort naturally, so img2.jpg comes before img10.png.
			Assert.Equal(new[] { "c.jpeg", "img2.jpg", "img10.png" }, children("Canvas/FileBrowser"));
			run("tap img2.jpg");
		}
		finally
		{
			Directory.SetCurrentDirectory(current);
		}
		// Choosing a file logs its full path and closes the browser.
		Assert.Contains("Loading " + Path.Combine(folder, "img2.jpg"), output.ToString());
		Assert.Null(GameObject.Find("FileBrowser"));
	}
}
