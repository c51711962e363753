/*
 * Describes one bank offer and writes it into two UI layouts: a list entry on a Bank_Article
 * (BuildPrefab) and the detail card under a header object (PrintCardArticle). The base class fills
 * the image and texts that both kinds share, then each subclass adds its own label. Consumables
 * show the product's quantity, and non-consumables show a localized mini description. Price and
 * quantity are read live from IAPManager.DictionaryProductInfo by product, not from serialized
 * values.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public abstract class AmethysteArticle
{
    /// <summary>
    /// Matched by Bank_Article.ID, and copied to UI_MainController.Id_Bankitem when the card is
    /// shown.
    /// </summary>
    public int id;
    public int indexImageBank;
    public string localizedKey_Title;
    public string localizedKey_UnderTitle;
    public string localizedKey_Description;

    /// <summary>
    /// Shows or hides the three quantity children on the detail card.
    /// </summary>
    public bool activeQteIcon = false;

    public IAPManager.eProduct product;
    public virtual void BuildPrefab(Bank_Article bank_article)
    {
        bank_article.transform.GetChild(1).GetComponent<Image>().sprite = MenuManager.UIMainController.images_bank[indexImageBank];
        bank_article.transform.GetChild(2).GetComponent<LocalizedText>().UpdateKey(localizedKey_Title);
    }



    public virtual void PrintCardArticle(GameObject amethysteBoutiqueHeader)
    {
        amethysteBoutiqueHeader.transform.GetChild(3).GetChild(3).GetComponent<Image>().sprite = MenuManager.UIMainController.images_bank[indexImageBank];
        amethysteBoutiqueHeader.transform.GetChild(3).GetChild(0).GetChild(0).GetComponent<LocalizedText>().UpdateKey(localizedKey_Title);
        amethysteBoutiqueHeader.transform.GetChild(3).GetChild(1).GetComponent<LocalizedText>().UpdateKey(localizedKey_UnderTitle);

        amethysteBoutiqueHeader.transform.GetChild(3).GetChild(0).GetChild(1).gameObject.SetActive(activeQteIcon);
        amethysteBoutiqueHeader.transform.GetChild(3).GetChild(0).GetChild(2).gameObject.SetActive(activeQteIcon);
        amethysteBoutiqueHeader.transform.GetChild(3).GetChild(0).GetChild(3).gameObject.SetActive(activeQteIcon);

        amethysteBoutiqueHeader.transform.GetChild(3).GetChild(2).GetComponent<LocalizedText>().UpdateKey(localizedKey_Description);

        // Stores the shown offer in a static field, so a later buy acts on this one.
        UI_MainController.Id_Bankitem = id;
    }

    public string GetPrice()
    {
        return IAPManager.DictionaryProductInfo[product].price;
    }


}

[System.Serializable]
public class AmethysteArticleConsumable : AmethysteArticle
{
    public override void BuildPrefab(Bank_Article bank_article)
    {
        base.BuildPrefab(bank_article);
        // A quantity of 500 shows as "+500".
        bank_article.transform.GetChild(0).transform.GetChild(0).GetComponent<Text>().text = "+" + GetAmethystQuantity();
    }

    public override void PrintCardArticle(GameObject amethysteBoutiqueHeader)
    {
        base.PrintCardArticle(amethysteBoutiqueHeader);
        // Overwrites the text of the first quantity child, so a quantity of 500 makes the card
        // read " (+500 ".
        amethysteBoutiqueHeader.transform.GetChild(3).GetChild(0).GetChild(1).GetComponent<Text>().text = " (+" + GetAmethystQuantity() + " ";
    }
    private int GetAmethystQuantity()
    {
        return IAPManager.DictionaryProductInfo[product].amethystQuantity;
    }
}

[System.Serializable]
public class AmethysteArticleNotConsumable : AmethysteArticle
{
    public string localizedKey_miniDescription;
    public override void BuildPrefab(Bank_Article bank_article)
    {
        base.BuildPrefab(bank_article);
        // The label gets a LocalizedText added here before its key is set, and the icon beside it
        // is hidden.
        bank_article.transform.GetChild(0).transform.GetChild(0).gameObject.AddComponent<LocalizedText>();
        bank_article.transform.GetChild(0).transform.GetChild(0).GetComponent<LocalizedText>().UpdateKey(localizedKey_miniDescription);
        bank_article.transform.GetChild(0).transform.GetChild(1).GetComponent<Image>().enabled = false;
    }
}
