/*
 * Handles the XP reward button on a notification panel. A click grants the pending XP, disables
 * the button, and starts the close animation. A coroutine then re-enables the button once the
 * animator has returned to its idle state.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotificationPanel : MonoBehaviour
{
  public GameObject background;
  public GameObject wholePanel;
  public GameObject content;
  public GameObject title;
  public GameObject description;
  public GameObject rewardButtonPanel;
  public GameObject rewardButton;
  public GameObject xpText;
  public GameObject buttonText;

  public void OnClickButtonNotificationXP()
  {
    int xpToGive = NotificationManager.instance.xpToGive;
    SetActiveRewardButton(false);
    MenuManager.RecordPlayerState();
    SaveManager.ExperienceAdd(xpToGive);
    MenuManager.UIMainController.xpAnims.SpawnXP(xpToGive, xpText);
    gameObject.GetComponent<Animator>().SetTrigger("Off");
    // Runs the wait as a coroutine so the button stays non-interactable, and cannot be clicked
    // again, until the close animation ends.
    new SuperCoroutine(WaitCloseAnimationIsDown(), 0f).Start(this);
    TutorialBubbles.Instance.Poll(false);
  }

  private void SetActiveRewardButton(bool b)
  {
    rewardButton.GetComponent<Button>().interactable = b;
    xpText.SetActive(b);
    buttonText.GetComponent<Text>().color = b ? CustomColors.buttonBeige : CustomColors.uiGrey;
  }

  System.Collections.IEnumerator WaitCloseAnimationIsDown()
  {
    // Polls once per frame until layer 0 of the animator reaches the state named "New State".
    while (!gameObject.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("New State"))
      yield return null;
    SetActiveRewardButton(true);
    yield return null;
  }
}
