/*
 * Drives the options panel: it copies saved sound, music and voice flags into SoundManager and
 * sets each toggle label from GameManager or SoundManager state. Button handlers flip one flag,
 * swap its localized key, write the new value back into SaveManager data where one exists, and
 * play an on/off clip. The quit button's label, icon and color depend on the current UI controller
 * and GameManager's game mode, and are set in UpdateMenu and OnPanelOpen. A report form passes a
 * category and description to BuildAndSendReportContent, which formats them with a timestamp and
 * LogManager output for NetworkManager. The panel's own Animator, cached in Awake, drives opening
 * and closing through named triggers.
 */
using UnityEngine;

using UnityEngine.UI;

public class UI_OptionPanel : MonoBehaviour
{
	// Textes
	public LocalizedText m_soundsText;
	public LocalizedText m_musicText;
	public LocalizedText m_voiceText;
	public LocalizedText m_dialogsText;
	public LocalizedText m_freedomText;

	public GameObject dialogToggle;
	public Image m_quitImage;
	public LocalizedText m_quitLocalizedText;

	public Animator quitAnimator;

	// Report
	public InputField reportDescriptionInputField;
	public Text reportDescriptionInputFieldText;
	public Text reportTypeSelectorLabelText;

	public RectTransform m_connectElement;

	public Image exitIconImage;
	public Sprite exitToMenuIcon;
	public Sprite exitGameIcon;

	// Version
	public Text gameVersionText;

	private Animator animator;

	/// <summary>
	/// Caches the Animator before Start, OnDisable, OnClickSendReport or ForceClose use it.
	/// </summary>
	private void Awake()
	{
		animator = GetComponent<Animator>();
	}

	private void Start()
	{
		// The three refresh calls are handed to the OnFirstLoad event rather than run here, and
		// they read SaveManager and MenuManager state.
		Mellarel.Global.Events.OnFirstLoad.Do(() => {
			CheckDialogToggle();
			UpdateOptions();
			UpdateMenu();
		});

		// On affiche la version du jeu dans les options
		gameVersionText.text = "version: " + Utils.GetLocalMainVersion() + "." + Utils.GetLocalSubVersion();
	}

	private void OnDisable()
	{
		// Clears pending close triggers so a trigger set but not yet consumed does not fire on a
		// later open; this only runs while the object is still active in the hierarchy.
		if (gameObject.activeInHierarchy)
		{
			animator.ResetTrigger("OptionOff");
			animator.ResetTrigger("ForceClose");
		}
	}

	/// <summary>
	/// Live SoundManager flags are loaded from save data first, and the labels are then chosen from
	/// those live flags, so text and state agree.
	/// </summary>
	public void UpdateOptions()
	{
		SoundManager.useSounds = SaveManager.SettingsSaveInfo.useSounds;
		SoundManager.useMusic = SaveManager.SettingsSaveInfo.useMusics;
		SoundManager.useVoices = SaveManager.MoreData.UseVoice;

		m_soundsText.UpdateKey(SoundManager.useSounds ? "OPTIONPANEL_SOUNDS_ON" : "OPTIONPANEL_SOUNDS_OFF");
		m_musicText.UpdateKey(SoundManager.useMusic ? "OPTIONPANEL_MUSIC_ON" : "OPTIONPANEL_MUSIC_OFF");
		m_voiceText.UpdateKey(SoundManager.useVoices ? "OPTIONPANEL_VOICES_ON" : "OPTIONPANEL_VOICES_OFF");

		m_freedomText.UpdateKey(GameManager.TutorialMode ? "OPTIONPANEL_TUTORIAL_ON" : "OPTIONPANEL_TUTORIAL_OFF");
	}

	private void CheckDialogToggle()
	{
		// The dialog toggle appears once the prompt has been seen or the player is past level 1; a
		// level 1 player who has not seen the prompt gets it hidden.
		dialogToggle.SetActive(SaveManager.StatsSaveInfo.HasSeenDialogPrompt || SaveManager.PlayerSaveInfo.playerLevel > 1);
		m_dialogsText.m_key = GameManager.IgnoreStory ? "OPTIONPANEL_DIALOGS_OFF" : "OPTIONPANEL_DIALOGS_ON";
	}

