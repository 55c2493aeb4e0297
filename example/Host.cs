// The host's part, which Unity and the game's scene would hold: the objects that the scripts find by
// name with their components, the inspector values, the prefabs and the taps' wiring; and the typed
// commands that become taps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SolvaRel.SimpleFileBrowser.Scripts;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the scene in one pass and then drives it from text commands; roots holds the top-level
/// objects that show prints, and drops holds the handlers that a slide calls, so slides only work
/// after Build.
/// </summary>
public static class Host
{
	/// <summary>
	/// Top-level scene objects in build order; prefab() takes prefabs out again, and children never
	/// enter because add() parents them instead.
	/// </summary>
	static readonly List<GameObject> roots = new List<GameObject>();
	/// <summary>
	/// Slider handlers keyed by object name; the Slider here has no change event, so a slide sets
	/// the value and then calls the handler kept here.
	/// </summary>
	static readonly Dictionary<string, UnityAction> drops = new Dictionary<string, UnityAction>();

	public static void Build()
	{
		// Cleared so a repeated Build lists only its own objects; drops is not cleared, but its
		// entries are overwritten by name.
		roots.Clear();
		GameManager gm = add<GameManager>("GameManager", null);
		SoundManager sm = add<SoundManager>("SoundManager", null);
		// Each audio source lives on its own child object of the sound manager.
		sm.efxSource = add<AudioSource>("efxSource", sm);
		sm.efxSingleSource = add<AudioSource>("efxSingleSource", sm);
		sm.musicSource = add<AudioSource>("musicSource", sm);
		sm.musicSource.volume = 0.5f;

		add<Canvas>("splashScreen", null);
		add<BlackScreen>("blackScreen", null).gameObject.AddComponent<CanvasRenderer>();

		Canvas first = add<Canvas>("firstLaunchScreen", null);
		add<Text>("firstLaunchText", first);
		button("closeFirstLaunchBtn", first, gm.closeFirstLaunchScreen);

		Canvas custom = add<Canvas>("customInfoScreen", null);
		add<Text>("customInfoText", custom);
		// The slider's drop handler goes into drops instead of being wired to the slider.
		slider("getCustomVersionSlider", custom, gm.customVersionSliderDrop);
		button("closeCustomInfoBtn", custom, gm.closeCustomInfoScreen);

		Canvas guide = add<Canvas>("guideScreen", null);
		add<Image>("guideTopMask", guide);
		add<Image>("guideBottomMask", guide);
		add<Text>("guideLabel", guide);
		Canvas guideBtns = add<Canvas>("guideBtns", guide);
		button("repeatGuideBtn", guideBtns, gm.repeatGuide);
		button("closeGuideBtn", guideBtns, gm.closeGuide);

		Canvas menu = add<Canvas>("menuScreen", null);
		gm.cardsNbTG = panel("cardNbPanel", menu);
		gm.themeTG = panel("themePanel", menu);
		gm.themeTG.gameObject.AddComponent<GridLayoutGroup>();
		((RectTransform)gm.themeTG.transform).sizeDelta = new Vector2(600, 200);
		gm.cardBackTG = panel("cardBackPanel", menu);
		Toggle skip = add<Toggle>("skipMenuToggle", menu);
		skip.onValueChanged.AddListener(gm.onSkipMenuToggle);
		add<Text>("skipMenuLabel", skip);
		add<Text>("startLabel", button("startBtn", menu, () => gm.startGame()));
		button("genInfoBtn", menu, gm.displayGenInfo);
		button("trulyFreeBtn", menu, gm.displayTrulyFreeInfo);
		button("customizeInfoBtn", menu, gm.enterCustomizeScreen);
		button("twitterBtn", menu, gm.gotoTwitter);
		button("websiteBtn", menu, gm.visitWebsite);
		button("quitBtn", menu, gm.onQuitBtn);
		Button sound = button("soundBtn", menu, sm.soundToggle);
		add<Image>("soundOnIcon", sound);
		add<Image>("musicOffIcon", sound);
		add<Image>("soundOffIcon", sound);
		// The logo body carries a VelroRo behaviour; the frame loop moves the body and sends
		// OnTriggerEnter2D to its behaviours when it enters one of the two reset zones below.
		add<Rigidbody2D>("logoKid", menu).gameObject.AddComponent<VelroRo>();
		zone("resetLeft", menu, -300);
		zone("resetRight", menu, 300);

		add<Canvas>("boardScreen", null).gameObject.AddComponent<GridLayoutGroup>();

		Canvas side = add<Canvas>("sideBar", null);
		side.gameObject.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1024, 768);
		add<Image>("sideBarBg", side).rectTransform.sizeDelta = new Vector2(128, 768);
		slider("menuSlider", side, gm.menuSliderDrop);
		Image timerContainer = add<Image>("timerContainer", side);
		gm.timerContainer = timerContainer.rectTransform;
		gm.timer = add<Text>("timer", timerContainer);

