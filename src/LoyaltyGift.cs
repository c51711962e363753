/*
 * Grants one loyalty reward and reports the end through a stored callback. AwardLoyaltyGift
 * dispatches on the reward type. XP and amethysts are added to the save and animated by the main
 * UI's xp animations. Quotes and vizirs activate the big gift panel. Every granting path runs
 * GiftSomething. It starts the grant, fires "FakeClose", waits while the relevant UI reports Busy,
 * then fires "FakeOpen" and invokes the callback. Only one callback is held, so a second award
 * before the first ends replaces it.
 */
using UnityEngine;
using System.Collections;
using System;

public class LoyaltyGift : MonoBehaviour
{
    /// <summary>
    /// Overwritten by each AwardLoyaltyGift call. It is invoked once when the award finishes, or at
    /// once for an invalid type or a null vizir.
    /// </summary>
    private Action onEndCallback;
    public BigLoyaltyGiftPanel bigGiftPanel;

    public void AwardLoyaltyGift(LoyaltyRewardGrid.eRewardType type, int amount, Action callback, Vizir v = null)
    {
        onEndCallback = callback;
        switch (type)
        {
            case LoyaltyRewardGrid.eRewardType.XP        : GrantXP(amount);      break;
            case LoyaltyRewardGrid.eRewardType.amethyst_1:
            case LoyaltyRewardGrid.eRewardType.amethysts_3:
            case LoyaltyRewardGrid.eRewardType.amethysts_5: GrantAmethysts(amount); break;
            case LoyaltyRewardGrid.eRewardType.quote     : GrantQuote(); break;
            case LoyaltyRewardGrid.eRewardType.vizir     : GrantVizir(v);break;
            // Unknown or none types still invoke the callback, so the caller's input lock gets
            // released.
            case LoyaltyRewardGrid.eRewardType.none      :
            default:
                Debug.LogError("Trying to gift the loyal player with a gift of type either none or unknown. Check data. Type=" + type);
                onEndCallback();
                break;
        }
    }

    void GrantXP(int amount)
    {
        GrantXPOrAmethysts(() =>
        {
            SaveManager.ExperienceAdd(amount);
            MenuManager.UIMainController.xpAnims.SpawnXP(amount, gameObject, false);
        });
    }

    void GrantAmethysts(int amount)
    {
        GrantXPOrAmethysts(() =>
        {
            SaveManager.PlayerSaveInfo.virtualMoney += amount;
            MenuManager.UIMainController.xpAnims.SpawnAmethysts(amount, gameObject, true, true);
        });
    }

    void GrantXPOrAmethysts(Action callback)
    {
        StartCoroutine(GiftSomething(() => MenuManager.UIMainController.xpAnims.Busy, () =>
        {
            MenuManager.RecordPlayerState();
            callback();
        }));
    }

    void GrantQuote()
    {
        StartCoroutine(GiftSomething(() => bigGiftPanel.Busy, () => {
            bigGiftPanel.gameObject.SetActive(true);
            bigGiftPanel.PrepareGift(null);
        }));
    }

    void GrantVizir(Vizir v)
    {
        // normally we shouldn't get at this point with a null vizir
        if (v == null)
        {
            // Delegates are immutable, so += builds a new combined delegate and leaves
            // onEndCallback unchanged. The error is logged after the stored callback runs.
            Action endCallback = onEndCallback;
            endCallback += () => Debug.LogError("Vizir shouldn't be null at this point");
            endCallback();
            return;
        }

        StartCoroutine(GiftSomething(() => bigGiftPanel.Busy, () => {
            bigGiftPanel.gameObject.SetActive(true);
            bigGiftPanel.PrepareGift(v);
        }));
    }

    /// <summary>
    /// onStartCallback runs before the first yield, so the Busy wait starts only after the grant
    /// has begun.
    /// </summary>
    IEnumerator GiftSomething(Func<bool> toWait, Action onStartCallback)
    {
        onStartCallback();
        GetComponent<Animator>().SetTrigger("FakeClose");

        yield return new WaitWhile(toWait);
        
        GetComponent<Animator>().SetTrigger("FakeOpen");
        onEndCallback();
    }
}
