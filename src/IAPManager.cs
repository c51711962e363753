using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The bank's in-app purchases through Unity IAP. A product's value is the bank article id
/// (0 to 4 the amethyst packs, 5 the no-ads article) and its store id is its name.
/// </summary>
public class IAPManager : MonoSingleton<IAPManager>, IStoreListener
{
	public enum eProduct { Amethysts0, Amethysts1, Amethysts2, Amethysts3, Amethysts4, NoAds }

	public class ProductInfo
	{
		public string price;
		public int amethystQuantity;

		public ProductInfo(string price, int amethystQuantity)
		{
			this.price = price;
			this.amethystQuantity = amethystQuantity;
		}
	}

	public static Dictionary<eProduct, ProductInfo> DictionaryProductInfo = new Dictionary<eProduct, ProductInfo>()
	{
		{ eProduct.Amethysts0, new ProductInfo("0,99 €", 50) },
		{ eProduct.Amethysts1, new ProductInfo("2,99 €", 150) },
		{ eProduct.Amethysts2, new ProductInfo("5,99 €", 350) },
		{ eProduct.Amethysts3, new ProductInfo("11,99 €", 800) },
		{ eProduct.Amethysts4, new ProductInfo("24,99 €", 2000) },
		{ eProduct.NoAds, new ProductInfo("2,99 €", 0) },
	};

	private IStoreController m_storeController;

	protected override void Awake()
	{
		base.Awake();
		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		foreach (eProduct product in DictionaryProductInfo.Keys)
			builder.AddProduct(product.ToString(), product == eProduct.NoAds ? ProductType.NonConsumable : ProductType.Consumable);
		UnityPurchasing.Initialize(this, builder);
	}

	public void Buy_Article(int id)
	{
		if (m_storeController == null)
		{
			OnPurchaseFailed(null, PurchaseFailureReason.PurchasingUnavailable);
			return;
		}
		m_storeController.InitiatePurchase(((eProduct)id).ToString());
	}

	/// <summary>
	/// Grants a bought or gifted bank article: the no-ads article, or the pack's amethysts that
	/// stream into the bank counter.
	/// </summary>
	public static void OnBuyingConsumable(eProduct product, int id)
	{
		if (product == eProduct.NoAds)
		{
			if (!SaveManager.PlayerSaveInfo.BoughtFirewallAmethyst)
				SaveManager.PlayerSaveInfo.BuyFireWallAmethyst();
		}
		else
		{
			int quantity = DictionaryProductInfo[product].amethystQuantity;
			// The counters count up with the balls; the last one gives updates back.
			MenuManager.UIMainController.profilButton.AllowUpdates = false;
			SaveManager.PlayerSaveInfo.virtualMoney += quantity;
			Display_Bank_Amethystes bank = MenuManager.UIMainController.iapBank;
			MenuManager.UIMainController.xpAnims.SpawnInBank(quantity, bank.GetArticleByID(id).gameObject, bank.AmethystImage, id);
		}
		SaveManager.SaveEverything();
		MenuManager.UIMainController.iapBank.OnPurchase(id);
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		m_storeController = controller;
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.LogWarning("In-app purchases unavailable: " + error);
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		eProduct product = (eProduct)Enum.Parse(typeof(eProduct), e.purchasedProduct.definition.id);
		OnBuyingConsumable(product, (int)product);
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
	{
		Debug.LogWarning("Purchase of " + (product == null ? "?" : product.definition.id) + " failed: " + reason);
		MenuManager.DisplayMessage("ERROR_SERVOR", "ERROR_DEFAULT_TITLE");
	}
}
