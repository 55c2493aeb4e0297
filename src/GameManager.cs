/*
 * Runs a pairs memory game as a single persistent MonoBehaviour. init finds the scene's UI
 * objects, picks a language and deserializes labels, themes and card-count configs from XML
 * assets; initMenu then builds toggles whose listeners set rows, columns, theme and card back.
 * killSplashScreen waits for the sound manager and the layout, then either jumps straight into a
 * game, plays the guide, or leaves the menu up. startGame saves the menu choices, fills the board
 * with shuffled pairs and starts the timer; cards report flips through registerTurn and
 * checkCardsRoutine settles each pair. When no cards are left, congratsRoutine celebrates,
 * rebuilds the board and restarts play, while menuSliderDrop leads back to the menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Xml.Serialization;

public class GameManager : MonoBehaviour {
	public delegate void OnConfirm ();
	public OnConfirm onConfirm;

	/// <summary>
	/// Board size starts at 3 x 4 = 12 cards, the same count loadMenuSettings uses when nothing is
	/// saved; setCardNb overwrites both from the chosen CardConfig.
	/// </summary>
	private int rows = 3, columns = 4;
	/// <summary>
	/// -1 means no ambiance track has been picked yet, so the first draw in startGame is always
	/// accepted.
	/// </summary>
	private int currentMusicIndex = -1;

	public Text debugText;
	
	// Menu
	
	private BlackScreen blackScreen;
	private Canvas infoScreen, menuScreen, genInfoScreen, guideScreen, congratScreen;
	private List<Image> congratPics;
	private CanvasRenderer cardNbPanel, themePanel, cardBackPanel;
	private Canvas alertPanel;
	private Canvas boardScreen, sideBar;
	private GridLayoutGroup boardLayout, themeMenuLayout;
	private Slider menuSlider;
	private VelroRo velroRo;

	public List<Sprite> cardBacks;
	public List<TextAsset> UILabelsXml;
	public TextAsset picturesXml;
	public TextAsset configXml;
	public ToggleGroup cardsNbTG, themeTG, cardBackTG;
	
	private string lang;
	private Config config;
	private List<Label> UILabels;
	private List<Theme> themes;
	
	// Game 
	
	private Card firstCard, secondCard;
	/// <summary>
	/// cards holds every card on the board so wipeBoard can destroy them; cardsLeft holds only the
	/// unmatched ones, and its reaching zero ends the round.
	/// </summary>
	private List<Card> cards, cardsLeft;
	/// <summary>
	/// Set while a second card is being compared and cleared when checkCardsRoutine or returnToMenu
	/// finishes with the pair.
	/// </summary>
	public bool cardsLocked = false;

	/// <summary>
	/// When set, populateBoard draws the theme or back at game start instead of using currentTheme
	/// or currentBack.
	/// </summary>
	private bool randomTheme, randomBack;
	private Sprite currentBack;
	private Theme currentTheme;
	
	private RectTransform themePanelRT;
	private int themeRows, themeCols;

	/// <summary>
	/// Width of the side bar background in screen pixels, used as left padding and subtracted from
	/// the width given to board cells.
	/// </summary>
	private int sideBarRealSize;
	
	
	public SoundManager sound;
	public AudioClip splashJingle;
	public AudioClip matchSound, noMatchSound;
	public List<AudioClip> cardFlips;
	public List<AudioClip> congratMusic;
	public List<AudioClip> ambianceMusic;
	
	public Text timer;
	public RectTransform timerContainer;
	/// <summary>
	/// timeInit is the Time.time at which the current timer run began; time is the last elapsed
	/// value shown.
	/// </summary>
	private float timeInit, time = 0;
	private bool gameOn;
	
	// Custom 
	
	private Canvas customInfoScreen;
	private Slider getCustomVersionSlider;
	
	// Use this for initialization

	public static GameManager instance = null;
	/// <summary>
	/// Keeps the first GameManager as the shared instance and destroys any later one, then keeps
	/// the screen awake and builds the menu.
	/// </summary>
	void Awake () {
		//Check if instance already exists

		if (instance == null)
		//if not, set instance to this
			instance = this;

		//If instance already exists and it's not this:
		else if (instance != this)
		//Then destroy this. This enforces our singleton pattern, meaning there can only ever be one instance 
		//of a GameManager.
			Destroy(gameObject);   
		//Sets this to not be destroyed when reloading scene
		DontDestroyOnLoad(gameObject);

		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		init ();
	}


	/// <summary>
	/// Finds every UI object by name, so it must run before any menu or game method touches those
	/// fields; a scene object missing its expected name makes GetComponent fail here.
	/// </summary>
	void init(){
		// CUSTOM

		Destroy (GameObject.Find ("customizeBtn"));
		Destroy (GameObject.Find ("customizeScreen"));
		Destroy (GameObject.Find ("customTag"));

		customInfoScreen = GameObject.Find ("customInfoScreen").GetComponent<Canvas> ();
		getCustomVersionSlider = GameObject.Find ("getCustomVersionSlider").GetComponent<Slider> ();
		// The alreadyLaunched key is written by closeFirstLaunchScreen, so from the second launch
		// on the first-launch screen is removed and the custom info screen starts hidden.
		if (PlayerPrefs.HasKey ("alreadyLaunched")) {
			Destroy(GameObject.Find("firstLaunchScreen"));
			customInfoScreen.enabled = false;
		}


		// MENU
		
		infoScreen = GameObject.Find("infoScreen").GetComponent<Canvas>();
		blackScreen = GameObject.Find("blackScreen").GetComponent<BlackScreen>();
		menuScreen = GameObject.Find("menuScreen").GetComponent<Canvas>();
		genInfoScreen = GameObject.Find("genInfoScreen").GetComponent<Canvas>();
		guideScreen = GameObject.Find("guideScreen").GetComponent<Canvas>();
		congratScreen = GameObject.Find("congratScreen").GetComponent<Canvas>();
		sideBar = GameObject.Find("sideBar").GetComponent<Canvas>();
		cardNbPanel = GameObject.Find("cardNbPanel").GetComponent<CanvasRenderer>();
		themePanel = GameObject.Find("themePanel").GetComponent<CanvasRenderer>();
		cardBackPanel = GameObject.Find("cardBackPanel").GetComponent<CanvasRenderer>();
		alertPanel = GameObject.Find("alertPanel").GetComponent<Canvas>();
		boardScreen = GameObject.Find("boardScreen").GetComponent<Canvas>();
		
		boardLayout = boardScreen.GetComponent<GridLayoutGroup>();
		themeMenuLayout = themePanel.GetComponent<GridLayoutGroup>();
		
		genInfoScreen.enabled = false;
		infoScreen.enabled = false;
		congratScreen.enabled = false;
		congratPics = new List<Image>();
		congratPics.AddRange (congratScreen.GetComponentsInChildren<Image>());
		// Congratulation pictures start at zero scale; congratsRoutine grows one of them and
		// shrinks it back to zero.
		foreach(Image congratPic  in congratPics){
			congratPic.rectTransform.localScale = new Vector3(0,0,1);
		}
		alertPanel.enabled = false;
		sideBar.enabled = false;
		
		menuSlider = GameObject.Find ("menuSlider").GetComponent<Slider> ();
		velroRo = GameObject.Find ("logoKid").GetComponent<VelroRo> ();
		
		cards = new List<Card>();
		cardsLeft = new List<Card>();

		// Only French and Dutch get their own labels; every other system language falls back to
		// English.
		switch (Application.systemLanguage.ToString()) {
		case "French":
			lang = "fr";
			break;
		case "Dutch":
			lang = "nl";
			break;
		default:
			lang = "en";
			break;
		}

		// Picks the label asset whose name contains "_" plus the language code, for example "_nl";
		// the Label entries then fill any Text on a GameObject named by attributeTo.
		TextAsset t = UILabelsXml.Find(x => x.name.Contains("_"+lang));
		XmlSerializer serializer = new XmlSerializer(typeof(List<Label>));
		using (TextReader reader = new StringReader(t.text)){
			UILabels = (List<Label>)serializer.Deserialize(reader);
		}

		foreach(Label l in UILabels){
			if(l.attributeTo != null){
				GameObject go = GameObject.Find(l.attributeTo);
				if(go != null){
					Text txt = go.GetComponent<Text>();
					if(txt != null)
						txt.text = l.value;
				}
			}
		}
		
		// A "random" pseudo-theme with no pictures goes first so it gets a menu toggle; because
		// its picture count is 0, the filter in populateBoard never draws it as a real theme.
		Theme randomTheme = new Theme();
		randomTheme.key = "random";
		randomTheme.pictures = new List<Picture>();

		themes = new List<Theme> ();
		themes.Add (randomTheme);
		serializer = new XmlSerializer(typeof(List<Theme>));
		using (TextReader reader = new StringReader(picturesXml.text)) 
			themes.AddRange((List<Theme>)serializer.Deserialize(reader));
		// Themes marked premium are dropped before any menu button is built.
		themes.RemoveAll (x => x.premium == 1);

		serializer = new XmlSerializer(typeof(Config));
		using (TextReader reader = new StringReader(configXml.text)) 
			config = (Config)serializer.Deserialize(reader);
		
		themePanelRT = themePanel.GetComponent<RectTransform>();

		RectTransform sideBarBG = sideBar.transform.Find ("sideBarBg").GetComponent<RectTransform> ();
		// Converts the side bar width from canvas reference units to pixels by the ratio of screen
		// height to reference height, as the scaler matches on height. Example: screen 1080 high,
		// reference 768, background 100 wide gives floor(1080 / 768 * 100) = 140.
		sideBarRealSize = Mathf.FloorToInt ((float)Screen.height / sideBar.GetComponent<CanvasScaler> ().referenceResolution.y * sideBarBG.rect.width);
		boardLayout.padding = new RectOffset (sideBarRealSize,0,0,0);

		blackScreen.FadeOut(0.5f);
		
		initMenu();
	}
	
	/// <summary>
	/// Builds one toggle per card count, theme and card back, then restores saved choices; the
	/// toggles' names carry the value their listener passes on, so loadMenuSettings can find them
	/// by name.
	/// </summary>
	void initMenu(){
		
		foreach(CardConfig cc in config.cardConfigs){
			GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/toggle"));
			go.transform.SetParent(cardNbPanel.transform);
			go.transform.localScale = Vector3.one;
			
			Toggle toggle = go.GetComponent<Toggle>();
			toggle.name = cc.nb.ToString();
			toggle.group = cardsNbTG;
			// Fires on both on and off changes, which is harmless since only the count of the
			// toggle being switched is parsed from its name.
			toggle.onValueChanged.AddListener((bool a) => setCardNb(int.Parse(toggle.name)));
			
			foreach(Image i in toggle.GetComponentsInChildren<Image>()){
				if(i.name == "Image")
					i.overrideSprite = Resources.Load<Sprite>("Sprites/config_"+cc.nb);
			}
		}
		
		foreach(Theme theme in themes)
			addThemeMenuBtn(theme);
		
		foreach(Sprite sprite in cardBacks){
			GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/toggle"));
			go.transform.SetParent(cardBackPanel.transform);
			go.transform.localScale = Vector3.one;
			
			Toggle toggle = go.GetComponent<Toggle>();
			toggle.name = sprite.name;
			toggle.group = cardBackTG;
			toggle.onValueChanged.AddListener((bool a) => setCardBack(toggle.name));
			
			foreach(Image i in toggle.GetComponentsInChildren<Image>()){
				if(i.name == "Image")
					i.overrideSprite = sprite;
			}
		}
		
		// Must follow the toggle creation, as it selects toggles by name under the three panels.
		loadMenuSettings();
		StartCoroutine (killSplashScreen ());
	}

	IEnumerator killSplashScreen(){

		// Polls every 0.1 s until the SoundManager has set its instance, since it may wake after
		// this object.
		while (sound == null) {
			sound = SoundManager.instance;
			yield return new WaitForSeconds (0.1f);
		}
		sound.PlaySingle (splashJingle);
		yield return new WaitForSeconds (3);
		// Waits until the layout has given the theme panel a real size before the grid cell sizes
		// are computed from it.
		while(themePanelRT.rect.width <0)
			yield return new WaitForSeconds(0.1f);
		updateThemeMenuGrid ();
		blackScreen.FadeIn (0.5f);
		yield return new WaitForSeconds (0.5f);
		Destroy(GameObject.Find("splashScreen"));

		bool isAppsStore = false;
		isAppsStore = true;

		// With skipMenu on, the game starts at once only if the restored theme is random or has at
		// least half as many pictures as there are cards; otherwise the menu stays.
		if(PlayerPrefs.GetInt("skipMenu") == 1){
			GameObject.Find("skipMenuToggle").GetComponent<Toggle>().isOn = true;
			Destroy(guideScreen.gameObject);
			if(randomTheme||(currentTheme!=null&&currentTheme.pictures.Count*2 >= rows*columns)) {
				startGame();
			}
		} else if(PlayerPrefs.HasKey("alreadyLaunched") || !isAppsStore){
			// 9999 when no date is stored and 999 when the stored date is not three parts; both
			// exceed 30 so the guide is shown.
			double d = 9999;
			if(PlayerPrefs.HasKey("lastTime")){
				// The date is written as "yyyy/MM/dd" with the invariant culture, whose date
				// separator is '/', so the parts come back as year, month, day.
				string[] dates = PlayerPrefs.GetString("lastTime").Split('/');
				if(dates.Length != 3)
					d = 999;
				else{
					DateTime todaysDate = DateTime.Today;
					DateTime compareTo = new DateTime(int.Parse(dates[0]),int.Parse(dates[1]),int.Parse(dates[2]));
					d = (todaysDate - compareTo).TotalDays;
				}
			}
			
			// The guide replays when more than 30 days have passed since it was last closed;
			// otherwise it is removed and today is stored.
			if(d > 30){
				StartCoroutine(guideRoutine(true));
			} else {
				Destroy(guideScreen.gameObject);
				PlayerPrefs.SetString("lastTime", DateTime.Today.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
			}
		}
		
		blackScreen.FadeOut (0.5f);
		
	}
	
	/// <summary>
	/// Animates two masks over the menu in four steps of ten frames each, showing guide1 to guide4
	/// for two seconds apiece, then shows the guide buttons. The starting sizes and position are
	/// reset first so repeatGuide can replay it from the beginning.
	/// </summary>
	IEnumerator guideRoutine(bool waitBeforeYouStart = false){
		float wait = 2;
		
		Image topMask = GameObject.Find("guideTopMask").GetComponent<Image>();
		Image bottomMask = GameObject.Find("guideBottomMask").GetComponent<Image>();
		Text label = GameObject.Find("guideLabel").GetComponent<Text>();
		Canvas guideBtns = GameObject.Find("guideBtns").GetComponent<Canvas>();
		
		guideBtns.enabled = false;
		label.alignment = TextAnchor.UpperCenter;
		label.text = "";
		label.rectTransform.anchoredPosition = new Vector2(0,60);
		topMask.rectTransform.sizeDelta = new Vector2 (0,152f);
		bottomMask.rectTransform.sizeDelta = new Vector2 (0,348f);
		
		if(waitBeforeYouStart)
			yield return new WaitForSeconds(1);
		
		// Ten steps of -8.2 shrink the top mask from 152 to 70 high.
		for (int i=0; i<10; i++) {
			topMask.rectTransform.sizeDelta += new Vector2(0,-8.2f);
			yield return new WaitForEndOfFrame();
		}
		label.text = getLabel("guide1");
		yield return new WaitForSeconds(wait);
		label.text = "";
		
		for (int i=0; i<10; i++) {
			topMask.rectTransform.sizeDelta += new Vector2(0,8.4f);
			bottomMask.rectTransform.sizeDelta += new Vector2(0,-19.3f);
			label.rectTransform.anchoredPosition += new Vector2(0,6f);
			yield return new WaitForEndOfFrame();
		}
		label.text = getLabel("guide2");
		yield return new WaitForSeconds(wait);
		label.text = "";
		
		for (int i=0; i<10; i++) {
			topMask.rectTransform.sizeDelta += new Vector2(0,19f);
			bottomMask.rectTransform.sizeDelta += new Vector2(0,-8.4f);
			label.rectTransform.anchoredPosition -= new Vector2(0,19f);
			yield return new WaitForEndOfFrame();
		}
		label.text = getLabel("guide3");
		yield return new WaitForSeconds(wait);
		
		label.alignment = TextAnchor.UpperRight;
		label.text = "";
		for (int i=0; i<10; i++) {
			topMask.rectTransform.sizeDelta += new Vector2(0,8.5f);
			bottomMask.rectTransform.sizeDelta += new Vector2(-18,0f);
			label.rectTransform.anchoredPosition -= new Vector2(0,8.5f);
			yield return new WaitForEndOfFrame();
		}
		label.text = getLabel("guide4");
		yield return new WaitForSeconds(wait);
		label.text = "";
		
		for (int i=0; i<10; i++) {
			bottomMask.rectTransform.sizeDelta += new Vector2(18,0f);
			yield return new WaitForEndOfFrame();
		}
		
		guideBtns.enabled = true;
	}
	
	public void repeatGuide(){
		StartCoroutine (guideRoutine());
	}
	
	public void closeGuide(){
		PlayerPrefs.SetString("lastTime", DateTime.Today.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
		Destroy(guideScreen.gameObject);
	}

	void addThemeMenuBtn(Theme theme){
		
		// A customId of -1 marks a built-in theme; any other value is a custom theme whose
		// pictures are loaded from files.
		bool isCustomTheme = theme.customId != -1;
		
		// Custom themes need at least three pictures, both to be playable and because their button
		// shows pictures 0, 1 and 2; with fewer, no button is made.
		if(!isCustomTheme || theme.pictures.Count > 2){
			
			GameObject go = (GameObject)(isCustomTheme ? Instantiate(Resources.Load("Prefabs/toggleCustomTheme")) : Instantiate(Resources.Load("Prefabs/toggleTheme")));
			go.transform.SetParent(themePanel.transform);
			go.transform.localScale = Vector3.one;
			
			if(isCustomTheme){
				loadPicture(go.transform.Find("container/subContainer/leftPicture").GetComponent<Image>(), "customData/"+theme.key+"_"+theme.pictures[1].key+".png");
				loadPicture(go.transform.Find("container/subContainer/centerPicture").GetComponent<Image>(), "customData/"+theme.key+"_"+theme.pictures[0].key+".png");
				loadPicture(go.transform.Find("container/subContainer/rightPicture").GetComponent<Image>(), "customData/"+theme.key+"_"+theme.pictures[2].key+".png");
			}
			
			Toggle toggle = go.GetComponent<Toggle>();
			toggle.name = theme.key;
			toggle.group = themeTG;
			toggle.GetComponentInChildren<Text>().text = isCustomTheme ? theme.customLabel : getLabel(theme.key);
			// Only a toggle switching on changes the theme, so the toggle being turned off in the
			// group does not override the new choice.
			toggle.onValueChanged.AddListener((bool a) => {if(toggle.isOn) setTheme(toggle.name);});
			
			foreach(Image i in toggle.GetComponentsInChildren<Image>()){
				if(i.name == "Image")
					i.overrideSprite = Resources.Load<Sprite>("Sprites/theme_"+theme.key);
			}
		}
		
	}
	
	/// <summary>
	/// Uses one row for up to six themes and two rows beyond that, spreading the themes over
	/// ceil(count / rows) columns. Example: 9 themes give 2 rows and 5 columns, each cell a fifth
	/// of the panel width and half of its height less 6.
	/// </summary>
	void updateThemeMenuGrid (){
		int nbThemes = themePanel.transform.childCount;
		themeRows = nbThemes > 6 ? 2 : 1;
		themeCols = Mathf.CeilToInt ((float)nbThemes / themeRows);
		themeMenuLayout.cellSize = new Vector2 (themePanelRT.rect.width / themeCols, (themePanelRT.rect.height - 6) / themeRows);
	}

	// CUSTOMIZE

	public void enterCustomizeScreen(){
		customInfoScreen.enabled = true;
	}

	public void closeFirstLaunchScreen(){
		PlayerPrefs.SetString ("alreadyLaunched","yep");
		Destroy (GameObject.Find ("firstLaunchScreen"));
	}

	public void closeCustomInfoScreen(){
		customInfoScreen.enabled = false;
		if(guideScreen != null && guideScreen.enabled)
			StartCoroutine (guideRoutine (true));
	}

	/// <summary>
	/// Dragging the slider past 0.8 opens a web page for the current language; either way the
	/// slider snaps back to 0.
	/// </summary>
	public void customVersionSliderDrop(){
		if (getCustomVersionSlider.value > 0.8f)
			Application.OpenURL ("http://www.studio-games.example/links/get-memory-" + lang);
		getCustomVersionSlider.value = 0;
	}

	
	public void displayGenInfo(){
		genInfoScreen.enabled = true;
	}
	
	public void closeGenInfo(){
		genInfoScreen.enabled = false;
	}
	
	public void gotoTwitter(){
		Application.OpenURL ("https://www.twitter.com/ExampleStudio");
	}
	
	public void displayTrulyFreeInfo(){
		infoScreen.transform.Find ("infoMainText").GetComponent<Text> ().text = getLabel("trulyFreeInfo");
		infoScreen.transform.Find ("infoLowerText").GetComponent<Text> ().text = getLabel("buyPremiumInfo");
		infoScreen.enabled = true;
	}
	public void visitWebsite(){
		Application.OpenURL ("http://www.studio-games.example/"+lang);
	}
	
	public void closeInfoScreen(){
		infoScreen.enabled = false;
	}
	
	/// <summary>
	/// Reads a PNG or JPG from the persistent data folder; LoadImage resizes the 2 x 2 placeholder
	/// texture to the file's size. The sprite's pivot is the top-left corner at 100 pixels per
	/// unit. A missing file leaves the image unchanged.
	/// </summary>
	public void loadPicture(Image container, string path){
		
		if(File.Exists(Application.persistentDataPath + "/" + path)){
			Texture2D texture = new Texture2D(2,2,TextureFormat.BGRA32,false); 
			byte[] bytes = File.ReadAllBytes(Application.persistentDataPath + "/" + path);
			texture.LoadImage(bytes);
			Sprite sprite = Sprite.Create(texture, new Rect (0f,0f,texture.width,texture.height), new Vector2(0f,1f), 100f);
			container.overrideSprite = sprite;
		}
	}
	
	/// <summary>
	/// Looks up the CardConfig whose nb equals the card count and takes its rows and columns from
	/// it.
	/// </summary>
	public void setCardNb(int nb){

		CardConfig cc = config.cardConfigs.Find (x => x.nb == nb);
		rows = cc.rows;
		columns = cc.columns;

		foreach(Theme theme in themes){
			// A custom theme stays selectable only if it has at least half as many pictures as
			// cards, e.g. 6 for 12 cards; if the selected one becomes too small, the random theme
			// is selected instead.
			if (theme.pictures.Count > 2 && theme.customId != -1) {
				Toggle currentThemeToggle = themePanel.transform.Find (theme.key).GetComponent<Toggle>();
				enableCustomThemeToggle(currentThemeToggle,theme.pictures.Count >= nb / 2);
				if(!currentThemeToggle.interactable && currentThemeToggle.isOn){
					themePanel.transform.Find ("random").GetComponent<Toggle>().isOn = true;
				}
			}
		}
	}
	
	public void setTheme(string theme){
		if(theme != "random"){
			randomTheme = false;
			currentTheme = themes.Find(x => x.key == theme);
		} else {
			randomTheme = true;
		}
	}
	
	public void setCardBack(string back){
		// "theme_random" is the card back name that means pick a back at game start.
		if(back != "theme_random"){
			randomBack = false;
			currentBack = cardBacks.Find(x => x.name == back);
		} else {
			randomBack = true;
		}
	}
	
	/// <summary>
	/// Disabled custom theme toggles are dimmed: label to 0.7 alpha and picture container to 0.5,
	/// both restored to 1 when enabled again.
	/// </summary>
	void enableCustomThemeToggle(Toggle toggle, bool yes){
		if(yes){
			toggle.interactable = true;
			toggle.transform.Find("Label").GetComponent<Text>().CrossFadeAlpha(1,0,true);
			toggle.transform.Find("container").GetComponent<CanvasGroup>().alpha = 1;
		} else {
			toggle.interactable = false;
			toggle.transform.Find("Label").GetComponent<Text>().CrossFadeAlpha(0.7f,0,true);
			toggle.transform.Find("container").GetComponent<CanvasGroup>().alpha = 0.5f;
		}
	}
	
	/// <summary>
	/// withDelay is used by congratsRoutine, which rebuilds the board while the celebration is
	/// still showing and starts the timer and music itself afterwards.
	/// </summary>
	public void startGame(bool withDelay = false){
		saveMenuSettings();
		populateBoard();
		
		// Draws a track at random and, if it equals the previous one, takes the next track,
		// wrapping to 0. Example: 3 tracks, previous 2, draw 2 gives 3, which wraps to 0.
		int i = UnityEngine.Random.Range(0,ambianceMusic.Count);
		if(i != currentMusicIndex){
			currentMusicIndex = i;
		}else{
			currentMusicIndex = i+1;
			if(currentMusicIndex >= ambianceMusic.Count)
				currentMusicIndex = 0;
		}
		
		// Music is started here only when coming from the menu; between rounds congratsRoutine
		// plays the chosen track.
		if(menuScreen.enabled){
			velroRo.reset();
			sound.PlayMusic(ambianceMusic[currentMusicIndex]);
		}
		menuScreen.enabled = false;
		sideBar.enabled = true;

		if(!withDelay){
			gameOn = true;
			StartCoroutine(UpdateTimer());
		}
	}
	
	/// <summary>
	/// Shows elapsed time since the run began, updated after each physics step, until gameOn is
	/// cleared.
	/// </summary>
	public IEnumerator UpdateTimer(){
		SetTimer(0);
		timeInit = Time.time;
		while(gameOn){
			yield return new WaitForFixedUpdate();
			SetTimer(Time.time - timeInit);
		}
	}
	
	private void SetTimer(float t){
		time = t;
		// The quoted parts are literal rich-text tags around the tenths, so 12.34 shows as 12,
		// then a smaller ".3"; the decimal separator follows the current culture.
		timer.text = time.ToString("###0'<size=10>'.0'</size>'");
	}
	
	void saveMenuSettings(){
		PlayerPrefs.SetInt("menuCardNb", rows*columns);
		// Stores the toggle names, "random" and "theme_random", for random choices so
		// loadMenuSettings can select the same toggles again.
		PlayerPrefs.SetString("menuTheme", randomTheme ? "random" : currentTheme.key);
		PlayerPrefs.SetString("menuCardBack", randomBack ? "theme_random" : currentBack.name);
		PlayerPrefs.Save();
	}

	void loadMenuSettings(){
		string cardTheme = PlayerPrefs.HasKey ("menuTheme") ? PlayerPrefs.GetString ("menuTheme") : "random";
		// securite : si null ou custom theme
		if (themePanel.transform.Find (cardTheme) == null) {
			cardTheme = "random";
		}
		themePanel.transform.Find (cardTheme).GetComponent<Toggle> ().isOn = true;

		string cardBack = PlayerPrefs.HasKey ("menuCardBack") ? PlayerPrefs.GetString ("menuCardBack") : "theme_random";
		cardBackPanel.transform.Find (cardBack).GetComponent<Toggle> ().isOn = true;

		int cardNb = PlayerPrefs.HasKey ("menuCardNb") ? PlayerPrefs.GetInt ("menuCardNb") : 12;
		cardNbPanel.transform.Find (cardNb.ToString ()).GetComponent<Toggle> ().isOn = true;
		// Setting isOn on a toggle that is already on raises no change event, so the count is
		// applied here to make sure rows, columns and custom toggles follow the saved value.
		setCardNb (cardNb);

	}
	
	void populateBoard(){
		// Cells share the screen width left of the side bar by integer division. Example: 1920
		// wide with a 140 side bar and 4 columns gives cells 445 wide; 1080 high over 3 rows gives
		// 360.
		boardLayout.cellSize = new Vector2 ((Screen.width - sideBarRealSize) / columns, Screen.height / rows);
		
		List<Picture> temp = new List<Picture>();
		
		if(randomTheme){
			// Only themes with at least half as many pictures as cards can be drawn, which
			// excludes the empty random pseudo-theme.
			List<Theme> availableThemes = themes.FindAll(x => x.pictures.Count*2 >= rows*columns);
			currentTheme = availableThemes[UnityEngine.Random.Range(0,availableThemes.Count)];
		} 
		if(randomBack) {
			// Draws from index 1 up, so the first sprite in cardBacks is never chosen at random.
			currentBack = cardBacks[UnityEngine.Random.Range(1,cardBacks.Count)];
		}
		
		// Shuffles the theme's pictures in place, takes the first half-board count of them twice,
		// then shuffles those pairs. Example: 12 cards use 6 pictures, each placed twice.
		currentTheme.pictures = currentTheme.pictures.OrderBy(x => UnityEngine.Random.Range(0f,1f)).ToList();
		temp.AddRange(currentTheme.pictures.GetRange(0,Mathf.RoundToInt((rows*columns)/2)));
		temp.AddRange(currentTheme.pictures.GetRange(0,Mathf.RoundToInt((rows*columns)/2)));
		temp = temp.OrderBy(x => UnityEngine.Random.Range(0f,1f)).ToList();
		
		foreach(Picture pic in temp){
			GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/card"));
			go.transform.SetParent(boardScreen.transform);
			go.transform.localScale = Vector3.one;
			
			Card card = go.GetComponent<Card>();
			// Each card is identified by theme key and picture key joined by "_", which is the
			// pictureId compared in checkCardsRoutine.
			card.init(currentTheme.key+"_"+pic.key,currentBack,currentTheme.customId != -1);
			cards.Add(card);
			cardsLeft.Add(card);
		}
	}
	
	/// <summary>
	/// The first flip only records the card; the second locks the board and starts the comparison
	/// by name, so returnToMenu can stop it by that name.
	/// </summary>
	public void registerTurn(Card turnedCard){
		if(firstCard == null){
			firstCard = turnedCard;
			return;
		} 
		secondCard = turnedCard;
		cardsLocked = true;
		
		StartCoroutine("checkCardsRoutine");
	}
	
	/// <summary>
	/// Both outcomes wait 0.4 s before the sound. On a match, the selection is cleared and the
	/// board unlocked before the 0.6 s fade, so play can go on meanwhile; the local copies keep the
	/// two cards for the fade. On a miss, both cards turn back after a full second.
	/// </summary>
	IEnumerator checkCardsRoutine(){
		if(firstCard.pictureId == secondCard.pictureId){
			yield return new WaitForSeconds(0.4f);
			sound.PlaySingle(matchSound);
			
			Card firstCardAlt = firstCard;
			Card secondCardAlt = secondCard;
			
			cardsLeft.Remove(firstCard);
			cardsLeft.Remove(secondCard);
			
			if(cardsLeft.Count == 0){
				// Locking the menu slider once the last pair is found keeps the player from
				// leaving during the celebration; congratsRoutine unlocks it.
				menuSlider.interactable = false;
			}
			
			firstCard = null;
			secondCard = null;
			cardsLocked = false;
			
			yield return new WaitForSeconds(0.6f); 
			firstCardAlt.fade();
			secondCardAlt.fade();
			if(cardsLeft.Count == 0){
				gameOn = false;
				yield return new WaitForSeconds(1f);
				StartCoroutine(congratsRoutine());
			}
			
		} else {
			yield return new WaitForSeconds(0.4f);
			sound.PlaySingle(noMatchSound);
			yield return new WaitForSeconds(0.6f);
			
			firstCard.forceTurnOver();
			secondCard.forceTurnOver();
			firstCard = null;
			secondCard = null;
			cardsLocked = false;
		}
	}
	
	/// <summary>
	/// Highlights the final time, picks one congratulation picture and spins it in while it grows
	/// by 7 per second to 1.1, then rebuilds the board under it, shrinks it away and restarts the
	/// timer and music.
	/// </summary>
	IEnumerator congratsRoutine(){
		timerContainer.localScale = new Vector3(1.1f,1.1f,1.1f);
		timer.text = "<color='#00AEF6'>"+timer.text+"</color>";
		
		sound.StopMusic();
		Image congratPic = congratPics[UnityEngine.Random.Range(0,congratPics.Count)];
		congratScreen.enabled = true;
		sound.RandomizeSfx(congratMusic.ToArray());
		
		congratPic.rectTransform.Rotate(new Vector3(0,0,0));
		
		while(congratPic.rectTransform.localScale.x < 1.1){
			// Rotation follows scale, reaching the full 360 degrees once the scale passes 1.
			congratPic.rectTransform.eulerAngles =  new Vector3(0,0,Mathf.Min(360,360 * congratPic.rectTransform.localScale.x));
			congratPic.rectTransform.localScale = congratPic.rectTransform.localScale + new Vector3(7*Time.deltaTime,7*Time.deltaTime,0);
			yield return new WaitForEndOfFrame();
		}
		
		congratPic.rectTransform.eulerAngles = Vector3.zero;
		congratPic.rectTransform.localScale = Vector3.one;
		
		yield return new WaitForSeconds(2);
		// The old cards are cleared before startGame so the new board does not add to the previous
		// one in the shared lists.
		wipeBoard();
		startGame(true);
		yield return new WaitForSeconds (2);
		
		while(congratPic.rectTransform.localScale.x > 0){
			congratPic.rectTransform.eulerAngles = new Vector3(0,0,Mathf.Max(0,360 * congratPic.rectTransform.localScale.x));
			congratPic.rectTransform.localScale = congratPic.rectTransform.localScale - new Vector3(7*Time.deltaTime,7*Time.deltaTime,0);
			yield return new WaitForEndOfFrame();
		}
		
		congratPic.rectTransform.localScale = new Vector3(0,0,1);
		congratScreen.enabled = false;
		menuSlider.interactable = true;
		timerContainer.localScale = Vector3.one;
		
		
		gameOn = true;
		StartCoroutine(UpdateTimer());
		sound.PlayMusic(ambianceMusic[currentMusicIndex]);
	}
	
	/// <summary>
	/// Destroys every card still on the board, matched or not, and empties both lists.
	/// </summary>
	void wipeBoard(){
		foreach(Card card in cards)
			Destroy(card.gameObject);
		cards.Clear();
		cardsLeft.Clear();
	}
	
	/// <summary>
	/// Only a drag past 0.9 returns to the menu; the slider always snaps back to 0.
	/// </summary>
	public void menuSliderDrop(){
		if(menuSlider.value > 0.9f){
			returnToMenu();
		}
		menuSlider.value = 0;
	}
	
	void returnToMenu(){
		// A pair still being checked and the timer belong to the board that is wiped here.
		StopCoroutine("checkCardsRoutine");
		firstCard = null;
		secondCard = null;
		cardsLocked = false;
		gameOn = false;
		sound.StopMusic();
		sound.StopSfx();
		wipeBoard();
		menuScreen.enabled = true;
		sideBar.enabled = false;
	}
	
	public void onSkipMenuToggle(bool skip){
		PlayerPrefs.SetInt("skipMenu",skip?1:0);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Escape closes any open info screen, but not while the alert panel is shown.
	/// </summary>
	void Update(){
		if(Input.GetKeyDown(KeyCode.Escape)){
			bool isAnyAlertActive = false;
			if(!alertPanel.enabled && !isAnyAlertActive){
				if(genInfoScreen.enabled){
					closeGenInfo();
				}
				if(infoScreen.enabled){
					closeInfoScreen();
				}
				if(customInfoScreen.enabled){
					closeCustomInfoScreen();
				}
			}
		}
	}

	// alert 
	public void onQuitBtn(){
		alert(getLabel("confirmExit"),true); 
	}
	
	/// <summary>
	/// The quit button appears only for the exit confirmation, where the close button reads cancel;
	/// for plain messages it reads ok.
	/// </summary>
	public void alert(string msg, bool confirmQuit = false){
		alertPanel.transform.Find("bg/quitAppBtn").GetComponent<Button>().gameObject.SetActive(confirmQuit);
		alertPanel.transform.Find("bg/alertCloseBtn/alertCloseBtnLabel").GetComponent<Text>().text = confirmQuit ? getLabel("cancel") : getLabel("ok");
		alertPanel.transform.Find("bg/alertLabel").GetComponent<Text>().text = msg;
		alertPanel.enabled = true;
	}
	
	public void closeAlertPanel(){
		alertPanel.transform.Find("bg/alertLabel").GetComponent<Text>().text = "";
		alertPanel.enabled = false;
	}

	/// <summary>
	/// A key missing from the loaded labels makes Find return null, so reading value then throws.
	/// </summary>
	public string getLabel(string key){
		return UILabels.Find(x => x.key.Equals(key)).value;
	}
	
	public void exitApp(){
		Debug.Log ("Quitting app");
		Application.Quit ();
	}
	
}
