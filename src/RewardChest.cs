using UnityEngine;

/// <summary>
/// Handles the reward animations.
/// </summary>
public class RewardChest : MonoBehaviour
{
	public Animator xpModifiers;
	public LocalizedText adModifierText;

	/// <summary>
	/// Play the XP Modifiers Animation.
	/// </summary>
	public void PlayXPModifiersAnimation(bool hasSeenAd, bool superChest)
	{
		// A Firewall Amethyst purchase changes the double-XP text from the ad wording to the
		// purchase wording.
		adModifierText.UpdateKey(SaveManager.PlayerSaveInfo.BoughtFirewallAmethyst ? "REWARD_DOUBLEXP_FROM_FIREWALL" : "REWARD_DOUBLEXP_FROM_ADS");
		xpModifiers.SetBool("ad", hasSeenAd);
		xpModifiers.SetBool("superChest", superChest);
		// Moved to the last sibling so it draws on top of its siblings.
		xpModifiers.transform.SetAsLastSibling();
	}
}
