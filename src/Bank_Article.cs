/*
 * Drives one offer entry in the bank. It holds the AmethysteArticle shown, forwards build and card
 * calls to it, and sends clicks to its Display_Bank_Amethystes. Article id 5 is handled apart:
 * once the save flag is set it is hidden on enable and purchase effects skip it. Its Purchasing
 * flag is cleared only when the animation ends, which then hides it. SetState swaps between the
 * buy and unlock buttons.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class Bank_Article :  MonoBehaviour{
    [HideInInspector]
    public AmethysteArticle infos;
    public Text iapName;
    public Animator animator;
    [HideInInspector]
    public Display_Bank_Amethystes bank_Amethystes;

    public Button m_buyButton;

    public Button m_unlockButton;

    public NotificationListener m_notificationListener;

    /// <summary>
    /// A null infos gives false here and 0 for ID.
    /// </summary>
    public bool IsFirewall { get { return infos == null ? false : infos.id == 5; } }
    public int ID { get { return infos == null ? 0 : infos.id; } }

    private bool hidden;

    public Image buttonBuyImage;
    public Image buttonUnlockImage;

    public Canvas unlockCanvas;
    public Canvas buyCanvas;

    private void OnEnable()
    {
        // This runs on every enable, so the hidden state follows the save flag each time the bank
        // is opened.
        if ( SaveManager.PlayerSaveInfo.BoughtFirewallAmethyst && infos != null && infos.id == 5 )
        {
            this.animator.SetTrigger("Hidden");
            hidden = true;
        }
        else
        {
            hidden = false;
        }
    }

    private void Start()
    {
        // An offer with id 3 listens to "BANK_3". infos must be set before Start runs.
        m_notificationListener.listenTo = "BANK_" + infos.id;
    }

    public void BuildPrefabWithInfos(Display_Bank_Amethystes bank)
    {
        if (infos == null)
            throw new System.Exception("BuildPrefabWithInfo impossible. infos is null.");
        this.bank_Amethystes = bank;
        infos.BuildPrefab(this);
    }

    public void PrintCardArticle(GameObject amethysteBoutiqueHeader)
    {
        if (infos == null)
            throw new System.Exception("PrintCardArticle impossible. infos is null.");
        infos.PrintCardArticle(amethysteBoutiqueHeader);
    }

    public void On_click_purchase()
    {
        // The id is recorded before the buy handler runs. When not authenticated, this method
        // passes itself to Utils.TakeSomeTimeToConnect as the callback.
        if ( NetworkManager.IsAuthenticated )
        {
            UI_MainController.Id_Bankitem = infos.id;
            MenuManager.UIMainController.OnClick_Buy_Amethyste_Or_No_Ads();
        }
        else
        {
            Utils.TakeSomeTimeToConnect( On_click_purchase );
        }
    }
    public void On_click_descriptionButton()
    {
        this.DisplayMe();
    }

    public void OnClickUnlock()
    {
        this.DisplayMe();
    }

    private void DisplayMe()
    {
        bank_Amethystes.PrintCardArticle(this);
    }

    public void PlayPurchaseAnimation()
    {
        if (hidden == true)
            return;
        this.animator.SetBool("Purchasing", true);
        MenuManager.UIMainController.fireworks.LaunchFireworks();
    }

    public void StopPurchaseAnimation()
    {
        // Id 5 keeps Purchasing set here, and OnAnimationEnd clears it.
        if (infos.id < 5)
        {
            this.animator.SetBool("Purchasing", false);
        }
    }

    public void OnAnimationEnd()
    {
        if (infos.id == 5)
        {
            this.animator.SetBool("Purchasing", false);
            this.animator.SetTrigger("Hide");
        }
    }

    public void SetState( bool unlock )
    {
        m_buyButton.gameObject.SetActive( !unlock );
        m_unlockButton.gameObject.SetActive( unlock );
    }

    public void ColorTitle(Color col)
    {
        iapName.color = col;
        Canvas.ForceUpdateCanvases();
    }
}
