using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Handles the placement and content of the BubblePanel (mainly the moves history in Adventure)
/// </summary>
public class UI_BubblePanel : MonoBehaviour
{
	public GameObject sides;
	public RectTransform bubble, arrow;

	public Button skipButton;
	public Text bubbleText;

	public Image backgroundImage;

	public VizirAvatarController vizirSpeaking;
	public VizirAvatarController vizirWaiting;

	Color oldBackgroundColor;

	public void SetVisible(bool v)
	{
		sides.SetActive(v);
		bubble.gameObject.SetActive(v);
		skipButton.interactable = v;

		GetComponent<Image>().color = new Color(0, 0, 0, v ? 1 : 0);

	}

	void OnEnable()
	{
		SetVisible(true);
	}
	void OnDisable()
	{
		SetVisible(false);
	}
	/// <summary>
	/// Toggles the Speaking Vizir's mouth, and determines how long it talks through VizirAvatarController
	/// </summary>
	/// <param name="speak">If true, starts the avatar and the voice</param>
	/// <param name="textLength">the length of the voice clip. 0 for none, 1 for short, 2 for medium, 3 for long</param>
	public void Speak(bool speak, int textLength = 0)
	{
		if (gameObject.activeInHierarchy && speak && textLength > 0)
		{
			if (textLength == 2)
			{
				SoundManager.PlayClip(new VoiceClip(vizirSpeaking.Vizir.voice.mediumClip));
				vizirSpeaking.SpeakForSeconds(2.2f, false);
			}
			else if (textLength == 3)
			{
				SoundManager.PlayClip(new VoiceClip(vizirSpeaking.Vizir.voice.longClip));
				vizirSpeaking.SpeakForSeconds(4.2f, false);
			}
			else
			{
				SoundManager.PlayClip(new VoiceClip(vizirSpeaking.Vizir.voice.shortClip));
				vizirSpeaking.SpeakForSeconds(1.2f, false);
			}
		}
		else
		{
			SoundManager.StopVoice(false);
		}
	}

	public void BlinkIfCurrentTalkinIs(Vizir vizir)
	{
		if (!vizirSpeaking.gameObject.activeInHierarchy) return;

		if (vizirSpeaking.Vizir.index == vizir.index)
		{
			vizirSpeaking.CloseEyes(0.167f);
		}
	}

	public void SetDefaultPlacement()
	{
		arrow.localScale = new Vector3(-1, 1, 0);
		arrow.gameObject.SetActive(false);

		bubble.localPosition = (Vector2)new Vector2(0, -150);
		vizirSpeaking.ApplySkin(VizirManager.GetAdventureVizir(0));

		vizirSpeaking.gameObject.GetComponent<RectTransform>().localPosition = (Vector2)new Vector2(-270, vizirSpeaking.gameObject.GetComponent<RectTransform>().localPosition.y);
		vizirWaiting.gameObject.GetComponent<RectTransform>().localPosition = (Vector2)new Vector2(270, vizirWaiting.gameObject.GetComponent<RectTransform>().localPosition.y);

		vizirWaiting.gameObject.SetActive(false);
	}
	/// <summary>
	/// Sets the placement and content of the bubble
	/// </summary>
	/// <param name="bubbleText">the localized string containing the bubble text, and extra markup</param>
	/// <returns>Vocal only text</returns>
	public string SetPlacement(string bubbleText)
	{
		//remove starting bracket
		if (bubbleText.StartsWith("[")) bubbleText = bubbleText.Remove(0, 1);

		//set respective positions
		if (bubbleText.StartsWith("/top"))
		{
			bubble.localPosition = (Vector2)new Vector2(0, 200);
			bubbleText = bubbleText.Remove(0, 4);
		}
		else if (bubbleText.StartsWith("/center"))
		{
			bubble.localPosition = (Vector2)new Vector2(0, -150);
			bubbleText = bubbleText.Remove(0, 7);
		}
		else if (bubbleText.StartsWith("/bottom"))
		{
			bubble.localPosition = (Vector2)new Vector2(0, -550);
			bubbleText = bubbleText.Remove(0, 7);
		}

		//position the speakingvizir, and set bubbleText to start at exact vizir index
		bubbleText = bubbleText.Remove(0, PlaceSpeakingVizir(bubbleText.StartsWith("/right")));


		//if we explicitly say which index to display ...
		if (bubbleText.StartsWith("/1") || bubbleText.StartsWith("/2") || bubbleText.StartsWith("/3") || bubbleText.StartsWith("/4"))
		{
			vizirSpeaking.gameObject.SetActive(true);
			// The digit after "/" is 1-based; "/2" selects adventure vizir index 1.
			vizirSpeaking.ApplySkin(VizirManager.GetAdventureVizir(int.Parse("" + bubbleText[1]) - 1));
			bubbleText = bubbleText.Remove(0, 2);
		}
		else if (bubbleText.StartsWith("/0")) //the guard is speaking (0 = Clef)
		{
			vizirSpeaking.gameObject.SetActive(false);
			bubbleText = bubbleText.Remove(0, 2);
		}
		else if (bubbleText.StartsWith("/") && char.IsLetter(bubbleText[1])) // this is a special override (A,B,D,S,J,T)
		{
			vizirSpeaking.gameObject.SetActive(true);
			int index = DialogUtils.FindKeyByValue(DialogUtils.overridenVizirs, 0, bubbleText[1]);
			vizirSpeaking.ApplySkin(VizirManager.GetVizir(index, 1, 0));
			bubbleText = bubbleText.Remove(0, 2);
		}

		//Adventure : if no vizir index is specified (for all those "visiting" the palace), we guess her placement
		if (GameManager.GameMode == GameManager.eGameMode.Adventure)
		{
			DecideVizirPlacement(vizirSpeaking.Vizir.index);
		}


		vizirWaiting.gameObject.SetActive(false);

		//remove the closer from the string
		bubbleText = bubbleText.Remove(0, 2);

		//remove ending bracket
		if (bubbleText.StartsWith("]")) bubbleText = bubbleText.Remove(0, 1);

		return bubbleText.Trim(); //return cleared text

	}

