/*
 * Shows the store's quotes as a scrolling column built from a pool of at most twelve Devise_Prefab
 * rows that are reused as they leave the camera view. InitQuotes splits StoreManager's quotes into
 * owned and locked lists and lays them out: owned first, then the unlock hint label, then locked.
 * It also sizes the content to hold every row. Each frame Update moves rows that scrolled off one
 * end to the other end and gives them the neighbouring quote. Test_gratis_quotes picks the
 * purchase button mode, and Update_Devises applies it and rebuilds the pool, so every mode change
 * is followed by a rebuild.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Display_Devises : MonoBehaviour
{
    /// <summary>
    /// Template cloned once per pooled row in InstantiateQuote.
    /// </summary>
    [SerializeField] public Devise_Prefab Quotes_Prefab;

    [SerializeField] public GameObject Amethyste; 
    public Button button_purchase;
    public Text tMaintenir;
    public Text text_purchase;
    public Text bubbleText;
    public GameObject lightItemGifted;
    public string num_devise_text;
    public GameObject devisesToUnlockText;

    /// <summary>
    /// Owned quotes in store order; they fill the top of the column.
    /// </summary>
    private List<Devise> unlockDevises;
    /// <summary>
    /// Quotes not yet owned, shown below the unlock hint label in store order.
    /// </summary>
    private List<Devise> lockDevises;
    /// <summary>
    /// Owned quotes then locked ones; a quote's index here sets its row's vertical position.
    /// </summary>
    private List<Devise> allDevises;
    /// <summary>
    /// Pooled rows in on-screen order; SetAtTheEnd and SetAtTheBeginning rotate the list so index 0
    /// stays the topmost row and index 11 the bottommost.
    /// </summary>
    private List<Devise_Prefab> displayedDevises;
    public Button_Mode button_devises; 
    public GameObject notif_gratis_quotes; 
    public GameObject bubble_devise;
    public GameObject dispoIcon;
    public VizirAvatarController vizir;
    /// <summary>
    /// Makes InitQuotes return without rebuilding; Update_Devises clears it to force a rebuild.
    /// </summary>
    private bool Initialized { get; set; } = false;
    /// <summary>
    /// Pool size; the recycling code addresses rows 0 and 11 directly, which matches this value.
    /// </summary>
    private const int numberDevisesToDisplay = 12;

    /// <summary>
    /// 0 before the first Test_gratis_quotes call, then 1 after a pass in Unlock mode and 2 after a
    /// pass in Purchase mode.
    /// </summary>
    private int previousMode;

    /// <summary>
    /// Runs both recycling passes every frame; each loops until its end row is back in view or no
    /// further quote exists in that direction.
    /// </summary>
    void Update()
    {
        CheckFirstDisplayedDevise();
        CheckLastDisplayedDevise();
    }

    /// <summary>
    /// Handles scrolling up: while the bottom row is out of view, it takes the quote just above the
    /// top row and moves to the top. The loop stops at the first owned quote, or at the first
    /// locked quote when nothing is owned.
    /// </summary>
    private void CheckLastDisplayedDevise()
    {
        while (!Utils.InViewPortCamera(displayedDevises[11].GetComponent<RectTransform>(), false))
        {
            if (displayedDevises[0].devise.Article_Owned)
            {
                // IndexOf gives 0 for the first owned quote, so that row has no predecessor and
                // recycling stops.
                if (unlockDevises.IndexOf(displayedDevises[0].devise) > 0)
                {
                    displayedDevises[11].devise = unlockDevises[unlockDevises.IndexOf(displayedDevises[0].devise) - 1];
                }
                else
                {
                    return;
                }
            }
            else
            {
                if (lockDevises.IndexOf(displayedDevises[0].devise) > 0)
                {
                    displayedDevises[11].devise = lockDevises[lockDevises.IndexOf(displayedDevises[0].devise) - 1];
                }
                else if (unlockDevises.Count > 0)
                {
                    // Crossing upward from the first locked quote lands on the last owned one;
                    // this branch only runs when something is owned.
                    displayedDevises[11].devise = unlockDevises[unlockDevises.Count - 1];
                }
                else
                {
                    return;
                }
            }

            // Refresh the row for its new quote, then move it to the front of the pool and to its
            // column position.
            displayedDevises[11].Launch();
            SetAtTheBeginning();
        }
    }

    /// <summary>
    /// Handles scrolling down: while the top row is out of view, it takes the quote just after the
    /// bottom row and moves below it. The first locked quote follows the last owned one; after the
    /// last locked quote the loop stops.
    /// </summary>
    private void CheckFirstDisplayedDevise()
    {
        while (!Utils.InViewPortCamera(displayedDevises[0].GetComponent<RectTransform>(), false))
        {
            if (displayedDevises[11].devise.Article_Owned)
            {
                if (unlockDevises.IndexOf(displayedDevises[11].devise) < unlockDevises.Count - 1)
                {
                    displayedDevises[0].devise = unlockDevises[unlockDevises.IndexOf(displayedDevises[11].devise) + 1];
                }
                else if (lockDevises.Count > 0)
                {
                    displayedDevises[0].devise = lockDevises[0];
                }
            }
            else
            {
                if (lockDevises.IndexOf(displayedDevises[11].devise) < lockDevises.Count - 1)
                {
                    displayedDevises[0].devise = lockDevises[lockDevises.IndexOf(displayedDevises[11].devise) + 1];
                }
                else
                {
                    return;
                }
            }
            displayedDevises[0].Launch();
            SetAtTheEnd();
        }
    }

    /// <summary>
    /// Moves the first pooled row to the end of the list and places it by its quote's allDevises
    /// index. Example: a locked quote at index 5 lands at y = -150 - 5*200 - 100 = -1250; the extra
    /// 100 clears the hint label. x is half the parent's width.
    /// </summary>
    private void SetAtTheEnd()
    {
        var tmp = displayedDevises[0];
        displayedDevises.RemoveAt(0);
        displayedDevises.Add(tmp);

        tmp.GetComponent<RectTransform>().anchoredPosition =
            new Vector3(this.transform.parent.GetComponent<RectTransform>().sizeDelta.x / 2, -150 - allDevises.IndexOf(tmp.devise) * 200 - (tmp.devise.Article_Owned ? 0 : 100));
    }

    /// <summary>
    /// Mirror of SetAtTheEnd: moves the last pooled row to the front and positions it with the same
    /// formula.
    /// </summary>
    private void SetAtTheBeginning()
    {
        var tmp = displayedDevises[11];
        displayedDevises.RemoveAt(11);
        displayedDevises.Insert(0, tmp);

        tmp.GetComponent<RectTransform>().anchoredPosition =
            new Vector3(this.transform.parent.GetComponent<RectTransform>().sizeDelta.x / 2, -150 - allDevises.IndexOf(tmp.devise) * 200 - (tmp.devise.Article_Owned ? 0 : 100));
    }
    
    /// <summary>
    /// Test_gratis_quotes ends in Update_Devises, which rebuilds the pool and sets Initialized, so
    /// the InitQuotes call after it returns early.
    /// </summary>
    public void Launch()
    {
        bubble_devise.SetActive(false);
        Test_gratis_quotes(); 
        InitQuotes(); 
    }

    /// <summary>
    /// Chooses Unlock mode while the save holds free quotes to unlock, otherwise Purchase mode.
    /// Either way it writes the count onto the badge and rebuilds through Update_Devises.
    /// </summary>
    public void Test_gratis_quotes()
    {
        if (SaveManager.PlayerSaveInfo.nb_devises_to_unlock > 0) 
        {
            button_devises = Button_Mode.Unlock_Devise;
            notif_gratis_quotes.SetActive(true); 
            notif_gratis_quotes.transform.GetChild(0).GetComponent<Text>().text = 
                SaveManager.PlayerSaveInfo.nb_devises_to_unlock.ToString(); 
            Update_Devises(); 
            previousMode = 1;
        } 
        else
        {
            button_devises = Button_Mode.Purchase_Devise;
            notif_gratis_quotes.SetActive(false); 
            notif_gratis_quotes.transform.GetChild(0).GetComponent<Text>().text = 
                SaveManager.PlayerSaveInfo.nb_devises_to_unlock.ToString(); 
            Update_Devises();
            
            // Stop auto purchase once no free quote is left to unlock
            if (previousMode == 1)
            {
                // previousMode is 1 only if the previous call took the Unlock branch, so this runs
                // once on the switch from Unlock to Purchase and not on repeated Purchase calls.
                MenuManager.UIMainController.StopAutomaticQuotePurchasing();
            }
            
            previousMode = 2;
        }
    }
    
    /// <summary>
    /// Rebuilds the pool from StoreManager's current ownership; existing rows are destroyed first
    /// so repeated builds don't stack clones.
    /// </summary>
    private void InitQuotes()
    {
        if (Initialized)
        {
            return;
        }
        
        if (displayedDevises != null)
        {
            foreach (var child in displayedDevises)
            {
                Destroy(child.gameObject);
            }
        }
        
        unlockDevises = new List<Devise>();
        lockDevises = new List<Devise>();
        allDevises = new List<Devise>();
        displayedDevises = new List<Devise_Prefab>();

        foreach (var d in StoreManager.instance.devises)
        {
            if (d.Article_Owned)
            {
                unlockDevises.Add(d);
                allDevises.Add(d);   
            }
            else
            {
                lockDevises.Add(d);
            }
        }
        
        // Locked quotes go after every owned one so that allDevises matches the on-screen order.
        foreach (var d in lockDevises)
        {
            allDevises.Add(d); 
        }

        // Height fits every quote at 200 units, plus the hint label height and a 50 unit margin;
        // e.g. 10 quotes with an 80 unit label give 2130.
        GetComponent<RectTransform>().sizeDelta =
            new Vector2(0, 200 * (unlockDevises.Count + lockDevises.Count) + devisesToUnlockText.GetComponent<RectTransform>().sizeDelta.y + 50);

        // Owned rows are created first with no padding; once twelve rows exist, the remaining
        // quotes are reached only by recycling.
        foreach (var d in unlockDevises)
        {
            if (displayedDevises.Count < numberDevisesToDisplay)
            {
                displayedDevises.Add(InstantiateQuote(Quotes_Prefab, transform, d, 0));
            }
        }
        
        // The label sits between the two groups. With 3 owned quotes it goes to y = -50 - 600 - 50
        // = -700, below the last owned row at -550 and above the first locked row at -850.
        devisesToUnlockText.GetComponent<RectTransform>().anchoredPosition =
            new Vector3(this.transform.parent.GetComponent<RectTransform>().sizeDelta.x / 2, -50 - unlockDevises.Count * 200 - 50);
        
        // Locked rows get 100 units of padding so they clear the hint label.
        foreach (var d in lockDevises)
        {
            if (displayedDevises.Count < numberDevisesToDisplay)
            {
                displayedDevises.Add(InstantiateQuote(Quotes_Prefab, transform, d, 100));
            }
        }

        // When I open the quotes panel, I want to make sure that we have selected the right one by updating the equipped quote
        MenuManager.UIMainController.m_profilPage.UpdateBubble();
        
        // Hide the text telling to the user how to unlock new quotes if all quotes are unlocked
        if (lockDevises.Count == 0)
        {
            devisesToUnlockText.GetComponent<Text>().enabled = false;
        }
        else
        {
            devisesToUnlockText.GetComponent<Text>().enabled = true;
        }

        Initialized = true;
    }

    /// <summary>
    /// Clones the template under parent and places it with the same formula as SetAtTheEnd, using
    /// padding for the locked offset. It then resets the scale to one and launches the clone with
    /// its quote, so allDevises must already be filled.
    /// </summary>
    private Devise_Prefab InstantiateQuote(Devise_Prefab model, Transform parent, Devise devise, float padding)
    {
        var clone = Instantiate(model, parent);

        clone.GetComponent<RectTransform>().anchoredPosition =
            new Vector3(this.transform.parent.GetComponent<RectTransform>().sizeDelta.x / 2, -150 - allDevises.IndexOf(devise) * 200 - padding);

        clone.transform.localScale = Vector3.one;
        clone.devise = devise;
        clone.Launch();

        return clone;
    }
    /// <summary>
    /// Sets the purchase button's label, icon, gift light and price display for button_devises.
    /// Clearing Initialized makes the closing CheckQuotes rebuild the pool.
    /// </summary>
    public void Update_Devises()
    {
        Initialized = false;
        
        switch (button_devises)
        {
            case Button_Mode.Equip_Devise:
                tMaintenir.enabled = false;
                Amethyste.SetActive(false);

                lightItemGifted.SetActive(false);
                button_purchase.enabled = true;
                
                text_purchase.GetComponent<LocalizedText>().UpdateKey("STORE_EQUIP");

                break;
            
            case Button_Mode.Purchase_Devise:
                tMaintenir.enabled = true;
                Amethyste.SetActive(true);
                
                lightItemGifted.SetActive(false);
                button_purchase.enabled = true;
                
                text_purchase.GetComponent<LocalizedText>().UpdateKey("STORE_BUY");
                // Purchase and Unlock modes use different images_bank entries for the availability
                // icon.
                dispoIcon.GetComponent<Image>().sprite = 
                    MenuManager.UIMainController.images_bank[13];
                break;
            
            case Button_Mode.Unlock_Devise:
                
                tMaintenir.enabled = true;
                Amethyste.SetActive(false);
                
                lightItemGifted.SetActive(true);
                button_purchase.enabled = true;

                text_purchase.GetComponent<LocalizedText>().UpdateKey("STORE_UNLOCK");
                
                dispoIcon.GetComponent<Image>().sprite = MenuManager.UIMainController.images_bank[14];
                break;
            
            default:
                // An unknown mode only logs here and still reaches the rebuild below.
                Debug.LogError("Unexpected Button Value : " + button_devises);
                break;
        }

        CheckQuotes();
    }

    /// <summary>
    /// Rebuilds if needed, then refills any gap at the top of the view at once instead of waiting
    /// for the next Update.
    /// </summary>
    private void CheckQuotes()
    {
        InitQuotes();
        CheckFirstDisplayedDevise();
    }

    /// <summary>
    /// Comparison in the form List.Sort expects, ordering by Number ascending: negative, zero or
    /// positive.
    /// </summary>
    private static int CompareDevise(Devise_Prefab d1, Devise_Prefab d2)
    {
        if (d1.devise.Number == d2.devise.Number)
        {
            return 0;
        }
        
        if (d1.devise.Number > d2.devise.Number)
        {
            return 1;
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// Makes quote _iD the equipped one in both StoreManager and the save, then refreshes the
    /// profile bubble and plays the equip sound.
    /// </summary>
    public static void Equipe_Devise(int _iD)
    {
        StoreManager.instance._iDevise_Active = _iD;

        SaveManager.PlayerSaveInfo.iQuoteEquiped = _iD;
        MenuManager.UIMainController.m_profilPage.UpdateBubble();
        SoundManager.PlayClip(SoundManager.Vizir_equipItem, 0);
    }

    private void UpdateEquippedQuote(Devise_Prefab dp)
    {
        dp.SetEquipped();
    }
    
    /// <summary>
    /// Runs only while no quote has been acquired. It unlocks a random quote, rebuilds the list,
    /// then copies StoreManager's active quote index into the save.
    /// </summary>
    public void CheckFirstUnlock()
    {
        if (StoreManager.instance.NbQuotesAcquired > 0)
        {
            return;
        }

        StoreManager.instance.Unlock_Random_Devise(true, true);
        
        Update_Devises();
        
        SaveManager.PlayerSaveInfo.iQuoteEquiped = StoreManager.instance._iDevise_Active;
    }

    public void Disabled_Bubble()
    {
        bubble_devise.SetActive(false);
    }
}
