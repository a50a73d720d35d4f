/*
 * Drives the home scene's popup controller through its info, buy and prize popups, the language
 * buttons and the KidsLock parental gate. Home starts a fresh run at home with the network off and
 * hooks building the loading scene. The static helpers find popup parts by child path, pick the
 * variant for the current language, read the three digits the gate shows, and check which sound
 * clips are playing. EnterDigits opens the gate through the buy popup when it is not already open,
 * waits for its open animation, and taps whatever digits the answer function returns for the shown
 * ones; the purchase and more-apps tests reuse it.
 */
using System;
using System.Linq;
using Example;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ZaldeVik.Util;

/// <summary>The popup root on home: popups, language buttons, the buy popup and the parental gate.</summary>
public class PopupTests
{
    static Sc_PopupController Popups => Sc_PopupController.Instance;

    /// <summary>A new run at home (loading scene built too), event logs failing so they are kept.</summary>
    internal static void Home(bool newInstall = true)
    {
        Play.NewRun(Scenes.Home, () => Scenes.BuildHome(), newInstall);
        // Any later return home passes through the loading scene, and this handler builds it when
        // it loads.
        SceneManager.sceneLoaded += (s, m) => { if (s.name == Scenes.Loading) Scenes.BuildLoading(); };
        Host.Setting("STANDIN_NETWORK", "none");
        Host.Frame();
    }

    /// <summary>
    /// Walks one child name at a time; a missing name leaves t null, and the next step throws.
    /// </summary>
    internal static GameObject Find(GameObject root, params string[] path)
    {
        Transform t = root.transform;
        foreach (string n in path) t = t.Find(n);
        return t.gameObject;
    }

    /// <summary>
    /// The language index picks the group's child: 0 is English, 1 Korea, and so on, so after the
    /// Korea button the Korea variant's button is found.
    /// </summary>
    internal static GameObject Variant(string popup, string button) =>
        Find(Popups.GetPopupObj(popup), "LanguageGroup", new[] { "English", "Korea", "China", "Japan", "Spain" }[Sc_SceneManager.Instance.GetLanguage()], button);

    /// <summary>
    /// Names of the LanguageGroup children that are active, in child order.
    /// </summary>
    static string[] Shown(string popup) =>
        Popups.GetPopupObj(popup).transform.Find("LanguageGroup").Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToArray();

    /// <summary>
    /// Clips are named PopupSoundManager_&lt;n&gt;, so Playing(10) looks for PopupSoundManager_10.
    /// </summary>
    static bool Playing(int clip) => GameObject.Find("PopupSoundManager").GetComponents<AudioSource>().Any(a => a.isPlaying && a.clip.name == "PopupSoundManager_" + clip);

    static GameObject Gate(params string[] path) => Find(KidsLock.instance.gameObject, new[] { "Images" }.Concat(path).ToArray());

    /// <summary>
    /// Each digit is the last character of its sprite's texture name minus '0'; a name ending in
    /// "4" gives 4.
    /// </summary>
    static int[] Digits() => Enumerable.Range(0, 3).Select(i => Gate("Wordnum_Panal", "word_" + i).GetComponent<Image>().sprite.texture.name.Last() - '0').ToArray();

    /// <summary>Opens the gate from the buy popup, waits for its open tween and taps three digits.</summary>
    internal static void EnterDigits(Func<int[], int[]> answer)
    {
        // The gate is opened only when closed, so a repeated round after a wrong answer taps the
        // gate that is already open.
        if (!KidsLock.instance || !KidsLock.instance.gameObject.activeSelf)
        {
            Popups.ActiveBuyPopup("origin");
            Host.Click(Variant("PopupBuy", "BuyBtn"));
        }
        // A quarter second covers the open tween; the scale check confirms it finished before any
        // taps.
        Host.Seconds(0.25f);
        Assert.Equal(Vector3.one, Gate().transform.localScale);
        // An identity answer taps the shown digits in order; a changed array gives a wrong round.
        foreach (int d in answer(Digits())) Host.Click(Gate("Button_Panel", "Button_" + d));
    }

    [Fact]
    public void InfoButtonOpensOnePopupWhoseCloseButtonClosesItWhenItsSoundEnds()
    {
        Home();
        GameObject guide = Popups.GetPopupObj("PopupInfoGuide"), info = Popups.GetPopupObj("PopupInfo");
        Assert.True(guide.activeSelf);
        // The guide opens at the info button's position and must be gone after five seconds.
        Assert.Equal(GameObject.Find("InfoButton").transform.position, guide.transform.position);
        Host.Seconds(5f);
        Assert.False(guide.activeSelf);

        Host.Click(GameObject.Find("InfoButton"));
        Assert.True(info.activeSelf);
        Assert.True(Playing(10));
        // Asking for PopupPrize while the info popup is open leaves it closed.
        Popups.ActivePopupByName("PopupPrize");
        Assert.False(Popups.GetPopupActiveState("PopupPrize"));

        // The close tap does not hide the popup at once; it hides within 0.3 s, once its sound
        // ends.
        Host.Click(Find(info, "CloseButton"));
        Assert.True(info.activeSelf);
        Assert.True(Host.RunUntil(() => !info.activeSelf, 0.3f));
        Assert.False(Popups.IsActivePopup());
    }