		Canvas congrat = add<Canvas>("congratScreen", null);
		add<Image>("congratPic1", congrat);
		add<Image>("congratPic2", congrat);

		Canvas info = add<Canvas>("infoScreen", null);
		add<Text>("infoMainText", info);
		add<Text>("infoLowerText", info);
		button("closeInfoBtn", info, gm.closeInfoScreen);

		Canvas genInfo = add<Canvas>("genInfoScreen", null);
		add<Text>("genInfoText", genInfo);
		button("closeGenInfoBtn", genInfo, gm.closeGenInfo);

		Image alert = add<Image>("bg", add<Canvas>("alertPanel", null));
		add<Text>("alertLabel", alert);
		button("quitAppBtn", alert, gm.exitApp);
		add<Text>("alertCloseBtnLabel", button("alertCloseBtn", alert, gm.closeAlertPanel));

		DemoCaller demo = add<DemoCaller>("Canvas", null);
		demo.gameObject.AddComponent<Canvas>();
		button("openFileBrowserBtn", demo, demo.OpenFileBrowser);
		// The browser is built once and kept only as a prefab under Prefabs/FileBrowser;
		// DemoCaller reaches it through this field.
		demo.FileBrowserPrefab = prefab("Prefabs/FileBrowser", add<FileBrowser>("FileBrowser", null));

		gm.UILabelsXml = new List<TextAsset> { asset("labels_en.xml"), asset("labels_fr.xml"), asset("labels_nl.xml") };
		gm.picturesXml = asset("pictures.xml");
		gm.configXml = asset("config.xml");
		// No sprite is registered under these paths, so each load gives a blank placeholder named
		// after the path's last part, e.g. back_blue.
		gm.cardBacks = new[] { "theme_random", "back_blue", "back_red", "back_green" }.Select(n => Resources.Load<Sprite>("Sprites/" + n)).ToList();
		// Audio clips are bare named objects; the first element of a one-name list is the clip
		// itself.
		gm.splashJingle = clips("splashJingle")[0];
		gm.matchSound = clips("match")[0];
		gm.noMatchSound = clips("noMatch")[0];
		gm.cardFlips = clips("flip1", "flip2");
		gm.congratMusic = clips("congrats1", "congrats2");
		gm.ambianceMusic = clips("ambiance1", "ambiance2", "ambiance3");

