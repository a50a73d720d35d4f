/*
 * Wraps Unity IAP as a lazily created singleton that is also built at load time, registering every
 * catalog product under the same ID for the Apple, Google Play and Amazon stores. Initialization
 * is asynchronous: storeController and extensions are only set in OnInitialized, so buying,
 * restoring and price lookups depend on it having run. Store results come in through the
 * IStoreListener methods and are forwarded to the four public delegates, which SSIAPCallback
 * fills. Ownership is decided by validating receipts locally, plus the stored Restore_Amazon flag
 * on Amazon.
 */
using UnityEngine;
using UnityEngine.Purchasing;

namespace ZaldeVik.Util
{
public class SSIAPModule : IStoreListener
{
	private IStoreController storeController;    // The Unity Purchasing system.
	private IExtensionProvider extensions;        // The store-specific Purchasing subsystems.

    static SSIAPModule _instance = null;

	public OnPurchaseProduct onPurchaseProduct;
	public OnPurchaseProductFailed onPurchaseProductFailed;
	public OnRestoreProduct onRestoreProduct;
	public OnRestoreProductFailed onRestoreProductFailed;

	public delegate void OnPurchaseProduct(PurchaseEventArgs args);
	public delegate void OnPurchaseProductFailed(Product i, PurchaseFailureReason p);
	public delegate void OnRestoreProduct(bool isValid);
	public delegate void OnRestoreProductFailed();


	public SSIAPModule()
    {
		// StandardPurchasingModule picks the store for the running platform; each product keeps
		// its catalog ID as its store-specific ID on all three stores.
		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		ProductCatalog catalog = ProductCatalog.LoadDefaultCatalog();
		foreach (ProductCatalogItem item in catalog.allProducts)
		{
			builder.AddProduct(item.id, item.type, new IDs(){
				{item.id, AppleAppStore.Name},
				{item.id, GooglePlay.Name},
                {item.id, AmazonApps.Name}
			});
		}


		// Initialization finishes later by calling OnInitialized or OnInitializeFailed on this
		// object.
		UnityPurchasing.Initialize (this, builder);
	}

	public static SSIAPModule Instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = new SSIAPModule();
			}

