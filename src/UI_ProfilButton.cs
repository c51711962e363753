/*
 * Shows the player's level, money and XP progress on two sets of UI elements, the profile button
 * and a copy outside it, writing both on each update. Awake registers the component as the static
 * Instance, so the last one to wake is the one reached. The allowUpdates flag blocks UpdateXP and
 * SetMonies; ForceUpdate with a level lifts it for a single call and restores it afterwards. The
 * money text also serves as the stored amount: ForceUpdate(int) and GetDisplayedMonies read it
 * back with int.Parse.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ProfilButton : MonoBehaviour {
	#region Properties
	public VizirAvatarController Avatar { get { return avatar; } }
	public CompoundNotificationListener Notifications { get { return notifications; } }
	#endregion

	#region Public Static Accessors
	public static UI_ProfilButton Instance { get; private set; }
	public bool AllowUpdates {
		get { return allowUpdates; }
		set { allowUpdates = value; }
	}
	#endregion

	#region Serialized Scene References
	[SerializeField] private Text levelText = null;
	[SerializeField] private Text moneyText = null;
	[SerializeField] private Image xpFill = null;
	[SerializeField] private VizirAvatarController avatar = null;	// One above the XP circle
	[SerializeField] private CompoundNotificationListener notifications = null;
	/// <summary>
	/// Also referenced by above XP circle selected content
	/// </summary>
	[SerializeField] private Text levelTextNotButton = null;
	[SerializeField] private Text moneyTextNotButton = null;
	[SerializeField] private Image xpFillNotButton = null;
	#endregion

	#region Private Internal References
	private bool allowUpdates = true;
	#endregion

	private void Awake() {
		Instance = this;
	}

	/// <summary>
	/// Below level 100 the fill maps exp / xpToNextLevel into 0.09 to 0.91, e.g. 50 of 100 gives
	/// 0.82 * 0.5 + 0.09 = 0.5; level 100 or more shows 100 with a full ring.
	/// </summary>
	public void UpdateXP( int level, int exp, int xpToNextLevel ) {
		if( !allowUpdates ) return;

		// PlayerWasLevel is seeded from the save only while it is still 0.
		if(MenuManager.PlayerWasLevel == 0)
			MenuManager.PlayerWasLevel = SaveManager.PlayerSaveInfo.playerLevel;

		SetLevelText( level >= 100 ? 100 : level );
		xpFill.fillAmount = level >= 100 ? 1 : 0.82f * ( (float)exp / (float)( xpToNextLevel ) ) + 0.09f;
		xpFillNotButton.fillAmount = xpFill.fillAmount;
	}

	/// Used to force update the ProfilButton's values
	/// <param name="moneyToAdd">A number to add to the current amount in the moneyText</param>
	public void ForceUpdate( int moneyToAdd ) {
		// Adds to the amount parsed from moneyText, so the text must hold a plain integer; this
		// overload ignores allowUpdates.
		var newAmountM = int.Parse(moneyText.text) + moneyToAdd;

		moneyText.text = newAmountM + string.Empty;
		moneyTextNotButton.text = newAmountM + string.Empty;
	}

	/// <summary>
	/// A negative monies value, the default, leaves the money texts unchanged.
	/// </summary>
	public void ForceUpdate( int level, int exp, int xpToNextLevel, int monies = -1 ) {
		bool lastAllowUpdates = allowUpdates;
		allowUpdates = true;
		UpdateXP( level, exp, xpToNextLevel );
		if( monies >= 0 ) {
			SetMonies( monies.ToString() );
		}
		allowUpdates = lastAllowUpdates;
	}

	private void SetLevelText( int lvl ) {
		levelText.gameObject.GetComponent<LocalizedText>().UpdateText( lvl.ToString() );
		levelTextNotButton.GetComponent<LocalizedText>().UpdateText( lvl.ToString() );
	}

	public void SetMonies( int i ) {
		SetMonies( i.ToString() );
	}

	public void SetMonies( string str ) {
		if( !allowUpdates ) return;

		moneyText.text = str;
		moneyTextNotButton.text = str;
	}

	/// <summary>
	/// Parses the text, so it returns what is displayed, not the saved balance.
	/// </summary>
	public int GetDisplayedMonies() {
		return int.Parse(moneyText.text);
	}

	public void HideMainMenuNotifications() {
		Utils.WaitAndMakeAction( 0.5f, () => Notifications.Hide() );
	}
}