		// Prefabs come last: each is built like a scene object, then prefab() removes it from
		// roots and registers it under its resource path, so it is neither shown nor run by the
		// frame loop.
		Toggle toggle = add<Toggle>("toggle", null);
		add<Image>("Image", toggle);
		prefab("Prefabs/toggle", toggle);
		Toggle themeToggle = add<Toggle>("toggleTheme", null);
		add<Text>("Label", themeToggle);
		add<Image>("Image", themeToggle);
		prefab("Prefabs/toggleTheme", themeToggle);
		Toggle customToggle = add<Toggle>("toggleCustomTheme", null);
		add<Text>("Label", customToggle);
		CanvasRenderer pictures = add<CanvasRenderer>("subContainer", add<CanvasGroup>("container", customToggle));
		add<Image>("leftPicture", pictures);
		add<Image>("centerPicture", pictures);
		add<Image>("rightPicture", pictures);
		prefab("Prefabs/toggleCustomTheme", customToggle);
		Card card = add<Card>("card", null);
		// The listener targets this Card; when the prefab is copied, the copy's button is rewired
		// to the copied Card.
		card.gameObject.AddComponent<Button>().onClick.AddListener(card.onClick);
		add<Image>("picture", add<Image>("frontImg", card));
		add<Image>("backImg", card);
		prefab("Prefabs/card", card);
	}

	/// <summary>
	/// Creates a named object with a component of type T and returns that component, so calls can
	/// nest; without a parent the object is recorded as a root, and with one it is moved under the
	/// parent's transform.
	/// </summary>
	static T add<T>(string name, Component parent) where T : Component, new()
	{
		GameObject g = new GameObject(name);
		if (parent == null)
			roots.Add(g);
		else
			g.transform.SetParent(parent.transform);
		return g.AddComponent<T>();
	}

	/// <summary>
	/// Takes the finished tree out of roots and registers it; the returned GameObject is what
	/// fields such as FileBrowserPrefab hold.
	/// </summary>
	static GameObject prefab(string path, Component root)
	{
		roots.Remove(root.gameObject);
		Resources.Register(path, root.gameObject);
		return root.gameObject;
	}

	/// <summary>
	/// Returns the button so labels or icons can be added as its children.
	/// </summary>
	static Button button(string name, Component parent, UnityAction tap)
	{
		Button b = add<Button>(name, parent);
		b.onClick.AddListener(tap);
		return b;
	}

	static void slider(string name, Component parent, UnityAction drop)
	{
		add<Slider>(name, parent);
		drops[name] = drop;
	}

	static ToggleGroup panel(string name, Component parent)
	{
		ToggleGroup group = add<ToggleGroup>(name, parent);
		group.gameObject.AddComponent<CanvasRenderer>();
		return group;
	}

	/// <summary>
	/// A reset zone is a tagged trigger box 100 wide and 1000 tall centred at x, e.g. x = 300
	/// covers x from 250 to 350 and y from -500 to 500.
	/// </summary>
	static void zone(string name, Component parent, float x)
	{
		BoxCollider2D box = add<BoxCollider2D>(name, parent);
		box.gameObject.tag = "VelroRoReset";
		box.size = new Vector2(100, 1000);
		box.transform.position = new Vector3(x, 0, 0);
	}

	static TextAsset asset(string file) =>
		new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", file))) { name = Path.GetFileNameWithoutExtension(file) };

	static List<AudioClip> clips(params string[] names) => names.Select(n => new AudioClip { name = n }).ToList();

	// One typed command: tap NAME, card N, slide NAME VALUE, key NAME, tilt X, wait SECONDS, show.
	// A frame passes after each.
	public static void Do(string line)
	{
		// Runs of spaces collapse, so a blank line has no words and returns through case null
		// without running a frame.
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		switch (words.FirstOrDefault())
		{
		case null:
			return;
		case "tap":
			tap(words[1], GameObject.Find(words[1]));
			break;
		case "card":
			// Cards are numbered from 1 in board order: card 3 taps the third card, and a number
			// past the end gives null, which is reported as nothing to tap together with the whole
			// command line.
			tap(line, cards().ElementAtOrDefault(int.Parse(words[1]) - 1)?.gameObject);
			break;
		case "slide":
			Slider slider = GameObject.Find(words[1])?.GetComponent<Slider>();
			// A slide only happens on a found, visible and interactable slider, and the value is
			// set before the handler is called.
			if (slider != null && shown(slider.gameObject) && slider.interactable)
			{
				slider.value = number(words[2]);
				drops[words[1]]();
			}
			else
				Console.WriteLine("nothing to slide: " + words[1]);
			break;
		case "key":
			// The key is only queued; the frame run at the end of Do moves it into the down set,
			// so GetKeyDown is true during that one frame.
			Input.Press(Enum.Parse<KeyCode>(words[1]));
			break;
		case "tilt":
			// The tilt stays until another tilt command or Engine.End resets it.
			Input.acceleration = new Vector3(number(words[1]), 0, 0);
			break;
		case "wait":
			// Runs the seconds times 60 frames, rounded, e.g. wait 1.5 runs 90 frames, then one
			// more after the switch.
			Engine.Run(number(words[1]));
			break;
		case "show":
			foreach (GameObject root in roots)
				show(root);
			AudioSource music = SoundManager.instance.musicSource;
			// Music counts as none when the source is not playing, even if it holds a clip.
			Console.WriteLine("music: " + (music.isPlaying ? music.clip.name : "none") + ", volume " + music.volume);
			// A source without a clip prints as an empty name.
			Console.WriteLine("sounds: " + SoundManager.instance.efxSingleSource.clip?.name + " " + SoundManager.instance.efxSource.clip?.name
				+ ", volume " + SoundManager.instance.efxSource.volume);
			break;
		default:
			Console.WriteLine("unknown command: " + line);
			return;
		}
		// One frame follows every command except a blank or unknown one, since 1/60 s divided by
		// the frame time rounds to one step.
		Engine.Run(Time.deltaTime);
	}

	/// <summary>
	/// Invariant culture, so 0.5 parses with a dot whatever the machine's locale.
	/// </summary>
	static float number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

	/// <summary>
	/// Only active cards are found, in the board's child order; this order numbers the cards for
	/// both card N and show.
	/// </summary>
	static Card[] cards() => GameObject.Find("boardScreen").GetComponentsInChildren<Card>();

	// A hidden canvas hides what it holds, and what is hidden can't be tapped.
	static bool shown(GameObject g)
	{
		// Walks from the object up to the top; any disabled Canvas on the way hides it, and no
		// other component is checked.
		for (Transform t = g.transform; t != null; t = t.parent)
			if (t.GetComponent<Canvas>() is Canvas canvas && !canvas.enabled)
				return false;
		return true;
	}

	static void tap(string name, GameObject g)
	{
		Toggle toggle = g?.GetComponent<Toggle>();
		Button button = g?.GetComponent<Button>();
		try
		{
			// A toggle takes precedence over a button on the same object; a toggle in a group can
			// only be turned on, so tapping one that is already on does nothing, while a loose
			// toggle flips; a non-interactable control ignores the tap without a message.
			if (g == null || !shown(g))
				Console.WriteLine("nothing to tap: " + name);
			else if (toggle != null && toggle.interactable)
				toggle.isOn = toggle.group != null || !toggle.isOn;
			else if (button != null && button.interactable)
				button.onClick.Invoke();
		}
		catch (Exception e)
		{
			// As Unity's event system does, a tap's exception is logged and the game goes on.
			Console.WriteLine(e.GetType().Name + ": " + e.Message);
		}
	}

	static void show(GameObject g)
	{
		// Null is also true for a destroyed object, through the == defined on Object, so a scene
		// ended by Engine.End prints nothing; an inactive object hides its whole subtree.
		if (g == null || !g.activeSelf)
			return;
		Canvas canvas = g.GetComponent<Canvas>();
		if (canvas != null && !canvas.enabled)
			return;
		// A canvas prints its name as a header, and its contents follow indented.
		if (canvas != null)
			Console.WriteLine("[" + g.name + "]");
		Card card = g.GetComponent<Card>();
		// A card prints one line and its children are not listed, e.g. card 2: down, or card 2: up
		// followed by its picture id.
		if (card != null)
		{
			// Face up means the front image has a positive x scale; faded means the back image's
			// alpha is below 1.
			bool up = card.transform.Find("frontImg").localScale.x > 0;
			bool faded = card.transform.Find("backImg").GetComponent<Image>().canvasRenderer.GetAlpha() < 1;
			// A card that is not on the board gets index -1 and prints as card 0.
			Console.WriteLine("  card " + (Array.IndexOf(cards(), card) + 1) + ": " + (up ? "up " + card.pictureId : "down") + (faded ? ", faded" : ""));
			return;
		}
		Text text = g.GetComponent<Text>();
		Toggle toggle = g.GetComponent<Toggle>();
		if (text != null && text.text != "")
			Console.WriteLine("  " + g.name + ": " + text.text);
		if (toggle != null)
			Console.WriteLine("  (" + (toggle.isOn ? "x" : " ") + ") " + g.name + (toggle.interactable ? "" : ", disabled"));
		if (g.GetComponent<Button>() != null)
			Console.WriteLine("  <" + g.name + ">");
		if (g.GetComponent<Slider>() is Slider slider)
			Console.WriteLine("  " + g.name + " = " + slider.value);
		if (g.GetComponent<Rigidbody2D>() != null)
			Console.WriteLine("  " + g.name + " at " + g.transform.position.x.ToString("0", CultureInfo.InvariantCulture));
		for (int i = 0; i < g.transform.childCount; i++)
			show(g.transform.GetChild(i).gameObject);
	}
}
