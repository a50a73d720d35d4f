/*
 * Bridges purchase events from SSIAPModule to popups, scene flow and event logging. Creating the
 * component hooks its four handlers into the module's delegates, so Instance must exist before a
 * purchase or restore result arrives, or the module only logs that a delegate is null. A product
 * ID can be staged with SettingBuyProductID and is consumed by the next BuyProduct call.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using ZaldeVik.Util.Patcher;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace ZaldeVik.Util
{
public class SSIAPCallback : MonoBehaviour
{
    static SSIAPCallback _instance = null;
    /// <summary>
    /// Staged product ID shared by all callers; empty means nothing is staged, and every BuyProduct
    /// call resets it to empty.
    /// </summary>
    static string buyProductID = string.Empty;

    private SSIAPCallback()
    {
        SSIAPModule.Instance.onPurchaseProduct = OnPurchaseProduct;
        SSIAPModule.Instance.onPurchaseProductFailed = OnPurchaseProductFailed;
        SSIAPModule.Instance.onRestoreProduct = OnRestoreProduct;
        SSIAPModule.Instance.onRestoreProductFailed = OnRestoreProductFailed;
    }

    public static SSIAPCallback Instance
    {
        get
        {
            if (_instance == null)
            {
                // DontDestroyOnLoad keeps the component, and with it the delegate hookup, alive
                // across scene loads.
                GameObject obj = new GameObject("IAPCallbackModul");
                obj.AddComponent<SSIAPCallback>();
                _instance = obj.GetComponent<SSIAPCallback>();
                DontDestroyOnLoad(_instance);
            }

            return _instance;
        }
    }

    /// <summary>
    /// A staged ID wins over the argument: after SettingBuyProductID("a"), BuyProduct("b") buys
    /// "a". With nothing staged the argument is used.
    /// </summary>
    public void BuyProduct(string productID = "")
    {
        if (string.IsNullOrEmpty(buyProductID))
        {
            buyProductID = productID;
        }

        SSIAPModule.Instance.BuyInappProduct(buyProductID);

        buyProductID = string.Empty;
    }

    public void SettingBuyProductID(string productID)
    {
        buyProductID = productID;
    }

    public void RestoreProduct()
    {
        SSIAPModule.Instance.RestorePurchase();
    }

    void OnPurchaseProduct(PurchaseEventArgs args)
    {
        // On Android, a purchase in any scene other than MyBodyMainScene only unlocks and returns,
        // skipping the log and the jump home. Amazon purchases also set the Restore_Amazon
        // preference that SSIAPModule later reads as proof of purchase.
        if(Application.platform == RuntimePlatform.Android)
        {
            if(SettingInspector.GetCurrentAndroidPlatform() == AndroidPlatform.Amazon)
            {
                PlayerPrefs.SetInt("Restore_Amazon", 1);
                PlayerPrefs.Save();
            }
            if(SceneManager.GetActiveScene().name != "MyBodyMainScene")
            {
                Sc_SceneManager.Instance.Purchasing();
                return;
            }
        }

        var data = new Dictionary<string, object>{
            {"uid", args.purchasedProduct.definition.id },
            {"purchase_date", System.DateTime.Now.ToString()},
            {"tid", args.purchasedProduct.transactionID }
        };

        StartCoroutine(LogSender.SendEventLog("rb_btn", data));
        Sc_SceneManager.Instance.Purchasing();
        Sc_SceneManager.Instance.JumpToHomeScene();
    }

    void OnPurchaseProductFailed(Product i, PurchaseFailureReason p)
    {
        // Shows the buy_cancel popup whose confirmation returns home, then logs the product ID and
        // transaction ID.
        NativePopupController.ShowPopupNormal(string.Empty, "buy_cancel", () => 
        {
            Sc_SceneManager.Instance.JumpToHomeScene();
        });

        var data = new Dictionary<string, object>{
            {"item_name", i.definition.id },
            {"tid", i.transactionID }

        };

        StartCoroutine(LogSender.SendEventLog("lb_btn", data));
    }

    void OnRestoreProduct(bool isAvalid)
    {
        // Closes any PopupInfo popup before showing the outcome; both outcomes return home when
        // dismissed, and only a found purchase is logged.
        Sc_PopupController.Instance.ClosePopupByName("PopupInfo");

        if (isAvalid)
        {
            NativePopupController.ShowPopupNormal(string.Empty, "restore_item_title", () =>
            {
                Sc_SceneManager.Instance.JumpToHomeScene();
            });

            StartCoroutine(LogSender.SendEventLog("restore_btn", null));
        }
        else
        {
            NativePopupController.ShowPopupNormal(string.Empty, "restore_item_no_restore_item", () =>
            {
                Sc_SceneManager.Instance.JumpToHomeScene();
            });
        }
    }

    void OnRestoreProductFailed()
    {
        Sc_PopupController.Instance.ClosePopupByName("PopupInfo");
        NativePopupController.ShowPopupNormal(string.Empty, "restore_item_no_restore_item", () =>
        {
            Sc_SceneManager.Instance.JumpToHomeScene();
        });
    }
}
}