	/// <summary>
	/// Every toggle handler follows the same order: flip the live flag, relabel, and play toggleOn
	/// when the new value is on; sounds, music, voices and dialogs also store the value in save
	/// data.
	/// </summary>
	public void ChangeSoundsButton()
	{
		// Sounds flips the static field directly, while music and voices go through SetUseMusic
		// and SetUseVoices.
		SoundManager.useSounds = !SoundManager.useSounds;
		m_soundsText.UpdateKey(SoundManager.useSounds ? "OPTIONPANEL_SOUNDS_ON" : "OPTIONPANEL_SOUNDS_OFF");
		SaveManager.SettingsSaveInfo.useSounds = SoundManager.useSounds;
		SoundManager.PlayClip(SoundManager.useSounds ? SoundManager.Option_toggleOn : SoundManager.Option_toggleOff);
	}

	public void ChangeMusicsButton()
	{
		SoundManager.SetUseMusic(!SoundManager.useMusic);
		m_musicText.UpdateKey(SoundManager.useMusic ? "OPTIONPANEL_MUSIC_ON" : "OPTIONPANEL_MUSIC_OFF");
		SaveManager.SettingsSaveInfo.useMusics = SoundManager.useMusic;
		SoundManager.PlayClip(SoundManager.useMusic ? SoundManager.Option_toggleOn : SoundManager.Option_toggleOff);
	}

	public void ChangeVoicesButton()
	{
		SoundManager.SetUseVoices(!SoundManager.useVoices);
		m_voiceText.UpdateKey(SoundManager.useVoices ? "OPTIONPANEL_VOICES_ON" : "OPTIONPANEL_VOICES_OFF");
		SaveManager.MoreData.UseVoice = SoundManager.useVoices;
		SoundManager.PlayClip(SoundManager.useVoices ? SoundManager.Option_toggleOn : SoundManager.Option_toggleOff);
	}

	public void ChangeFreedomButton()
	{
		GameManager.TutorialMode = !GameManager.TutorialMode;
		m_freedomText.UpdateKey(GameManager.TutorialMode ? "OPTIONPANEL_TUTORIAL_ON" : "OPTIONPANEL_TUTORIAL_OFF");
		SoundManager.PlayClip(GameManager.TutorialMode ? SoundManager.Option_toggleOn : SoundManager.Option_toggleOff);
	}
	
	public void ChangeDialogsButton()
	{
		// IgnoreStory is the inverse of "dialogs on", so the label and clip test its negation:
		// becoming false shows DIALOGS_ON and plays toggleOn.
		GameManager.IgnoreStory = !GameManager.IgnoreStory;
		m_dialogsText.UpdateKey(GameManager.IgnoreStory ? "OPTIONPANEL_DIALOGS_OFF" : "OPTIONPANEL_DIALOGS_ON");
		SaveManager.StatsSaveInfo.ignoreStory = GameManager.IgnoreStory;
		SoundManager.PlayClip(!GameManager.IgnoreStory ? SoundManager.Option_toggleOn : SoundManager.Option_toggleOff);
	}

	// Send a report
	public void OnClickSendReport()
	{
		// A label still showing the fixed placeholder text means no category was picked, so an
		// error message is shown and nothing is sent.
		if (reportTypeSelectorLabelText.text == "Sélectionner une catégorie")
		{
			MenuManager.DisplayMessage("REPORTPANEL_ERROR_CATEGORY", "ERROR_DEFAULT_TITLE");
		}
		else
		{
			animator.SetTrigger("SendReport");

			MenuManager.DisplayMessage("REPORTPANEL_THANKS_TEXT", "REPORTPANEL_THANKS_TITLE");

			// The visible label text becomes the report type string, so only labels reading
			// exactly RecordFile, Bug, Emergency or Automatic map to those types and any other
			// text maps to Other.
			BuildAndSendReportContent(reportDescriptionInputFieldText.text, reportTypeSelectorLabelText.text);

			// The input field is cleared only after its text has been read into the report.
			reportDescriptionInputField.text = string.Empty;
		}
	}