    [Fact]
    public void LanguageButtonSwitchesEveryPopupStoresTheLanguageAndRetitlesHome()
    {
        // The language set before home is built picks Spain as the only variant shown.
        Play.NewRun(Scenes.Home, () => { Host.Setting("STANDIN_LANGUAGE", "Spanish"); Scenes.BuildHome(); });
        Assert.Equal(new[] { "Spain" }, Shown("PopupInfo"));
        Host.Click(Find(GameObject.Find("LanguageButtonGroup"), "Korea"));
        foreach (string popup in new[] { "PopupInfo", "PopupBuy", "PopupPrize" })
        {
            Assert.Equal(new[] { "Korea" }, Shown(popup));
        }
        // Korea is stored as index 1, the same index Variant maps to "Korea".
        Assert.Equal(1, PlayerPrefs.GetInt("Lang"));
        Assert.Equal("main_title_ko", GameObject.Find("TitleName").GetComponent<UISprite>().spriteName);
    }

    [Fact]
    public void BuyPopupShowsThePackPriceAndNarrationAndBuyBtnOpensTheGateInItsLanguage()
    {
        Home();
        // The sale popup shows $2.99, and the origin popup later shows $4.99.
        Popups.ActiveBuyPopup("sale");
        Assert.Equal("$2.99", GameObject.Find("PriceLable").GetComponent<UILabel>().text);
        Host.Click(Find(Popups.GetPopupObj("PopupBuy"), "CloseButton"));
        Host.Seconds(0.25f);

        Host.Click(Find(GameObject.Find("LanguageButtonGroup"), "Japan"));
        Popups.ActiveBuyPopup("origin");
        Assert.True(Popups.GetPopupActiveState("PopupBuy"));
        Assert.Equal("$4.99", GameObject.Find("PriceLable").GetComponent<UILabel>().text);
        Assert.True(Playing(14));

        Host.Click(Variant("PopupBuy", "BuyBtn"));
        Assert.False(Popups.GetPopupActiveState("PopupBuy"));
        Assert.True(KidsLock.instance.gameObject.activeSelf);
        // The gate takes the language chosen with the Japan button.
        Assert.Equal(SystemLanguage.Japanese, KidsLock.instance.Language);
        // The open gate still counts as an active popup once the buy popup has closed.
        Assert.True(Popups.IsActivePopup());
    }

    [Fact]
    public void GateTakesTheShownDigitsInOrderThenClosesAndStartsThePurchase()
    {
        Home();
        EnterDigits(d => d);
        // After three right digits every input mark is shown.
        Assert.True(Gate("Input_Panal").transform.Cast<Transform>().All(t => t.gameObject.activeSelf));
        Host.Seconds(0.5f);
        Assert.False(KidsLock.instance.gameObject.activeSelf);
        // Once closed, the gate's scale is (0, 0, 1) and its fade image is fully transparent.
        Assert.Equal(new Vector3(0f, 0f, 1f), Gate().transform.localScale);
        Assert.Equal(0f, Find(KidsLock.instance.gameObject, "Fade").GetComponent<Image>().color.a);
        // No purchase is approved here, so the store's cancel message appears.
        Assert.Equal("The purchase was cancelled.", Host.Dialog[1]);
    }

    [Fact]
    public void GateShakesAndRenewsDigitsOnAWrongRoundAndFailsAfterThree()
    {
        Home();
        // Every digit shifted by one makes the round wrong.
        EnterDigits(d => d.Select(x => (x + 1) % 10).ToArray());
        int[] first = Digits();
        // Three frames in, the shake is still moving the gate; 0.3 s later it is back at x = 0
        // with cleared marks and new digits.
        Host.Frame(3);
        Assert.NotEqual(0f, Gate().transform.localPosition.x);
        Host.Seconds(0.3f);
        Assert.Equal(0f, Gate().transform.localPosition.x);
        Assert.True(KidsLock.instance.gameObject.activeSelf);
        Assert.True(Gate("Input_Panal").transform.Cast<Transform>().All(t => !t.gameObject.activeSelf));
        Assert.NotEqual(first, Digits());

        // Two more wrong rounds, each off by a single digit; after the third, the gate closes with
        // no popup left and no dialog.
        EnterDigits(d => new[] { d[0], d[1], (d[2] + 1) % 10 });
        Host.Seconds(0.4f);
        EnterDigits(d => new[] { (d[0] + 1) % 10, d[1], d[2] });
        Host.Seconds(0.7f);
        Assert.False(KidsLock.instance.gameObject.activeSelf);
        Assert.False(Popups.IsActivePopup());
        Assert.Null(Host.Dialog);
    }
}
