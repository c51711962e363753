/*
 * Builds and runs the bank screen. Six Bank_Article entries are created from the serialized
 * offers, and one at a time is selected and shown in the detail card. Selection goes through
 * PrintCardArticle, which swaps the highlight styling, records m_lastSelected and picks
 * button_Mode. Update_Amethyste then renders the buy button from that mode and the save.
 * UpdateArticlesDisplay refreshes every entry's buy or unlock state and the current card, and runs
 * on enable and after each purchase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Display_Bank_Amethystes : MonoBehaviour
{
    public int Money
    {
        get
        {
            // Reads the amount back from the label. Text that isn't a number makes Int32.Parse
            // throw.
            return Int32.Parse(this.moneyText.text);
        }

        set {
			this.moneyText.text = value.ToString();
		}
    }

    public Transform AmethystImage
    {
        get
        {
            return this.amethystImage;
        }

        set
        {
            this.amethystImage = value;
        }
    }
    
    [SerializeField]
    private GameObject amethysteBoutiqueHeader;
    [SerializeField]
    private Text moneyText;
    [SerializeField]
    private Transform amethystImage;
    [SerializeField]
    private Sprite selectedButton;
    [SerializeField]
    private Sprite unselectedButton;
    [SerializeField]
    private Sprite selectedButtonUnlock;
    [SerializeField]
    private Sprite unselectedButtonUnlock;

    [SerializeField]
    private GameObject prefab_bank_amethystes;
    [SerializeField]
    private List<AmethysteArticleConsumable> amethysteArticlesConsumable;
    [SerializeField]
    private List<AmethysteArticleNotConsumable> amethysteArticlesNotConsumable;

    private List<Bank_Article> allArticles;
    public Button button_purchase;
	public Text text_purchase;
	public Text tMaintenir;
    public Text m_price;
    public GameObject lightItemGifted;
    public RectTransform m_priceParent;
    
    public Button_Mode button_Mode;

	private Bank_Article m_lastSelected; 
	

    void Start()
    {
        this.InitializeBank();
    }

    private void OnEnable()
    {
        UpdateArticlesDisplay();
    }

    private void InitializeBank()
    {
        this.allArticles = new List<Bank_Article>();
        // Slots fill from consumables first, then non-consumables: with 4 consumables, i 4 and 5
        // take non-consumables 0 and 1. The two lists together need at least six offers.
        for (int i = 0; i < 6; i++)
        {
            var item = Instantiate(prefab_bank_amethystes, transform);
            // Own sorting lets SetArticleButtonState move each entry between sorting layers.
            item.GetComponent<Canvas>().overrideSorting = true;

            var bank = item.GetComponent<Bank_Article>();
            bank.infos = (i < amethysteArticlesConsumable.Count) ? (AmethysteArticle)amethysteArticlesConsumable[i] : amethysteArticlesNotConsumable[i - amethysteArticlesConsumable.Count];
            bank.BuildPrefabWithInfos(this);

            allArticles.Add(bank);
        }
        // Starts with the offer whose id is 0, found by id rather than by slot.
        this.PrintCardArticle(this.GetArticleByID(0));
        m_lastSelected = allArticles[0];
        UpdateArticlesDisplay();
    }

    public void UpdateArticlesDisplay()
    {
        // OnEnable can run before Start has built the list, hence the null check.
        if (this.allArticles == null)
            return;

        for (int i = 0; i < allArticles.Count; i++ )
        {
            // Unlock state is looked up by slot index i.
            allArticles[i].SetState(ItemSaveWrapper.HasUnlockedItem(ItemSaveWrapper.eTypeItem.Bank, i));
        }
        Update_Amethyste(m_lastSelected);
    }
  
    public void PrintCardArticle(Bank_Article article)
    {
        // This runs before m_lastSelected is overwritten, so the previous entry can lose its
        // highlight.
        LockButton(article);
        m_lastSelected = article;
        article.PrintCardArticle(this.amethysteBoutiqueHeader);
        // The mode is Amethyste_Already_Buy only for the id 5 offer once its save flag is set.
        if (article.IsFirewall && SaveManager.PlayerSaveInfo.BoughtFirewallAmethyst)
            this.button_Mode = Button_Mode.Amethyste_Already_Buy;
        else
            this.button_Mode = Button_Mode.Purchase_Amethyste;
        this.Update_Amethyste(article);
    }

	private void Update_Amethyste(Bank_Article article)
	{
		switch (button_Mode)
		{
		case Button_Mode.Amethyste_Already_Buy:
		    Debug.LogWarning("Is this possible ?");
			tMaintenir.enabled = false;
            m_priceParent.gameObject.SetActive(false);
            lightItemGifted.SetActive(false);
            button_purchase.interactable = false;
			text_purchase.GetComponent<LocalizedText>().UpdateKey("STORE_ALREADY_EQUIPED");
				break;
		case Button_Mode.Purchase_Amethyste:
		    // An unlocked offer shows the gifted light and the unlock label in place of the price.
		    bool isAcquired = ItemSaveWrapper.HasUnlockedItem(ItemSaveWrapper.eTypeItem.Bank, article.ID);
	        tMaintenir.enabled = true;
	        lightItemGifted.SetActive(isAcquired);
	        m_priceParent.gameObject.SetActive(!isAcquired);
	        m_price.text = article.infos.GetPrice();
            button_purchase.interactable = true;
            tMaintenir.enabled = true;
		    text_purchase.GetComponent<LocalizedText>().UpdateKey( isAcquired ? "STORE_UNLOCK" : "STORE_BUY" );
				break;
		default:
		    Debug.LogError("Unexpected Button Value : " + button_Mode);
				break;
		}
	}

    private void LockButton(Bank_Article article)
    {
        Debug.Log("Locking button for article " + article.ID + ". Last selected is null? " + (m_lastSelected == null));
        SetArticleButtonState(article, true);
        if (m_lastSelected != null)
        {
            SetArticleButtonState(m_lastSelected, false);
        }
    }

    private void SetArticleButtonState( Bank_Article article, bool toggled)
    {
        article.buttonBuyImage.sprite = toggled ? selectedButton : unselectedButton;
        article.buttonUnlockImage.sprite = toggled ? selectedButtonUnlock : unselectedButtonUnlock;
        article.ColorTitle(toggled ? CustomColors.selectedPurple : Color.black);

        // Selected entries move to the Default layer, and all others to Button.
        string layerName = toggled ? "Default" : "Button";
        article.buyCanvas.sortingLayerName = layerName;
        article.unlockCanvas.sortingLayerName = layerName;
    }

    public void OnPurchase(int articleID)
    {
        // Purchases made while the screen is inactive are ignored here, and OnEnable refreshes the
        // screen when it returns.
        if (!gameObject.activeInHierarchy)
            return;

        Bank_Article article = GetArticleByID(articleID);
        if (article == null)
            return;

        article.PlayPurchaseAnimation();
        UpdateArticlesDisplay();    // Updating display
    }
    public Bank_Article GetArticleByID(int articleID)
    {
        // Returns null when no entry has that id.
        return allArticles.Find(a => a.ID == articleID);
    }
}