	/// <summary>
	/// Static, so it can build and send a report without a panel instance; everything ends up in
	/// one content string passed to NetworkManager.ReportBug with a last argument of 3.
	/// </summary>
	public static void BuildAndSendReportContent(string baseDescription, string baseType)
	{
		// The description is trimmed, runs of spaces collapse to one, and each run of line breaks
		// becomes CRLF plus a tab so that continuation lines indent under DESCRIPTION; for example
		// "a  b\n\nc" becomes "a b\r\n\tc".
		string content = string.Empty;

		// Uniformisation de la description
		string correctedDescription = System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(baseDescription.Trim(), @"\x20+", " "), @"(\r\n|\n|\r)+", "\r\n\t");

		// Choix du type de report
		string reportType = baseType;
		eTypeReport type = eTypeReport.Bug;
		// RecordFile reports skip the description and logs and send only the records file from the
		// persistent data path; StreamReader throws if that file is absent.
		if (reportType == "RecordFile")
		{
			type = eTypeReport.RecordFile;

			using (System.IO.StreamReader f = new System.IO.StreamReader(Application.persistentDataPath + "/records_DONOTDELETEPLEASE.txt"))
			{
				content = f.ReadToEnd(); // Mis dans le content seulement
			}
		}
		else
		{
			type = reportType == "Bug" ? eTypeReport.Bug : reportType == "Emergency" ? eTypeReport.Emergency : reportType == "Automatic" ? eTypeReport.Automatic : eTypeReport.Other;

			// A fixed fr-FR culture keeps the timestamp format the same on every device locale.
			System.Globalization.CultureInfo cultureFr = new System.Globalization.CultureInfo("fr-FR");

			// Server time is used when NetworkManager.Now has a value; otherwise the device's UTC
			// clock is used, prefixed "Local".
			content += NetworkManager.Now.HasValue ?
				"Server: " + NetworkManager.Now.Value.ToString(cultureFr) + " UTC\n\n\n\n" :
				"Local: " + System.DateTime.UtcNow.ToString(cultureFr) + "\n\n\n\n";
			content += "TYPE:\n\t" + reportType + "\n\n\n\n";
			content += "DESCRIPTION:\n\t" + correctedDescription + "\n\n\n\n";
			content += "ERRORS:" + LogManager.errors + "\n\n\n\n";
			content += "LOGS:" + LogManager.logs + "\n\n\n\n";
			content += "STACKTRACE:" + LogManager.stackTraces;
		}