			return _instance;
		}
	}

	/// <summary>
	/// Runs once on load so store initialization starts before any caller touches Instance.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	public static void InitIAPRuntime()
	{
		if (_instance == null) {
			_instance = new SSIAPModule ();
		}
	}

	/// <summary>
	/// Purchase is refused with the inapp_already_purchased popup if any catalog product has a
	/// valid receipt, not only the requested one, or if the Amazon flag is set. An unknown or
	/// unavailable product ID returns with no callback or popup.
	/// </summary>
	public void BuyInappProduct(string productID)
    {
        ProductCatalog catalog = ProductCatalog.LoadDefaultCatalog();
        foreach (ProductCatalogItem item in catalog.allProducts)
        {
            if(CheckReceiptValidation(storeController.products.WithID(item.id)))
            {
                NativePopupController.ShowPopupNormal(string.Empty, "inapp_already_purchased", () => {});

                return;
            }
        }

        if (SettingInspector.GetCurrentAndroidPlatform() == AndroidPlatform.Amazon)
        {
            if (PlayerPrefs.HasKey("Restore_Amazon")
                && PlayerPrefs.GetInt("Restore_Amazon") == 1)
            {
                NativePopupController.ShowPopupNormal(string.Empty, "inapp_already_purchased", () => { });

                return;
            }
        }
     

        var product = storeController.products.WithID(productID);

        if (product == null || !product.availableToPurchase)
            return;

        storeController.InitiatePurchase(productID);
    }

    public void OnInitialized(IStoreController c, IExtensionProvider p)
	{
		storeController = c;
		extensions = p;

        // Deferred Apple purchases are routed to OnDeferred, which does nothing.
        extensions.GetExtension<IAppleExtensions>().RegisterPurchaseDeferredListener(OnDeferred);

        // The first product with a valid receipt unlocks content and ends the scan; the Amazon
        // flag is checked only if none validates.
        foreach (Product item in storeController.products.all)
        {
            bool isValidate = CheckReceiptValidation(item);
            if (isValidate == true)
            {
                Sc_SceneManager.Instance.Purchasing();
                // 구매한거
                return;
            }
        }

        if (SettingInspector.GetCurrentAndroidPlatform() == AndroidPlatform.Amazon)
        {
            if (PlayerPrefs.HasKey("Restore_Amazon")
                && PlayerPrefs.GetInt("Restore_Amazon") == 1)
            {
                Sc_SceneManager.Instance.Purchasing();
            }
        }
    }

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		// Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
	}

	/// <summary>
	/// Returning Complete rather than Pending tells Unity IAP the purchase is finished, whether or
	/// not a delegate handled it.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        if (onPurchaseProduct != null)
        {
            onPurchaseProduct(args);
        }
        else if (onPurchaseProduct == null)
        {
            Debug.Log("PurchaseProduct delegate is null");
        }



        return PurchaseProcessingResult.Complete;
    }

	public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
		if (onPurchaseProductFailed != null) {
			onPurchaseProductFailed (i, p);
		}else if (onPurchaseProductFailed == null) {
			Debug.Log("PurchaseProductFailed delegate is null");
		}

    }

    public void RestorePurchase()
    {
        // Restore goes through the Google Play extension whatever the platform; the result arrives
        // in OnRestoreResult.
        extensions.GetExtension<IGooglePlayStoreExtensions>().RestoreTransactions(OnRestoreResult);
    }

    void OnRestoreResult(bool succ)
    {
        if (succ) {
            // Turns true once any product validates, and the guard then skips checking later
            // products, so the delegate gets true if at least one receipt is valid.
            bool isValidate = false;
            foreach (Product item in storeController.products.all)
            {
                if (isValidate == false)
                {
                    isValidate = CheckReceiptValidation(item);              
                }
            }

			if (onRestoreProduct != null) {
                onRestoreProduct(isValidate);
			}else if(onRestoreProduct == null){
				Debug.Log("RestoreProduct delegate is null");
			}

        }else{

            if (onRestoreProductFailed != null) {
				onRestoreProductFailed ();
			}else if(onRestoreProductFailed == null){
				Debug.Log("RestoreProductFailed delegate is null");
			}
        }
    }

    void OnDeferred(Product item)
    {
    }

    /// <summary>
    /// Returns null when the product is unknown, not available to purchase, or the key is none of
    /// the six listed; localPrice is a boxed decimal and meta the whole metadata object.
    /// </summary>
    public object GetLocalData(string id, string key)
    {
        Product lProduct = storeController.products.WithID(id);

        if (null != lProduct)
        {
            if (lProduct.availableToPurchase)
            {
                switch (key)
                {
                    case "localPrice":
                        return lProduct.metadata.localizedPrice;
                    case "localPriceStr":
                        return lProduct.metadata.localizedPriceString;
                    case "localTitle":
                        return lProduct.metadata.localizedTitle;
                    case "localDes":
                        return lProduct.metadata.localizedDescription;
                    case "meta":
                        return lProduct.metadata;
                    case "tid":
                        return lProduct.transactionID;
                    default:
                        break;
                }
            }
        }

        return null;
    }

    
    bool CheckReceiptValidation(Product item)
    {
        // We now check to see if the receipt is valid
        var isValidate = true;
        // A new validator is built on each call from the Google and Apple tangle data and the
        // app's identifier.
        var validator = new UnityEngine.Purchasing.Security.CrossPlatformValidator(UnityEngine.Purchasing.Security.GooglePlayTangle.Data(),
            UnityEngine.Purchasing.Security.AppleTangle.Data(), Application.identifier);
        try
        {
            // Validate throws IAPSecurityException for a receipt that fails its checks, the only
            // path that returns false; any other exception type reaches the caller.
            var result = validator.Validate(item.receipt);
            Debug.Log("Receipt is valid. Contents:");
            foreach (UnityEngine.Purchasing.Security.IPurchaseReceipt productReceipt in result)
            {
                Debug.Log(productReceipt.productID);
                Debug.Log(productReceipt.purchaseDate);
                Debug.Log(productReceipt.transactionID);
            }
        }
        catch (UnityEngine.Purchasing.Security.IAPSecurityException)
        {
            Debug.Log("Invalid receipt, not unlocking content");
            isValidate = false;
        }
        return isValidate;
    }
}
}
