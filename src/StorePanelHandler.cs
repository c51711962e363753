using UnityEngine;

public class StorePanelHandler : MonoBehaviour
{
	private Animator storeAnimator;

	private void Awake()
	{
		storeAnimator = GetComponent<Animator>();
	}

	// set the entry animation for the button: Quotes, Themes or Accessories
	public void PlanEntryAnimation(string s)
	{
		MenuManager.FavoriteStorePanel = s; 
	}

	// pick an entry animation among [Quotes, Themes, Accessories]
	public void PickEntryAnimation()
	{
		// With no panel chosen, the store opens with the Quotes animation; the stored string must
		// match an animator trigger name.
		if (string.IsNullOrEmpty(MenuManager.FavoriteStorePanel))
			MenuManager.FavoriteStorePanel = "Quotes";

		storeAnimator.SetTrigger(MenuManager.FavoriteStorePanel);
	}

	public void SetFavouriteStorePanel(string s)
	{
		MenuManager.FavoriteStorePanel = s;
	}
}