		// Envoi du message au serveur
		NetworkManager.ReportBug(content, type, 3);
	}

	// Fonction appelée à l'ouverture du panel
	public void OnPanelOpen()
	{
		CheckDialogToggle(); // On vérifie le status du toggle des dialogues

		// The color trigger waits until quitAnimator's object is active in the hierarchy. It is
		// set only when a palace controller exists: red for an online duel, green for adventure,
		// and unchanged for other modes.
		new Mellarel.Global.Events.PredicatedEvent(() => quitAnimator.gameObject.activeInHierarchy, () =>
		{
			if (MenuManager.UIPalaceController != null)
			{
				if (GameManager.GameMode == GameManager.eGameMode.Duel && GameManager.Online) // On met le bouton de sortie en rouge si c'est un match en ligne
				{
					quitAnimator.SetTrigger("BeRed");
				}
				if (GameManager.GameMode == GameManager.eGameMode.Adventure) // Si c'est une aventure
				{
					quitAnimator.SetTrigger("BeGreen");
				}
			}
		});
	}

	// Met à jour l'affichage du menu
	public void UpdateMenu()
	{
		// The connect element shows only on the main menu page while the player is not
		// authenticated.
		m_connectElement.gameObject.SetActive(MenuManager.UIMainController != null && MenuManager.UIMainController.m_mainMenuPage.gameObject.activeInHierarchy && !NetworkManager.IsAuthenticated);

		// On the main menu page the icon shows exiting the game, and anywhere else it shows
		// returning to the menu.
		exitIconImage.sprite = MenuManager.UIMainController != null && MenuManager.UIMainController.m_mainMenuPage.gameObject.activeInHierarchy ? exitGameIcon : exitToMenuIcon;
		if (MenuManager.CurrentUIController == MenuManager.UIMainController)
		{
			if (MenuManager.UIMainController.m_mainMenuPage.gameObject.activeInHierarchy)
			{
				m_quitLocalizedText.UpdateKey("OPTIONPANEL_QUITGAME");
			}
			else
			{
				// Re-activates the object two levels above the quit label before choosing between
				// duel menu and main menu text.
				m_quitLocalizedText.transform.parent.parent.gameObject.SetActive(true);
				if (MenuManager.UIMainController.PlayerIsInNecroLobby)
				{
					m_quitLocalizedText.UpdateKey("OPTIONPANEL_DUELMENU");
				}
				else
				{
					m_quitLocalizedText.UpdateKey("OPTIONPANEL_MAINMENU");
				}
			}
		}		
		else if (GameManager.GameMode == GameManager.eGameMode.Adventure) // Si c'est une aventure
		{
			m_quitLocalizedText.UpdateKey("OPTIONPANEL_SAVEANDQUIT");
		}		
		else if (GameManager.GameMode == GameManager.eGameMode.Construction) // Construction Mode
		{
			// During voting, construction mode quits without the save wording.
			m_quitLocalizedText.UpdateKey(GameManager.IsVoting ? "OPTIONPANEL_QUIT" : "OPTIONPANEL_SAVEANDQUIT");
		}		
		else if (GameManager.GameMode == GameManager.eGameMode.Secret)
		{
			m_quitLocalizedText.UpdateKey("OPTIONPANEL_QUIT");
		}		
		else if (GameManager.GameMode == GameManager.eGameMode.Duel)
		{
			m_quitLocalizedText.UpdateKey(GameManager.Online ? "OPTIONPANEL_ABANDON" : "OPTIONPANEL_QUIT");
		}		
		else
		{
			// Any other mode logs an error and leaves the previous label in place.
			Debug.LogError("Cas non prévu : Mode = " + GameManager.GameMode);
		}
	}

	public void OnClickMainMenu()
	{
		// Mirrors UpdateMenu: on the main menu page the button asks to quit the game, and
		// elsewhere the current controller handles the return.
		if (MenuManager.UIMainController && MenuManager.UIMainController.m_mainMenuPage.gameObject.activeInHierarchy)
		{
			PromptQuitGame();
		}
		else
		{
			MenuManager.CurrentUIController.OnClickReturnMainMenu();
		}
	}

	/// <summary>
	/// Only the main, palace and construction controllers receive the click; any other current
	/// controller gets nothing.
	/// </summary>
	public void OnClickButtonEffect(bool optionButton)
	{
		Debug.Log("CLICK CALLED");
		if (MenuManager.CurrentUIController == MenuManager.UIMainController)
		{
			MenuManager.UIMainController.ClickingButtons(optionButton);
		}
		else if (MenuManager.CurrentUIController == MenuManager.UIPalaceController)
		{
			MenuManager.UIPalaceController.ClickingButtons(optionButton);
		}
		else if (MenuManager.CurrentUIController == MenuManager.UIConstructionController)
		{
			MenuManager.UIConstructionController.ClickingButtons(optionButton);
		}
	}

	public void OnClickMailOnContactPage()
	{
		Application.OpenURL("mailto:support@game-studio.example");
	}

	public void OnClickDiscordLinkOnContactPage()
	{
		Application.OpenURL("https://discord.gg/example");
	}

	// Fermer le jeu
	void PromptQuitGame()
	{
		// The answer is acted on after a 0.25 second delay.
		MenuManager.DisplayChoiceMessage("OPTIONPANEL_QUITPROMPTBODY", "OPTIONPANEL_QUITPROMPTTITLE", (bool yes) =>
		{
			Utils.WaitAndMakeAction(0.25f, () =>
			{
				OnAcceptQuitGame(yes);
			});
		}, UI_InfoPanelController.eMainChoice.Default, false, true, true, true);
	}

	void OnAcceptQuitGame(bool b)
	{
		// Declining does nothing. Accepting saves everything and sets notifications before
		// Application.Quit.
		if (b)
		{
			SaveManager.SaveEverything(true);

			MonoSingleton<NotificationManager>.instance.SetNotifications();
			Application.Quit();
		}
	}

	// Fermeture forcée par "Menu"
	public void ForceClose()
	{
		// Acts only while the first child is active; from the OpenRulesDirect state it sets
		// EffectsOff instead of ForceClose.
		if (transform.GetChild(0).gameObject.activeInHierarchy) // Si le panel est ouvert
		{
			if (Utils.CurrentStateIsName(animator, "OpenRulesDirect"))
			{
				animator.SetTrigger("EffectsOff");
			}
			else
			{
				animator.SetTrigger("ForceClose");
			}
		}
	}
}
