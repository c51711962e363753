/*
 * Loads per-language key/value text tables from CSV resources into a static dictionary and returns
 * formatted strings by key. At Awake it builds the list of main-menu bubble phrases and attaches
 * each phrase's getters to its key. It then pairs language names with text assets and loads the
 * table for the device language; the saved language is applied later through the first-load
 * callback. GetLocalizedText looks a key up, fills its {n} placeholders from caller arguments or
 * from the getters bound to that key, and turns literal "\n" into newlines. SwitchLanguage reloads
 * the table and tells every registered LocalizedText to refresh; lookups need LoadLocalizedText to
 * have run first, since the dictionary is null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Global = Mellarel.Global;
using ReadWriteCsv;
using UnityEngine;

public class LocalizationManager : MonoSingleton<LocalizationManager> {

	/// <summary>
	/// Set to true at the end of every LoadLocalizedText, even when the file was missing, and never
	/// set back to false.
	/// </summary>
	private static bool m_isReady = false;
	/// <summary>
	/// Returned by GetLocalizedText whenever the requested key is absent from the loaded table.
	/// </summary>
	private static string m_missingTextString = "##LOCALIZED TEXT NOT FOUND##";

	/// <summary>
	/// Parallel to m_languages: Awake pairs m_texts[i] with m_languages[i], so m_languages must
	/// have at least as many entries as this array.
	/// </summary>
	public TextAsset[] m_texts;

	/// <summary>
	/// Keyed by language name; LoadLocalizedText only checks the asset here for null and reads the
	/// actual bytes through Resources.Load.
	/// </summary>
	private Dictionary<string, TextAsset> m_textsDictionary = new Dictionary<string, TextAsset>();

	public string[] m_languages;
	/// <summary>
	/// Assigned only by SwitchLanguage, so it stays null after Awake's first load of the
	/// system-language table.
	/// </summary>
	public static string m_currentLanguage { get; private set; }

	/// <summary>
	/// Rebuilt from scratch by each LoadLocalizedText; each entry holds the raw format string and
	/// the getters copied from m_keyDelegateDictionary at load time.
	/// </summary>
	private static Dictionary<string, ValueInfo> m_localizedDictionary;
	/// <summary>
	/// Static, so it outlives the instance; BuildAllPhrases appends to it and CanDisplay searches
	/// it by key.
	/// </summary>
	private static List<Phrase> m_allPhrases = new List<Phrase>();
	/// <summary>
	/// Components that SwitchLanguage refreshes; filled and emptied through Register and
	/// Unregister.
	/// </summary>
	private List<LocalizedText> m_listLocalizedText = new List<LocalizedText>();

	/// <summary>
	/// Maps the internal language name to the name shown to players, exposed through
	/// NativeLanguages.
	/// </summary>
	private Dictionary<string, string> m_nativeLanguages = new Dictionary<string, string>(){
		{"french","Français"},
		{"english","English"}
	};

	/// <summary>
	/// Only French is mapped, so the indexer below turns every other system language into
	/// "english".
	/// </summary>
	private Dictionary<SystemLanguage, string> systemLanguages = new Dictionary<SystemLanguage, string>()
	{
		{ SystemLanguage.French, "french" }
	};

	/// <summary>
	/// Keys : le mot ou phrase en clé
	/// ValueInfo.DelegateGetParam(GetterFunction), 
	/// ValueInfo.DelegateGetParam(AnotherGetterFunction) : deux paramettres séparés par une virgule seront remplcés dans l'ordre ou ils sont écris dans les key
	/// </summary>
	private Dictionary<string, ValueInfo.DelegateGetParam[]> m_keyDelegateDictionary = new Dictionary<string, ValueInfo.DelegateGetParam[]>()
	{
        {"LEVEL_X", new ValueInfo.DelegateGetParam[]
        {
            //texte actuel
            () => SaveManager.PlayerSaveInfo.exp.ToString(),
            //texte a atteindre
            () => SaveManager.StepLevelUp.ToString(),
        }},
		{"LEVEL_X_SHORT", new ValueInfo.DelegateGetParam[]
		{
			//texte actuel
			() => SaveManager.PlayerSaveInfo.playerLevel.ToString()
		} },
        { "MAINCREATION_CREATEDPALACEBUTTON", new ValueInfo.DelegateGetParam[]
        {
            () => SaveManager.CreatedLevels.FindAll(x=>x.type != SaveManager.eLevelType.Evaluating).Count.ToString()
        }},
        { "MAINCREATION_FAVORITEDPALACEBUTTON", new ValueInfo.DelegateGetParam[]
        {
            () => SaveManager.FavoriteLevels.Count.ToString()
        }},
        { "MAINRANKEDDUEL_SEARCHBUTTON", new ValueInfo.DelegateGetParam[]
        {
            () => Mathf.Round(UI_MainController.time_research).ToString()
        }},
        { "MAINPROFILE_LEVEL", new ValueInfo.DelegateGetParam[]
        {
            () => SaveManager.PlayerSaveInfo.playerLevel
        }},
        { "MAINPROFILE_STATS", new ValueInfo.DelegateGetParam[]
        {
            () => UI_MainController.sTime_Gaming,
            () => SaveManager.StatsSaveInfo.localMatchesFinished.ToString(),
            () => SaveManager.StatsSaveInfo.rankedMatchesFinished.ToString(),
            () => SaveManager.StatsSaveInfo.Update_Ranked_Rate().ToString()
        }},
		
		{ "DUELS_MODE_SIMPLE", new ValueInfo.DelegateGetParam[]
		{
			() => GameManager.TypeLevel.ToString()
		}},
		{ "DUELS_MODE_BINARY", new ValueInfo.DelegateGetParam[]
		{
			() => GameManager.TypeLevel.ToString()
		}},
		{ "DUELS_MODE_SIMPLE_RESEARCH_PAGE", new ValueInfo.DelegateGetParam[]
		{
			() => GameManager.TypeLevel.ToString()
		}},
		{ "DUELS_MODE_BINARY_RESEARCH_PAGE", new ValueInfo.DelegateGetParam[]
		{
			() => GameManager.TypeLevel.ToString()
		}},

		{ "MAINRANKEDDUEL_TIMELEFT", new ValueInfo.DelegateGetParam[]
		{
			() => UI_MainController.times_left_before_actualisation
		}},
		
		{ "DEVISES_TITLE_PREFAB", new ValueInfo.DelegateGetParam[]
		{
			() => MenuManager.UIMainController.displayDevises.num_devise_text
		}},

		{ "STORE_TO_UNLOCK_LVL", new ValueInfo.DelegateGetParam[]
		{
			() => StoreManager.instance.localized_lvl_unlocked.ToString()
		}},
		
		{ "VIZIR_WILL_BE_UNLOCKABLE", new ValueInfo.DelegateGetParam[]
		{
			() => StoreManager.instance.localized_lvl_unlocked.ToString()
		}},

		{ "BUBBLE_SUCCESS", new ValueInfo.DelegateGetParam[]
		{
			() => MenuManager.UIMainController.successNotification.totalToShow,
			() => GetLocalizedText(MenuManager.UIMainController.successNotification.nameSuccess)
		}},
		
		{ "RATINGWINDOW_DESCRIPTION", new ValueInfo.DelegateGetParam[]
		{
			() => SaveManager.GlobalStatsSaveInfo.nbCertified.ToString()
		}},
		
		{ "MAINCREATION_RATEPALACEBUTTON_NUMBER_PALACES", new ValueInfo.DelegateGetParam[]
		{
			() => SaveManager.GlobalStatsSaveInfo.nbToCertify.ToString()
		}},
		
		{ "CERTIF_REWARD_PANEL_NB_PALACE", new ValueInfo.DelegateGetParam[]
		{
			() => SaveManager.StatsSaveInfo.nbPalaceCertified.ToString()
		}},
        { "CHOOSEPALACEPANEL_SUBTITLE_SINGULAR", new ValueInfo.DelegateGetParam[]
        {
            () => SaveManager.FavoriteLevels.Count
        }},
        { "CHOOSEPALACEPANEL_SUBTITLE_PLURAL", new ValueInfo.DelegateGetParam[]
        {
            () => SaveManager.FavoriteLevels.Count
        }},
    };

    /// <summary>
    /// Pairs a format string with the getters whose results fill its {0}, {1} and later
    /// placeholders in array order; a null getParams means the value is returned without
    /// string.Format.
    /// </summary>
    public class ValueInfo {
		public string value;
		public DelegateGetParam[] getParams;

		/// <summary>
		/// Returns object because GetLocalizedText calls ToString on each result before formatting,
		/// so getters may return ints or strings.
		/// </summary>
		public delegate object DelegateGetParam();

		public ValueInfo(string value, DelegateGetParam[] getParams) 
		{
			this.value = value;
			this.getParams = getParams;
		}
	}

	[System.Serializable]
	public class LocalizationData {
		public List<LocalizationItem> items = new List<LocalizationItem>();
	}

	[System.Serializable]
	public class LocalizationItem {
		public string key;
		public string value;
	}

	/// <summary>
	/// Receives the value produced by the phrase's GetParams, or -1 when the phrase has no getter.
	/// </summary>
	public delegate bool AuthorizeDisplay(int element);
    public delegate int GetParams();

    /// <summary>
    /// One main-menu bubble: its text key, an optional counter getter and a predicate that decides
    /// from that counter whether the bubble may be shown.
    /// </summary>
    private class Phrase
    {
        public string key;
        public GetParams getParamsDelegate;
        public AuthorizeDisplay AuthorizeDisplayDelegate;

        public Phrase(string key, GetParams getParams, AuthorizeDisplay authorizeDisplay)
        {
            this.key = key;
            this.getParamsDelegate = getParams;
            this.AuthorizeDisplayDelegate = authorizeDisplay;
        }

        /// <summary>
        /// Example: bubble 1 uses GetPlayedHours; with 3 hours, ElementIsGreaterThanOne(3) is true,
        /// with 1 hour it is false. Bubbles 24 and up have no getter, so they call AlwaysTrue(-1).
        /// </summary>
        public bool DisplayIsAuthorized()
        {
            if(getParamsDelegate == null)
                return AuthorizeDisplayDelegate(-1);

            return AuthorizeDisplayDelegate(getParamsDelegate());
        }
    }

    /// <summary>
    /// Order matters here: phrases must exist before their getters are added to
    /// m_keyDelegateDictionary, and that must happen before LoadLocalizedText, which copies each
    /// key's getters into its ValueInfo and adds null entries for unknown keys; loading first would
    /// bind bubble keys to null and make the later Add throw on the existing key.
    /// </summary>
    protected override void Awake()
	{
        
        base.Awake();

		BuildAllPhrases();
		AddPhrasesToKeyDelegateDictionary();

		// Adding a repeated language name throws ArgumentException, and a shorter m_languages
		// throws IndexOutOfRangeException.
		for (int i = 0; i < m_texts.Length; ++i)
		{
			m_textsDictionary.Add(m_languages[i], m_texts[i]);
		}

		// The indexer picks the table from the device language, for example SystemLanguage.French
		// gives "french" and SystemLanguage.German gives "english".
		LoadLocalizedText(this[Application.systemLanguage]);

		// The saved language from the settings is applied through this callback, replacing the
		// system-language table loaded just above.
		Global.Events.OnFirstLoad.Do(() =>
		{
			SwitchLanguage(SaveManager.SettingsSaveInfo.language);
		});

        LocalizedText.Initialize();

	}

	/// <summary>
	/// Collects every key of the currently loaded table and passes them to LocalizedText.Terminate
	/// before the base shutdown runs.
	/// </summary>
	protected override void OnApplicationQuit()
	{
		List<string> keys = new List<string>();

		foreach (var item in m_localizedDictionary)
		{
			keys.Add(item.Key);
		}

		LocalizedText.Terminate(keys);

		base.OnApplicationQuit();
	}

	//Dictionaire des parametres des key
	private void AddPhrasesToKeyDelegateDictionary()
	{
		// Without phrases there is nothing to bind, so the bubble keys load from the CSV with null
		// getters and display as plain text.
		if (m_allPhrases == null || m_allPhrases.Count == 0)
		{
			Debug.LogWarning("No phrases ? Can not add them to key delegate dictionary");
			return;
		}

		foreach (var item in m_allPhrases)
		{
			// A phrase with a counter gets two arguments: {0} is the localized welcome text and
			// {1} the counter's ToString; phrases without a counter get only {0}. Add throws if a
			// phrase key already exists in the initializer above.
			if(item.getParamsDelegate != null)
				m_keyDelegateDictionary.Add(item.key, new ValueInfo.DelegateGetParam[] {
					GetFirstPartOfPhrase,
					() => item.getParamsDelegate().ToString() });
			else
				m_keyDelegateDictionary.Add(item.key, new ValueInfo.DelegateGetParam[] {
					GetFirstPartOfPhrase }); 
		}
	}

	/// <summary>
	/// Converts a Unity system language to an internal language name, defaulting to "english" for
	/// anything not in systemLanguages.
	/// </summary>
	public string this[SystemLanguage lang]
	{
		get {
			if (systemLanguages.ContainsKey(lang))
				return systemLanguages[lang];
			else
				return "english";
		}
	}

	/// <summary>
	/// Reads the instance field, so the singleton instance must exist.
	/// </summary>
	public static string[] Languages
	{
		get { return instance.m_languages; }
	}

	public static Dictionary<string, string> NativeLanguages
	{
		get { return instance.m_nativeLanguages; }
	}

	public static bool IsReady
	{
		get { return m_isReady; }
	}

	public static string MissingTextString
	{
		get { return m_missingTextString; }
	}

	/// <summary>
	/// Persists the choice in the settings, reloads the table and pushes the update to each
	/// registered LocalizedText; the language must be a key of m_textsDictionary or the reload
	/// throws KeyNotFoundException.
	/// </summary>
	public static void SwitchLanguage(string language)
	{
		m_currentLanguage = language;
		SaveManager.SettingsSaveInfo.language = language;

		instance.LoadLocalizedText(language);

		foreach (var item in instance.m_listLocalizedText)
		{
			item.UpdateLanguage();
		}
	}

	/// <summary>
	/// The dictionary is replaced before reading starts, so any lookup made while rows are being
	/// read sees only the rows added so far.
	/// </summary>
	public void LoadLocalizedText(string language)
	{
		m_localizedDictionary = new Dictionary<string, ValueInfo>();

		// An unknown language throws KeyNotFoundException here; a language mapped to a null asset
		// goes to the error branch instead.
		TextAsset textAsset = m_textsDictionary[language];

		if (textAsset != null)
		{
			MemoryStream stream = new MemoryStream(((TextAsset)Resources.Load("Localizations/" + language)).bytes);
			CsvFileReader reader = new CsvFileReader(stream);

			CsvRow row = new CsvRow();
			// Each iteration reads into a fresh CsvRow; cell 0 is the key and cell 1 the value
			// text.
			while (reader.ReadRow(row = new CsvRow()))
			{
				if (row.Count == 0)
					continue;

				// Rows whose key starts with "//" are treated as comments in the CSV.
				if (row[0].StartsWith("//"))
					continue;

				// Keys without getters get a null entry so the lookup at the Add below always
				// finds the key; null getters mean the value is used as plain text.
				if (!m_keyDelegateDictionary.ContainsKey(row[0]))
					m_keyDelegateDictionary.Add(row[0], null);

                // Skips only a repeated empty key; other repeated keys reach Add, which throws,
                // and the catch logs them, so the first row for a key wins.
                if (m_localizedDictionary.ContainsKey(row[0]) && row[0] == string.Empty)
                    continue;

                // Also catches rows with a single cell, where row[1] throws; such rows are logged
                // and skipped.
                try
                {
                    m_localizedDictionary.Add(row[0], new ValueInfo(row[1], m_keyDelegateDictionary[row[0]]));
                }
                catch
                {
                    Debug.LogError("pb with key :" + row[0]);
                }
            }

		}
		else
		{
			Debug.LogError("Cannot find file!");
		}

		// Signals readiness even after a missing file, so listeners may receive an empty table.
		m_isReady = true;
		Mellarel.Global.Events.OnLocalizationReady.SetEventReady(true);
	}
	
    // Fonction centrale pour récupérer les traductions issues des fichiers CSV
	public static string GetLocalizedText(string key, bool bobobioize = true, bool useUnicode = false, params string[] forcedArgs)
	{
        //gère le texte spécifique à passer en param de la fonction
		if (m_localizedDictionary.ContainsKey(key))
		{
			// Records that this key was used.
			LocalizedText.AddUsedKey(key);//add date to tag key

			// Caller-supplied arguments take precedence and the key's getters are ignored.
			// Example: value "Level {0}" with forcedArgs {"5"} gives "Level 5"; the "\n"
			// replacement happens after formatting, then PreventOrphans is applied with the two
			// flags.
			if (forcedArgs != null && forcedArgs.Length > 0)
            {
                return Utils.PreventOrphans(string.Format(m_localizedDictionary[key].value, forcedArgs).Replace("\\n", System.Environment.NewLine), bobobioize, useUnicode);
            }
			else
			{
                //gère les textes qui ont des valeurs dynamiques insérées (le contenu d'un compteur par exemple)
				if (m_localizedDictionary[key].getParams == null)
                {
                    //le texte est récupéré sous forme de string ici
                    return Utils.PreventOrphans(m_localizedDictionary[key].value.Replace("\\n", System.Environment.NewLine), bobobioize, useUnicode);
                }
                else
                {
                    // Getters run on every call, so the text reflects the current state. Example:
                    // LEVEL_X with exp 120 and StepLevelUp 200 fills {0} with "120" and {1} with
                    // "200".
                    List<string> args = new List<string>();

		    		foreach (var item in m_localizedDictionary[key].getParams)
		    		{
		    			args.Add(item().ToString());
		    		}

		    		return Utils.PreventOrphans(string.Format(m_localizedDictionary[key].value, args.ToArray()).Replace("\\n", System.Environment.NewLine), bobobioize, useUnicode);
                }
			}
		}
		else
		{
			// The warning is emitted only when LocalizedText.NeedsToBeLoged allows it for this
			// key.
			if (LocalizedText.NeedsToBeLoged(key))
				Debug.LogWarning("Did not find key : '" + key + "'");
		}

		// Reached only when the key is missing from the loaded table.
		return m_missingTextString;
	}

	public static bool HasKey(string key)
	{
		return m_localizedDictionary.ContainsKey(key);
	}

	public void Register(LocalizedText localizedText)
	{
		m_listLocalizedText.Add(localizedText);
	}

	public void Unregister(LocalizedText localiedText)
	{
		m_listLocalizedText.Remove(localiedText);
	}

	/// <summary>
	/// Matches by substring, so every key containing the prefix is returned, in the dictionary's
	/// enumeration order.
	/// </summary>
	public static List<string> GetMainMenuBubbleKeys()
	{
		List<string> l_keys = new List<string>();

		foreach (var item in m_localizedDictionary)
		{
			if (item.Key.Contains("MAINMENU_RANDOM_BUBBLE_"))
			{
				l_keys.Add(item.Key);
			}
		}

		return l_keys;
	}

    // Ajout de toutes les valeurs des textes pour certaines clés
    // Le but est de les remplacer par la valeur actuelle : Par exemple Xp courante sur XP necessaire niveau suivant
	private void BuildAllPhrases()
	{
        // Highest bubble number; bubbles 24 to 72 are generated by the loop below.
        int nb_bubbles = 72;

        //Bulles qui seront "mummifiées" en temps normal cad invisibles dans l'infobulle
        //contiennent un "_MUMMY" dans la clé
        int[] mummyBubbles = new int[] { 24, 25, 26, 28, 31, 32, 33, 35, 38, 39, 42, 47,
            50, 51, 52, 54, 55, 56, 59, 60, 61, 62, 63, 64, 65, 67, 68, 69, 70 };

        // Length nb_bubbles + 1 so that index 72 is valid; indexes not in mummyBubbles stay null,
        // and concatenating null adds nothing.
        string[] mummyKeys = new string[nb_bubbles + 1];
        for (int i = 0; i < mummyBubbles.Length; ++i)
		{
			mummyKeys[mummyBubbles[i]] = "_MUMMY";
		}

        // Bubbles 1 to 23 are listed by hand, each with its own suffix, predicate and counter
        // getter.
        AddPhrase("MAINMENU_RANDOM_BUBBLE_1"                , new AuthorizeDisplay(ElementIsGreaterThanOne), GetPlayedHours);
        AddPhrase("MAINMENU_RANDOM_BUBBLE_2_MUMMY"          , new AuthorizeDisplay(ElementIsGreaterThanOne), GetPlayerLevel);
		AddPhrase("MAINMENU_RANDOM_BUBBLE_3"                , new AuthorizeDisplay(ElementIsGreaterThanOne), GetTimeWonAgainstAI);
		AddPhrase("MAINMENU_RANDOM_BUBBLE_4_MUMMY"          , new AuthorizeDisplay(ElementIsGreaterThanOne), GetTimeLostAgainstAI);
		AddPhrase("MAINMENU_RANDOM_BUBBLE_5"                , new AuthorizeDisplay(ElementIsGreaterThanOne), GetNbLocalMatchesFinished);
		AddPhrase("MAINMENU_RANDOM_BUBBLE_6"                , new AuthorizeDisplay(ElementIsGreaterThanOne), GetNbFriendMatchesWon);
		AddPhrase("MAINMENU_RANDOM_BUBBLE_7"                , new AuthorizeDisplay(ElementIsGreaterThanOne), GetNbFriendMatchesLost);
		AddPhrase("MAINMENU_RANDOM_BUBBLE_8_MUMMY"          , new AuthorizeDisplay(ElementIsGreaterThanOne), GetNbRankedMatchesWon);
		AddPhrase("MAINMENU_RANDOM_BUBBLE_9_MUMMY"          , new AuthorizeDisplay(ElementIsGreaterThanOne), GetNbRankedMatchesLost);
		AddPhrase("MAINMENU_RANDOM_BUBBLE_10_MUMMY"         , new AuthorizeDisplay(ElementIsGreaterThanOne), GetNbParticipatedTournament);
		AddPhrase("MAINMENU_RANDOM_BUBBLE_11"               , new AuthorizeDisplay(ElementIsGreaterThanOne), GetNbTimesInTop100);
		AddPhrase("MAINMENU_RANDOM_BUBBLE_12"               , new AuthorizeDisplay(ElementIsGreaterThanOne), GetNbTimesInTop20);
		AddPhrase("MAINMENU_RANDOM_BUBBLE_13_MUMMY"         , new AuthorizeDisplay(ElementIsGreaterThanOne), GetNbSecretsOpened);
		AddPhrase("MAINMENU_RANDOM_BUBBLE_14_MUMMY"         , new AuthorizeDisplay(ElementIsGreaterThanOne), GetNbQuestFinished);
		AddPhrase("MAINMENU_RANDOM_BUBBLE_15"               , new AuthorizeDisplay(ElementIsGreaterThanOne), GetNbMedalBeetles);
		AddPhrase("MAINMENU_RANDOM_BUBBLE_16_MUMMY"         , new AuthorizeDisplay(ElementIsGreaterThanOne), GetNbMedalTurn);
		AddPhrase("MAINMENU_RANDOM_BUBBLE_17_MUMMY"         , new AuthorizeDisplay(ElementIsGreaterThanOne), GetNbEvaluatedPalace);
		AddPhrase("MAINMENU_RANDOM_BUBBLE_18_MUMMY"         , new AuthorizeDisplay(ElementIsGreaterThanOne), GetNbCertifiedPalace);
		AddPhrase("MAINMENU_RANDOM_BUBBLE_19"               , new AuthorizeDisplay(PlayerLevelIsAtLeastFour), GetNbUnlockedVizirs);
		AddPhrase("MAINMENU_RANDOM_BUBBLE_20"               , new AuthorizeDisplay(ElementIsGreaterThanOne), GetNbUnlockedQuotes);
		AddPhrase("MAINMENU_RANDOM_BUBBLE_21"               , new AuthorizeDisplay(ElementIsGreaterThanOne), GtNbLaunchedEmojis);
		AddPhrase("MAINMENU_RANDOM_BUBBLE_22"               , new AuthorizeDisplay(ElementIsGreaterThanOne), GetNbCrushedBeetles);
		AddPhrase("MAINMENU_RANDOM_BUBBLE_23_MUMMY"         , new AuthorizeDisplay(ElementIsGreaterThanOne), GetNbSpentMoney);

		// Adds 49 phrases with no getter; for example i = 24 gives
		// "MAINMENU_RANDOM_BUBBLE_24_MUMMY" and i = 27 gives "MAINMENU_RANDOM_BUBBLE_27".
		for (int i = 24; i <= nb_bubbles; ++i)
		{

            // la strign contient le _MUMMY dans mummyKeys[i]
            AddPhrase("MAINMENU_RANDOM_BUBBLE_" + i + mummyKeys[i]
				, new AuthorizeDisplay(AlwaysTrue), null);
		}
	}

	private void AddPhrase(string key, AuthorizeDisplay authorizeDisplay, GetParams getParams)
	{
		m_allPhrases.Add(new Phrase(key, getParams, authorizeDisplay));
	}
	
	/// <summary>
	/// The key must be one built by BuildAllPhrases; for any other key Find returns null and the
	/// call on it throws NullReferenceException.
	/// </summary>
	public static bool CanDisplay(string key)
	{
		Phrase l_phrase = m_allPhrases.Find(x => x.key == key);

		return l_phrase.DisplayIsAuthorized();
    }

    /// <summary>
    /// Resolved through GetLocalizedText at display time, so the welcome prefix follows the current
    /// language.
    /// </summary>
    public static string GetFirstPartOfPhrase()
    {
        return GetLocalizedText("MAINMENU_CLASSICAL_WELCOME");
    }

    /// <summary>
    /// Integer division truncates, for example 7199 seconds gives 1 hour.
    /// </summary>
    public static int GetPlayedHours()
	{
		return (SaveManager.StatsSaveInfo.secondsInGame / 60 / 60);
	}

	public static int GetPlayerLevel()
	{
		return (SaveManager.PlayerSaveInfo.playerLevel);
	}

	public static int GetTimeWonAgainstAI()
	{
		return (SaveManager.StatsSaveInfo.mediumAiMatchesWon);
	}

	public static int GetTimeLostAgainstAI()
	{
		return (SaveManager.StatsSaveInfo.mediumAiMatchesLost);
	}

	public static int GetNbLocalMatchesFinished()
	{
		return (SaveManager.StatsSaveInfo.localMatchesFinished);
	}

	public static int GetNbLocalMatchesLost()
	{
		return (SaveManager.StatsSaveInfo.localMatchesLost);
	}

	public static int GetNbFriendMatchesWon()
	{
		return (SaveManager.StatsSaveInfo.friendMatchesWon);
	}

	public static int GetNbFriendMatchesLost()
	{
		return (SaveManager.StatsSaveInfo.friendMatchesLost);
	}

	public static int GetNbRankedMatchesWon()
	{
		return (SaveManager.StatsSaveInfo.rankedMatchesWon);
	}

	/// <summary>
	/// Derived as finished ranked matches minus ranked wins, for example 10 finished and 6 won
	/// gives 4.
	/// </summary>
	public static int GetNbRankedMatchesLost()
	{
		return (SaveManager.StatsSaveInfo.rankedMatchesFinished - GetNbRankedMatchesWon()); 
	}

	public static int GetNbParticipatedTournament()
	{
		return (Success_Manager.Number_Tournaments());
	}

	public static int GetNbTimesInTop100()
	{
		return (Success_Manager.Number_Top100());
	}

	public static int GetNbTimesInTop20()
	{
		return (Success_Manager.Number_Top20());
	}

	public static int GetNbSecretsOpened()
	{
		return (SaveManager.PlayerSaveInfo.nbSecretsFinished);
	}

	/// <summary>
	/// Counts quests whose progress is at least 1 in both the simple and the binary adventure
	/// collections, then adds the two counts.
	/// </summary>
	public static int GetNbQuestFinished()
	{
		return (SaveManager.AdventureSaveInfo.adventureSimpleProgress.Count(x => x >= 1) + SaveManager.AdventureSaveInfo.adventureBinaryProgress.Count(x => x >= 1));
	}

	/// <summary>
	/// Adds the number of true beetle medals in the simple and binary adventure collections.
	/// </summary>
	public static int GetNbMedalBeetles()
	{
		return (SaveManager.AdventureSaveInfo.adventureSimpleBeetleMedal.Count(x => x == true) + SaveManager.AdventureSaveInfo.adventureBinaryBeetleMedal.Count(x => x == true));
	}

	public static int GetNbMedalTurn()
	{
		return (SaveManager.AdventureSaveInfo.adventureSimpleTurnMedal.Count(x => x == true) + SaveManager.AdventureSaveInfo.adventureBinaryTurnMedal.Count(x => x == true));
	}

	public static int GetNbEvaluatedPalace()
	{
		return (SaveManager.StatsSaveInfo.nbPalaceEvaluated);
	}
	
	public static int GetNbCertifiedPalace()
	{
		return (SaveManager.StatsSaveInfo.nbPalaceCertified);
	}

	public static int GetNbUnlockedVizirs()
	{
		return (SaveManager.PlayerSaveInfo.AllAcquiredVizirs.Count);
	}

	public static int GetNbUnlockedQuotes()
	{
		return (StoreManager.instance.NbQuotesAcquired);
	}
	
	private int GtNbLaunchedEmojis()
	{
		return (SaveManager.StatsSaveInfo.Emojis_Launched);
	}
	
	public static int GetNbCrushedBeetles()
	{
		return (SaveManager.StatsSaveInfo.sumCrushedBeetles);
	}

	public static int GetNbSpentMoney()
	{
		return (SaveManager.StatsSaveInfo.Money_Spent);
	}

	/// <summary>
	/// Used by the bubbles 24 to 72, which have no counter and are called with -1.
	/// </summary>
	private bool AlwaysTrue(int element)
	{
		return true;
	}

	private bool ElementIsGreaterThanZero(int element)
	{
		return element > 0;
	}

	private bool ElementIsEqualsToOne(int element)
	{
		return element == 1;
	}

	private bool ElementIsGreaterThanOne(int element)
	{
		return element > 1;
	}

	/// <summary>
	/// Ignores the counter and checks the player level directly; used for bubble 19.
	/// </summary>
	private bool PlayerLevelIsAtLeastFour(int element)
	{
		return SaveManager.PlayerSaveInfo.playerLevel >= 4;
	}
}
