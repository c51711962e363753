/*
 * Shows one quote (Devise) in the list. It sets the localized text and title, and styles itself
 * locked or unlocked by ownership. On click it equips the quote, refreshes the list, and previews
 * it in the bubble text taken from UIMainController.
 */
using UnityEngine;
using UnityEngine.UI;

public class Devise_Prefab : MonoBehaviour {

    private Text text_bubble;

    public Image buttonImage;
    public Text titleQuote;
    public Text descrQuote;
    public GameObject defaultQuoteBG;

    public Button equipButton_Button;
    public Image logoButton_Image;

    public Devise devise = new Devise();

    private void Start()
    {
        Launch();
    }
    public void Launch()
    {
        Update_Prefab();

        if(MenuManager.UIMainController != null )
        {
            // text_bubble stays null when UIMainController is missing, and OnClick_Devise passes
            // it to the preview.
            text_bubble = MenuManager.UIMainController.m_DeviseBubbleText;
        }
    }

    

    public void SetEquipped()
    {
        buttonImage.color = devise.Equipped ? Color.green : Color.white;
    }

    void Update_Prefab()
    {
		descrQuote.gameObject.AddComponent<LocalizedText>().m_key = devise.Id;
        descrQuote.gameObject.GetComponent<LocalizedText>().UpdateKey(devise.Id);
		// Number 0 is the default quote: it gets the DEFAULT_DEVISE title and, when owned, the
		// default background. Other quotes show their number in the title.
		if(devise.Number > 0 )
		{
            titleQuote.gameObject.GetComponent<LocalizedText>().UpdateKey("DEVISES_TITLE_PREFAB");
            titleQuote.gameObject.GetComponent<LocalizedText>().UpdateText(new string[] { devise.Number.ToString() });
		}
		else
		{
            titleQuote.gameObject.GetComponent<LocalizedText>().UpdateKey("DEFAULT_DEVISE");
		}
        if (devise.Article_Owned)
        {
            SetUnlockDesign();

        }
        else
        {
            SetLockDesign();
        }
    }

    void SetLockDesign()
    {
        equipButton_Button.interactable = false;
        // Locked items get a dimmed logo and no equipped tint.
        logoButton_Image.color = new Color32(0, 0, 0, 95);
        titleQuote.color = new Color32(86, 68, 39, 255);

        defaultQuoteBG.SetActive(false);

        buttonImage.color = Color.white;
    }

    void SetUnlockDesign()
    {
        equipButton_Button.interactable = true;
        logoButton_Image.color = new Color32(214, 185, 140, 255);
        titleQuote.color = new Color32(0, 0, 0, 255);

        SetEquipped();

        defaultQuoteBG.SetActive(devise.Number == 0);
    }
    public void OnClick_Devise()
    {
        MenuManager.UIMainController.ClickingButtons(false);
        UI_MainController.Id_DeviseItem = devise.Number;
        Display_Devises.Equipe_Devise(devise.Number);
        MenuManager.UIMainController.displayDevises.Update_Devises();
        // The equip and list refresh come first, so the preview follows the new selection.
        MonoSingleton<StoreManager>.instance.DisplayQuotePreview(text_bubble, devise.Id, true);
    }
}
