/*
 * Plays the quest's UI animations: opening and closing screens, game over, item and secret
 * banners, and the duel result screens. Open, Close and GameOver show an animation object through
 * Play, which sets playingAnim and stores one pending callback. OnAnimationEnd, called with the
 * finished object, hides it, clears the flag and runs that callback. The banner methods run the
 * TakeCR coroutine, which keeps GameManager.PalaceIsLocked set while the tint and then the banner
 * are on screen. Only one callback is held, so a later Play or OnClickQuit replaces the earlier
 * one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QuestAnimations : MonoBehaviour {
	public GameObject opening;
	public GameObject closing;
	public Text m_beetleText;
	public Text m_optimalText;
	public GameObject gameOver;
	public GameObject victory;
	public GameObject defeat;
	public GameObject gameEnd;
	public GameObject beetleTaken;
	public GameObject secretUnlocked;
    public GameObject fragmentTaken;
    public GameObject turnLimit;

    public Image visualTint;

	System.Action callback;
	bool playingAnim = false;

	public LocalizedText openingQuestNumber;
	public LocalizedText openingQuestTitle;
	public LocalizedText closingQuestNumber;
	public LocalizedText closingQuestOver;

	public bool IsPlayingAnimation {
		get { return playingAnim; }
	}

	public void Open(System.Action callback) {
		Play (callback, opening);
	}

	/// <summary>
	/// Medal texts are shown only for earned medals; each fades in after 0.25 s over 1 s and fades
	/// out from 3 s over 0.25 s.
	/// </summary>
	public void Close(bool hasBeetleMedal, bool hasOptimalTurnMedal, System.Action callback = null) {
		Play (callback, closing);

		m_beetleText.gameObject.SetActive (hasBeetleMedal);
		m_optimalText.gameObject.SetActive (hasOptimalTurnMedal);

		if( hasBeetleMedal ) {
			Utils.WaitAndMakeAction(0.25f, () => UI_Utils.FadeInGraphic( m_beetleText, 1f ));
			Utils.WaitAndMakeAction(3f, () => UI_Utils.FadeOutGraphic( m_beetleText, 0.25f ));
		}
		if( hasOptimalTurnMedal ) {
			Utils.WaitAndMakeAction(0.25f, () => UI_Utils.FadeInGraphic( m_optimalText, 1f ));
			Utils.WaitAndMakeAction(3f, () => UI_Utils.FadeOutGraphic( m_optimalText, 0.25f ));
		}

		SoundManager.StopSoundWithFade(TypeAudioSource.Music, -1);
		SoundManager.PlayClip(SoundManager.Music_victoire);
	}

	/// <summary>
	/// Play gets no callback here, so this animation's end runs nothing unless OnClickQuit stores
	/// one first.
	/// </summary>
	public void GameOver() {
		Play(null, gameOver);
		GameManager.IsPausing = true;

		// Wait before allowing to press
		Utils.WaitAndMakeAction( 0.5f, () => MenuManager.UIPalaceController.DuringStairsOrDeath = false );
	}

	/// <summary>
	/// Replaces any stored callback; playingAnim stays true until OnAnimationEnd or TakeCR clears
	/// it.
	/// </summary>
	void Play(System.Action callback, GameObject go) {
		go.SetActive (true);
		playingAnim = true;
		this.callback = callback;
	}

	/// <summary>
	/// The stored callback is kept after it runs, so it runs again on a later end call unless Play
	/// or OnClickQuit has replaced it.
	/// </summary>
	public void OnAnimationEnd(GameObject anim) {
		anim.SetActive (false);
		playingAnim = false;

		if (callback != null) callback ();
	}

	public void TakeBeetle() {
		StartCoroutine(TakeCR(beetleTaken, CustomColors.purple, true, SoundManager.Music_succes ));
	}

    public void TakeFragment() {
        StartCoroutine(TakeCR(fragmentTaken, CustomColors.purple, true, SoundManager.Music_succes));
    }

    /// <summary>
    /// unlockAfter is false, so the game stays paused and the palace stays locked after the secret
    /// banner.
    /// </summary>
    public void UnlockSecret() {
        StartCoroutine( TakeCR( secretUnlocked, CustomColors.greenOK, false, SoundManager.Music_Unlocking) );
        secretUnlocked.GetComponent<SecretUnlocked>().SetSecret(LevelManager.CurrentSecretNumber);
        SoundManager.StopSoundWithFade(TypeAudioSource.Music, 3f);
    }

    /// <summary>
    /// Color.clear skips the tint step, and no music clip is passed.
    /// </summary>
    public void ShowTurnLimit() {
        GameManager.ShowTurnLimit = false;
        StartCoroutine(TakeCR(turnLimit, Color.clear, true));
    }

	/// <summary>
	/// PalaceIsLocked is set again on every waiting frame, so a clear made elsewhere during the
	/// animation does not last. With unlockAfter true the palace is unlocked only once the banner
	/// object deactivates itself; with false the game is paused and nothing here unlocks it.
	/// </summary>
	IEnumerator TakeCR(GameObject go, Color col, bool unlockAfter, MFXClip musicToPlay = null) {
		playingAnim = true;
		GameManager.PalaceIsLocked = true;		
		if(!unlockAfter) GameManager.IsPausing = true;

		SoundManager.PlayClip( musicToPlay );

		if( col != Color.clear )
			StartCoroutine( UI_Utils.VisualTint( visualTint, col, 0.5f ) );

		// With no tint started and visualTint already inactive, this loop ends at once and only
		// the 0.33 s pause remains.
		while( visualTint.gameObject.activeInHierarchy ) {
			GameManager.PalaceIsLocked = true;
			yield return null;
		}
		yield return new WaitForSeconds( 0.33f );

		go.SetActive (true);
		if( unlockAfter ) {
			while( go.activeInHierarchy ) {
				GameManager.PalaceIsLocked = true;
				yield return null;
			}
			GameManager.PalaceIsLocked = false;
		}

		playingAnim = false;
	}

	public void OnClickRestart() {
		MenuManager.UIPalaceController.OnClickRestartLevel();
	}

	/// <summary>
	/// The stored callback is set so that the next OnAnimationEnd call, after the Close trigger,
	/// returns to the main menu.
	/// </summary>
	public void OnClickQuit() {
		gameOver.GetComponent<Animator>().SetTrigger("Close");
		callback = new Action(MenuManager.UIPalaceController.OnClickReturnMainMenu);
		MenuManager.UIPalaceController.dialogs.BlackOutAdventure(true);
	}

	/// <summary>
	/// true shows victory and false shows defeat; null, with neither result, shows the generic end
	/// screen.
	/// </summary>
	public void OnDuelEnd(bool? playerWon) {
		if(playerWon.HasValue && playerWon.Value) {
			victory.SetActive(true);
		} else if( playerWon.HasValue && !playerWon.Value ) {
			defeat.SetActive(true);
		} else {
			gameEnd.SetActive(true);
		}
	}
}
