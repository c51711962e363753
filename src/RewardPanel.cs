/*
 * Shows the rewards earned with a badge and lets the player reveal them one at a time.
 * OpenRewardPanel stores the badge and calls InitPanel, which clears the container and creates one
 * prefab item for each reward the badge carries. The panel's "On" animation is triggered only
 * after that delay. Each click that passes the scale gate on the tap prompt reveals the front item
 * and removes it from the list. When the list is empty, the shop text and confirm button appear.
 * OnClickOk hides the panel and spawns an XP animation using the badge's xp.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class RewardPanel : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    /// <summary>
    /// Items not yet revealed, in the order InitPanel added them; clicks always consume index 0, so
    /// reveal order follows that order.
    /// </summary>
    private List<UnlockableItem> rewards;
    private Badge currentBadge;
    /// <summary>
    /// Reward data keyed by type, built once in Awake from allUnlockables; every Fill in InitPanel
    /// reads from it and throws KeyNotFoundException if a needed type was never listed.
    /// </summary>
    private Dictionary<UnlockableItemData.eType, UnlockableItemData> data;
    [SerializeField] private Text titleText;
    [SerializeField] private Text introText;
    [SerializeField] private Text visitShopText;
    [SerializeField] private Text userClickText;
    [SerializeField] private GameObject confirmButton;
    [SerializeField] private GameObject rewardContainer;
    [SerializeField] private UnlockableItem unlockableItem_Prefab;
    [SerializeField] private List<UnlockableItemData> allUnlockables;
    public Badge mellarelBadge;
    public Badge vipBadge;
    public Badge betaBadge;

    private void Awake()
    {
        data = new Dictionary<UnlockableItemData.eType, UnlockableItemData>();
        foreach (UnlockableItemData unlockableItemData in allUnlockables)
        {
            // Dictionary.Add throws on a repeated key, so two entries in allUnlockables with the
            // same type make Awake fail.
            data.Add(unlockableItemData.type, unlockableItemData);
        }
    }

    public void OpenRewardPanel(Badge badge)
    {
        currentBadge = badge;
        InitPanel();
        // The content is rebuilt at once, while the "On" trigger waits for the delay given to
        // Utils.WaitAndMakeAction.
        Utils.WaitAndMakeAction(2, delegate
        {
             GetComponent<Animator>().SetTrigger("On");
        });
    }

    private void InitPanel()
    {
        rewards = new List<UnlockableItem>();
        // Unity destroys these objects at the end of the frame, so old items may still be present
        // while the new ones are added this frame.
        foreach (Transform child in rewardContainer.transform)
        {
            Destroy(child.gameObject);
        }

        titleText.text = LocalizationManager.GetLocalizedText(currentBadge.titleKey);
        introText.text = LocalizationManager.GetLocalizedText(currentBadge.introKey);

        if (currentBadge.xp > 0)
        {
            UnlockableItem unlockableItem = Instantiate(unlockableItem_Prefab, rewardContainer.transform);
            unlockableItem.userClick_Text = userClickText.gameObject;
            // Only xp values of 100 and 200 pick an experience entry, experience_100 or
            // experience_200.
            if (currentBadge.xp == 100)
            {
                unlockableItem.Fill(data[UnlockableItemData.eType.experience_100]);
            }
            else if (currentBadge.xp == 200)
            {
                unlockableItem.Fill(data[UnlockableItemData.eType.experience_200]);
            }
            this.rewards.Add(unlockableItem);
        }

        if (currentBadge.amethysteShield)
        {
            UnlockableItem unlockableItem2 = Instantiate(unlockableItem_Prefab, rewardContainer.transform);
            unlockableItem2.userClick_Text = userClickText.gameObject;
            unlockableItem2.Fill(data[UnlockableItemData.eType.amethysteShield]);
            this.rewards.Add(unlockableItem2);
        }

        // This item is added before its type is known, and is removed again when the amethyste
        // value matches none of the three cases.
        UnlockableItem unlockableItem3 = Instantiate(unlockableItem_Prefab, rewardContainer.transform);
        unlockableItem3.userClick_Text = userClickText.gameObject;
        this.rewards.Add(unlockableItem3);
        if (currentBadge.amethyste == eAmethysteArticle.sarcophage_100)
        {
            unlockableItem3.Fill(data[UnlockableItemData.eType.amethystSarcophagus]);
        }
        else if (currentBadge.amethyste == eAmethysteArticle.palais_250)
        {
            unlockableItem3.Fill(data[UnlockableItemData.eType.amethystePalace]);
        }
        else if (currentBadge.amethyste == eAmethysteArticle.oasis_500)
        {
            unlockableItem3.Fill(data[UnlockableItemData.eType.amethysteOasis]);
        }
        else
        {
            this.rewards.Remove(unlockableItem3);
            Destroy(unlockableItem3.gameObject);
        }

        // These two grade checks are separate ifs, but grade holds one value, so at most one grade
        // item is created.
        if (currentBadge.grade == eGradeRewardBadge.vip)
        {
            UnlockableItem unlockableItem4 = Instantiate(unlockableItem_Prefab, rewardContainer.transform);
            unlockableItem4.userClick_Text = userClickText.gameObject;
            unlockableItem4.Fill(data[UnlockableItemData.eType.vipGrade]);
            this.rewards.Add(unlockableItem4);
        }

        if (currentBadge.grade == eGradeRewardBadge.mellarel)
        {
            UnlockableItem unlockableItem5 = Instantiate(unlockableItem_Prefab, rewardContainer.transform);
            unlockableItem5.userClick_Text = userClickText.gameObject;
            unlockableItem5.Fill(data[UnlockableItemData.eType.mellarelGrade]);
            this.rewards.Add(unlockableItem5);
        }

        if (currentBadge.mellarelVizirs)
        {
            UnlockableItem unlockableItem6 = Instantiate(unlockableItem_Prefab, rewardContainer.transform);
            unlockableItem6.userClick_Text = userClickText.gameObject;
            unlockableItem6.Fill(data[UnlockableItemData.eType.itemMellarelVizirs]);
            this.rewards.Add(unlockableItem6);
        }

        if (currentBadge.shadowVizir)
        {
            UnlockableItem unlockableItem7 = Instantiate(unlockableItem_Prefab, rewardContainer.transform);
            unlockableItem7.userClick_Text = userClickText.gameObject;
            // The itemVizir entry is the only one filled with a second argument, a vizir obtained
            // from VizirManager.
            unlockableItem7.Fill(data[UnlockableItemData.eType.itemVizir], VizirManager.GetVizir(34));
            this.rewards.Add(unlockableItem7);
        }

        visitShopText.gameObject.SetActive(false);
        // With no rewards, the confirm button shows at once and the tap prompt stays hidden; with
        // one or more, it is the reverse.
        confirmButton.SetActive((rewards.Count == 0) ? true : false);
        userClickText.gameObject.SetActive((rewards.Count == 0) ? false : true);
        // Resets the X scale to 1, which reopens the click gate in OnPointerClick.
        userClickText.gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // The prompt's scale is used as a gate: once it is set to zero below, clicks are ignored
        // until it is set back to (1,1,1), as InitPanel does.
        if (userClickText.gameObject.transform.localScale == new Vector3(1f, 1f, 1f))
        {
            if (rewards.Count != 0)
            {
                rewards[0].GetComponent<Animator>().SetTrigger("UserClick");
                // lastOne is true only for the final item; with 3 rewards, the third click sees
                // Count 1, and 1 - 1 == 0.
                rewards[0].lastOne = (rewards.Count - 1 == 0);
                rewards.RemoveAt(0);
                MenuManager.UIMainController.fireworks.LaunchFireworks();
                SoundManager.PlayClip(SoundManager.Menu_typePalais, 0f);
                if (rewards.Count == 0)
                {
                    userClickText.gameObject.SetActive(false);
                    visitShopText.gameObject.SetActive(true);
                    confirmButton.SetActive(true);
                }
            }
            // Flattening X to 0 hides the prompt and closes the gate, even when no reward was
            // left.
            userClickText.gameObject.transform.localScale = new Vector3(0f, 1f, 1f);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    public void OnPointerUp(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }

    public void OnClickOk()
    {
        GetComponent<Animator>().SetTrigger("Off");
        // The badge's xp and the confirm button are handed to SpawnNow, so a badge with 0 xp still
        // spawns the animation with 0.
        MenuManager.UIMainController.xpAnims.SpawnNow("ads", currentBadge.xp, 0, confirmButton, XPAnims.eStatus.normal);
    }
}
