/*
 * Drives the whole game through GameTest's text commands (tap, wait, card, slide, show) and checks
 * start-up menus, the first-launch and guide screens, saved menu choices, matching, winning,
 * leaving through the side bar and skipping the menu. Each test first sets the saved settings or
 * the UI culture, then starts the scene, runs commands through Host and inspects objects found by
 * name.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameJobsTests : GameTest
{
	[Fact]
	public void StartUpBuildsTheMenusInTheSystemLanguage()
	{
		// The culture is set before start so the menus built at start-up come out in French;
		// GameTest's Dispose puts the old culture back.
		CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
		launched();
		// Three seconds instead of the default four leaves the splash screen still up; the
		// following one-second wait brings the total to four, and by then it is gone.
		start(seconds: 3);
		Assert.NotNull(GameObject.Find("splashScreen"));
		Assert.Equal("splashJingle", SoundManager.instance.efxSingleSource.clip.name);
		run("wait 1");
		Assert.Null(GameObject.Find("splashScreen"));
		Assert.Equal("Jouer", find<Text>("startLabel").text);
		Assert.Equal("Animaux", find<Toggle>("animals").GetComponentInChildren<Text>().text);
		// Child order is the order of the toggles; the first of each panel (12, random,
		// theme_random) is the one expected to be on.
		Assert.Equal(new[] { "12", "16", "20" }, children("cardNbPanel"));
		Assert.Equal(new[] { "random", "animals", "fruits" }, children("themePanel"));
		Assert.Equal(new[] { "theme_random", "back_blue", "back_red", "back_green" }, children("cardBackPanel"));
		Assert.True(find<Toggle>("12").isOn && find<Toggle>("random").isOn && find<Toggle>("theme_random").isOn);
	}

	[Fact]
	public void FirstLaunchShowsItsScreensThenTheGuide()
	{
		// Without launched() no alreadyLaunched flag is saved, which is what brings up both
		// first-launch screens.
		start();
		Assert.True(find<Canvas>("firstLaunchScreen").enabled && find<Canvas>("customInfoScreen").enabled);
		run("tap closeFirstLaunchBtn", "tap closeCustomInfoBtn", "wait 1.3");
		Assert.Null(GameObject.Find("firstLaunchScreen"));
		Assert.Equal("Choose how many cards", find<Text>("guideLabel").text);
		// Each nine-second wait lets the guide play before a button is tapped; after repeat, the
		// button canvas is disabled again.
		run("wait 9", "tap repeatGuideBtn");
		Assert.False(find<Canvas>("guideBtns").enabled);
		run("wait 9", "tap closeGuideBtn");
		Assert.Null(GameObject.Find("guideScreen"));
		// Settings saved during the first run survive the restart, so neither screen comes back.
		restart();
		Assert.Null(GameObject.Find("firstLaunchScreen"));
		Assert.Null(GameObject.Find("guideScreen"));
	}

	/// <summary>
	/// Numbers are days before today; 31 days back replays the guide and 30 does not, while a
	/// missing or unparsable date also replays it.
	/// </summary>
	[Theory]
	[InlineData(null, true)]
	[InlineData("malformed", true)]
	[InlineData("31", true)]
	[InlineData("30", false)]
	public void GuideReplaysWhenItsDateIsMissingMalformedOrOld(string lastTime, bool replays)
	{
		PlayerPrefs.SetString("alreadyLaunched", "yep");
		// Only a number is turned into a date, in the same yyyy/MM/dd invariant format the game
		// uses; any other text is stored as it is.
		if (lastTime != null)
			PlayerPrefs.SetString("lastTime", int.TryParse(lastTime, out int days)
				? DateTime.Today.AddDays(-days).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) : lastTime);
		start();
		run("wait 1.2");
		Assert.Equal(replays, GameObject.Find("guideScreen") != null);
		// When the guide does not replay, the stored date is expected to be rewritten to today,
		// e.g. the date 30 days back is replaced.
		Assert.Equal(replays ? "Choose how many cards" : today, replays ? find<Text>("guideLabel").text : PlayerPrefs.GetString("lastTime"));
	}

	[Fact]
	public void MenuChoicesAreSavedWhenAGameStarts()
	{
		launched();
		start(customThemes);
		// Sixteen cards need eight pictures, more than the six of 'mine', so its toggle is
		// disabled and the choice falls back to random; at twelve cards it fits again.
		run("tap mine", "tap 16");
		Assert.False(find<Toggle>("mine").interactable);
		Assert.True(find<Toggle>("random").isOn);
		run("tap 12");
		Assert.True(find<Toggle>("mine").interactable);
		run("tap fruits", "tap back_red", "tap startBtn");
		// The board is dealt from the chosen fruits theme only.
		Assert.All(cards(), card => Assert.StartsWith("fruits_", card.pictureId));
		restart();
		Assert.True(find<Toggle>("fruits").isOn && find<Toggle>("back_red").isOn && find<Toggle>("12").isOn);
	}

	[Fact]
	public void AMatchFadesBothCardsAndAMissTurnsThemBack()
	{
		launched();
		start();
		run("tap 20", "tap startBtn");
		Assert.Equal(20, cards().Length);
		Assert.All(cards(), card => Assert.StartsWith("animals_", card.pictureId));
		// The random card back is expected to be resolved to a real back sprite on the cards.
		Assert.NotEqual("theme_random", cards()[0].transform.Find("backImg").GetComponent<Image>().overrideSprite.name);
		Assert.True(SoundManager.instance.musicSource.isPlaying);
		string timer = find<Text>("timer").text;
		// Each group holds the 1-based board positions of the cards sharing one picture, so every
		// group should have exactly two.
		int[][] pairs = GameTest.pairs();
		Assert.All(pairs, pair => Assert.Equal(2, pair.Length));
		// Flipping one card from each of three different pairs is a miss; after 1.5 seconds no
		// card may still be face up.
		run("card " + pairs[0][0], "card " + pairs[1][0], "card " + pairs[2][0], "wait 1.5");
		Assert.Equal("noMatch", SoundManager.instance.efxSingleSource.clip.name);
		Assert.DoesNotContain(": up", show());
		run("card " + pairs[0][0], "card " + pairs[0][1], "wait 1.5");
		Assert.Equal("match", SoundManager.instance.efxSingleSource.clip.name);
		// Positions are 1-based, hence the minus one when indexing cards().
		Assert.Contains($"card {pairs[0][1]}: up {cards()[pairs[0][1] - 1].pictureId}, faded", show());
		Assert.NotEqual(timer, find<Text>("timer").text);
	}

	[Fact]
	public void WinningCongratulatesThenDealsANewBoardAndRestartsTheTimer()
	{
		launched();
		start();
		run("tap startBtn");
		Card[] first = cards();
		// Every pair is matched with 1.1 seconds between matches, emptying the board.
		foreach (int[] pair in pairs())
			run("card " + pair[0], "card " + pair[1], "wait 1.1");
		run("wait 1.3");
		Assert.True(find<Canvas>("congratScreen").enabled);
		Assert.StartsWith("congrats", SoundManager.instance.efxSource.clip.name);
		Assert.False(SoundManager.instance.musicSource.isPlaying);
		run("wait 4.5");
		Assert.False(find<Canvas>("congratScreen").enabled);
		Assert.Equal(12, cards().Length);
		// The new board must be made of new Card objects, none shared with the first deal.
		Assert.Empty(cards().Intersect(first));
		// The timer text starts with the whole seconds, so a fresh timer reads 0 before its size
		// tag.
		Assert.StartsWith("0<size=10>", find<Text>("timer").text);
		Assert.True(SoundManager.instance.musicSource.isPlaying);
	}

	[Fact]
	public void TheSideBarSliderGoesBackToTheMenuOnlyPastNineTenths()
	{
		launched();
		start();
		// A slide to 0.9 is below the threshold: the slider snaps back to 0 and the board of
		// twelve stays.
		run("tap startBtn", "slide menuSlider 0.9");
		Assert.Equal(12, cards().Length);
		Assert.Equal(0, find<Slider>("menuSlider").value);
		int[][] pairs = GameTest.pairs();
		// Leaving while a matched pair is still being checked must not let that pair finish the
		// game or keep the timer running.
		run("card " + pairs[0][0], "card " + pairs[0][1], "slide menuSlider 0.95");
		string timer = find<Text>("timer").text;
		run("wait 2.5");
		Assert.True(find<Canvas>("menuScreen").enabled);
		Assert.False(find<Canvas>("sideBar").enabled);
		Assert.Empty(cards());
		Assert.False(SoundManager.instance.musicSource.isPlaying);
		// The pair that was being checked and the timer stopped with the board.
		Assert.False(find<Canvas>("congratScreen").enabled);
		Assert.Equal(timer, find<Text>("timer").text);
		// A new game after going back must accept card taps and re-enable the slider.
		run("tap startBtn", "card 1", "wait 0.5");
		Assert.Contains("card 1: up", show());
		Assert.True(find<Slider>("menuSlider").interactable);
	}

	[Fact]
	public void SkipMenuStartsAGameWhenTheSavedThemeCanFillTheBoard()
	{
		launched();
		start();
		run("tap skipMenuToggle", "tap startBtn");
		restart();
		Assert.True(find<Toggle>("skipMenuToggle").isOn);
		Assert.False(find<Canvas>("menuScreen").enabled);
		Assert.Equal(12, cards().Length);
		// Ending the scene before changing settings lets the next start read the edited values.
		Engine.End();
		PlayerPrefs.SetString("menuTheme", "fruits");
		// The test expects fruits not to fill a twenty-card board, so the menu is shown and
		// nothing is dealt.
		PlayerPrefs.SetInt("menuCardNb", 20);
		start();
		Assert.True(find<Canvas>("menuScreen").enabled);
		Assert.Empty(cards());
	}
}
