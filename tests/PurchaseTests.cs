/*
 * Tests buying the full pack after the parental gate, and restoring it, through the home scene and
 * the store's purchase records. Home runs offline, so the events a purchase logs are expected in
 * the saved failed-event file that SavedLogs reads. BackHome waits for the loading scene and then
 * home's main group, and Free and Locked read the results of a purchase. Restore goes through the
 * info popup's restore button and returns the dialog it raises.
 */
using System.IO;
using Example;
using StandIn;
using UnityEngine;
using Xunit;
using static PopupTests;

/// <summary>Buying the full pack through the store stand-in after the parental gate, and restoring it.</summary>
public class PurchaseTests
{
    /// <summary>
    /// The file where events are kept when sending fails, which is always the case with Home's
    /// network off.
    /// </summary>
    static string SavedLogs => File.ReadAllText(Path.Combine(Application.persistentDataPath, "my_app_data", "send_failed_event.json"));

    static bool Free => Sc_SceneManager.Instance.GetFreeUserCheck();

    /// <summary>
    /// First the loading scene within two seconds, then home's MainObjectGroup within ten.
    /// </summary>
    static bool BackHome() => Host.RunUntil(() => Host.ActiveScene == Scenes.Loading, 2f) && Host.RunUntil(() => GameObject.Find("MainObjectGroup") != null, 10f);

    /// <summary>
    /// The first child of CircleBoardGame being active means that game is locked.
    /// </summary>
    static bool Locked => GameObject.Find("CircleBoardGame").transform.GetChild(0).gameObject.activeSelf;

    static string[] Restore()
    {
        Host.Click(GameObject.Find("InfoButton"));
        Host.Click(Variant("PopupInfo", "RestoreBtn"));
        Host.Frame();
        // The info popup is expected to close as soon as restore is tapped.
        Assert.False(Sc_PopupController.Instance.GetPopupActiveState("PopupInfo"));
        return Host.Dialog;
    }

    [Fact]
    public void UnpaidPurchaseEndsInBuyCancelWhoseOkGoesHomeAndIsLogged()
    {
        Home();
        EnterDigits(d => d);
        Host.Seconds(0.2f);
        Assert.Equal("The purchase was cancelled.", Host.Dialog[1]);
        // Confirming the cancel dialog goes home with the user still free and the game locked, and
        // "lb_btn" is logged.
        Host.Answer(true);
        Assert.True(BackHome());
        Assert.True(Free);
        Assert.True(Locked);
        Assert.Contains("lb_btn", SavedLogs);
    }

    [Fact]
    public void ApprovedPurchaseUnlocksLogsGoesHomeAndAReceiptUnlocksTheNextStart()
    {
        Home();
        // Approving before the gate makes the purchase succeed.
        AppStore.Approve();
        EnterDigits(d => d);
        Assert.True(BackHome());
        Assert.Null(Host.Dialog);
        Assert.False(Free);
        Assert.False(Locked);
        Assert.Contains("rb_btn", SavedLogs);

        // A new run on the same install, with no purchase made, is still unlocked by the stored
        // receipt.
        Home(newInstall: false);
        Assert.False(Free);
    }

    [Fact]
    public void RestoreReportsWhetherTheStoreHoldsAValidPurchase()
    {
        Home();
        Assert.Equal("There is no purchase to restore.", Restore()[1]);
        Host.Answer(true);
        Assert.True(BackHome());

        AppStore.Approve();
        EnterDigits(d => d);
        Assert.True(BackHome());
        Assert.Equal("Your purchase has been restored.", Restore()[1]);
    }

    [Fact]
    public void StoreRefusesAReceiptItDidNotIssue()
    {
        Home();
        AppStore.Approve();
        EnterDigits(d => d);
        Assert.True(BackHome());
        string records = Path.Combine(Application.persistentDataPath, "AppStore", "purchases.json");
        // Renaming the product in the store's records makes the receipt one the store never
        // issued; the next start treats the user as free, and restore finds nothing.
        File.WriteAllText(records, File.ReadAllText(records).Replace("fullpack", "qrpack"));

        Home(newInstall: false);
        Assert.True(Free);
        Assert.Equal("There is no purchase to restore.", Restore()[1]);
    }
}
