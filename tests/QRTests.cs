/*
 * Tests the QR scene by encoding text into QR images with ZXing and feeding them to the decoder as
 * camera frames. Run reaches the scene as a player would, from home through the info popup's QR
 * button, while a sceneLoaded handler builds the scene's framework, message box and decoder, and
 * wires each button to the scene method of the same name. The tests then check which popup or
 * message box each code opens, whether scanning resumes after it closes, and what the three stop
 * buttons do to the camera, the buy popup and the free-user state.
 */
using Example;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;
using static Example.Build;

/// <summary>The QR scene: codes held up to the camera, read by the decoder plug-in, and its buttons.</summary>
public class QRTests
{
    /// <summary>
    /// The code the tests expect to open the sale buy popup; other links show the message box.
    /// </summary>
    const string Offer = "http://link.qrcode.example/3604/?m=qr";
    /// <summary>
    /// The handler in Run replaces these on each load, so they always refer to the current scene's
    /// objects.
    /// </summary>
    static QRCodeDecodeController qr;
    static GameObject box;

    static Sc_PopupController Popups { get { return Sc_PopupController.Instance; } }

    /// <summary>Home, the info button, then the info popup's QR button, as the player goes.</summary>
    static void Run()
    {
        PopupTests.Home();
        Host.RunStartupMethods();
        SceneManager.sceneLoaded += (s, mode) =>
        {
            if (s.name != "QRScene") return;
            GameObject fw = BaseScene("QRScene", 0);
            box = Obj("MessageBox");
            qr = Obj("QRController").Add<QRCodeDecodeController>();
            qr.e_DeviceController = qr.gameObject.Add<DeviceCameraController>();
            fw.Add<Sc_AnimationEventController>();
            Sc_QRScene scene = fw.Add<Sc_QRScene>();
            foreach (string m in new[] { "CloseMessageBox", "StopQRScene", "StopIAPQR", "StopIAPQRFail" })
            {
                // Only CloseMessageBox sits under the box, so hiding the box hides its button as
                // well.
                Button(m, m == "CloseMessageBox" ? box : null).GetComponent<UIButton>().onClick.Add(new EventDelegate(scene, m));
            }
        };
        Host.Click(GameObject.Find("InfoButton"));
        Host.Click(PopupTests.Find(Popups.GetPopupObj("PopupInfo"), "QRBtn"));
        Assert.True(Host.RunUntil(() => Host.ActiveScene == "QRScene", 5f));
        Host.Frame();
    }

    static void Show(string text)
    {
        // Encodes the text as a 120 by 120 QR image, sets it as the camera's frame and waits two
        // frames for the decoder to read it.
        PixelData p = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = new EncodingOptions { Width = 120, Height = 120 } }.Write(text);
        qr.e_DeviceController.dWebCam.SetFrame(p.Pixels, p.Width, p.Height);
        Host.Frame(2);
    }

    static void Click(string button) { Host.Click(GameObject.Find(button)); }

    static void CloseBuy()
    {
        Host.Click(Popups.GetPopupObj("PopupBuy").transform.Find("CloseButton").gameObject);
        Assert.True(Host.RunUntil(() => !Popups.GetPopupActiveState("PopupBuy"), 2f));
    }

    static bool Home() { return Host.RunUntil(() => Host.ActiveScene == Scenes.Home, 5f); }

    [Fact]
    public void OfferCodeOpensSaleBuyPopupAndScansAgainOnceClosed()
    {
        Run();
        Show(Offer);
        Assert.True(Popups.GetPopupActiveState("PopupBuy"));
        Assert.Equal("$2.99", GameObject.Find("PriceLable").GetComponent<UILabel>().text);
        // While the buy popup is open, another code shows no message box.
        Show("another code");
        Host.Frame(10);
        Assert.False(box.activeSelf);
        CloseBuy();
        // After the popup closes, scanning resumes and the frame still holding "another code"
        // brings up the box.
        Assert.True(Host.RunUntil(() => box.activeSelf, 1f));
    }

    [Fact]
    public void OtherCodeShowsMessageBoxAndCloseScansAgain()
    {
        Run();
        Show("http://link.qrcode.example/3604/?m=app");
        Assert.True(box.activeSelf);
        Assert.False(Popups.IsActivePopup());
        // Clearing the frame stops the same code from being read again straight after the box
        // closes.
        qr.e_DeviceController.dWebCam.SetFrame(null, 0, 0);
        Click("CloseMessageBox");
        Host.Frame(5);
        Assert.False(box.activeSelf);
        Show("hello");
        Assert.True(box.activeSelf);
    }

    [Fact]
    public void ButtonsLeaveStopTheCameraOrEndTheFreeUser()
    {
        Run();
        DeviceCamera camera = qr.e_DeviceController.dWebCam;
        Click("StopQRScene");
        // StopQRScene stops the camera and goes home.
        Assert.False(camera.isPlaying);
        Assert.True(Home());

        Run();
        Show(Offer);
        Click("StopIAPQRFail");
        // StopIAPQRFail closes the buy popup and goes home.
        Assert.False(Popups.GetPopupActiveState("PopupBuy"));
        Assert.True(Home());

        Run();
        Sc_SceneManager.Instance.framework.Init();
        Show(Offer);
        Assert.True(Sc_SceneManager.Instance.GetFreeUserCheck());
        Click("StopIAPQR");
        // StopIAPQR ends the free-user state; once the buy popup closes, a new code shows no box.
        Assert.False(Sc_SceneManager.Instance.GetFreeUserCheck());
        CloseBuy();
        Host.Frame(10);
        Assert.False(Popups.GetPopupActiveState("PopupBuy"));
        Show("another code");
        Assert.False(box.activeSelf);
    }
}