	/// <summary>
	/// Position both Avatars
	/// </summary>
	/// <param name="right">is the speaking vizir on the right ?</param>
	/// <returns>specific int to skip tags</returns>
	int PlaceSpeakingVizir(bool right)
	{
		//position both vizirs and arrow
		arrow.localScale = new Vector3(right ? 1 : -1, 1, 1);

		vizirSpeaking.GetComponent<RectTransform>().localPosition = (Vector2)new Vector2(right ? 270 : -270, vizirSpeaking.GetComponent<RectTransform>().localPosition.y);
		vizirWaiting.GetComponent<RectTransform>().localPosition = (Vector2)new Vector2(right ? -270 : 270, vizirWaiting.GetComponent<RectTransform>().localPosition.y);

		//return number to skip tags if no index is provided
		return right ? 6 : 5;
	}
	/// <summary>
	/// To be used in the adventure tutorial, where we don't want to position a specific index (as player may be eliminated and change)
	/// Determines if the speakingvizir should be right or not, based on the ratio of players eliminated.
	/// </summary>
	/// <param name="index">Index of the speaking vizir</param>
	void DecideVizirPlacement(int index)
	{
		//if given player is eliminated, we set her to the right side
		if (!MonoSingleton<GameManager>.instance.PalaceController.IsPlayerOnBoard(index))
		{
			PlaceSpeakingVizir(true);
			return;
		}
		//if active players is greater than 1, the last active vizir will always be in the left
		PlayerController[] active = MonoSingleton<GameManager>.instance.PalaceController.AllPlayers.Where(x => { return x != null; }).ToArray();
		PlayerController us = MonoSingleton<GameManager>.instance.PalaceController.GetPlayerController(index);

		if (us == null) return; // this will take place when dialoguing with a player that ain't connected

		int eliminatedPlayers = 0;

		for (int i = 0; i < active.Length; i++)
		{

			// Counts non-beast players whose occupied area is no larger than the speaker's,
			// including the speaker.
			eliminatedPlayers += active[i].currentOccupiedSquare.Length <= us.currentOccupiedSquare.Length && !active[i].Vizir.beast ? 1 : 0; //if there are eliminated players
		}
		// With 3 players, the speaker goes right if 2 or more are counted; with 2 or fewer
		// players, all of them must be counted.
		PlaceSpeakingVizir(eliminatedPlayers >= ((active.Length <= 2) ? active.Length : active.Length - 1));
	}

	public void OnClick()
	{
		MenuManager.UIPalaceController.dialogs.OnClickBubble();
	}
}
