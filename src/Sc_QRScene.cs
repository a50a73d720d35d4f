/*
 * Runs the QR scanning screen: Init finds the decode controller and message box once, and each
 * reset restarts the scanner with OnQRScanFinished subscribed. A scan equal to staticURL opens the
 * sale buy popup, stops scanning and starts UpdateCor, which restarts the scanner once no popup is
 * open. Any other text shows the message box. StopIAPQR and StopIAPQRFail cancel that wait, then
 * purchase or return home.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Sc_QRScene : Sc_BaseFW
{
    #region Variable
    private const string staticURL = "http://link.qrcode.example/3604/?m=qr";

    private QRCodeDecodeController qrDecodeController;

    private IEnumerator cor;

    private GameObject messagBox;
    #endregion

    #region Unity_CallBack_Function

    #endregion

    #region Override_Function
    public override void Init()
	{
		if (!qrDecodeController)
		{
			qrDecodeController = GameObject.Find("QRController").GetComponent<QRCodeDecodeController>();

			if (messagBox == null)
			{
				messagBox = GameObject.Find("MessageBox");
			}
			messagBox.SetActive(false);
		}
		ResetFW();
	}

	public override void ResetFW()
	{
        ResetQR();
	}

	private void HandleAction(string permissionName, AndroidRuntimePermissions.Permission permission)
	{
	}

    public override void TouchBeganEvent()
	{
	}

	public override void TouchMovedEvent()
	{
	}

	public override void TouchEndedEvent()
	{
	}

	public override void TouchCancleEvent()
	{
	}

	public override void TouchStayEvent()
	{
	}
    #endregion

    #region Custom_Function

    private void ResetQR()
    {
        qrDecodeController.Reset();

        // Removed first, so repeated resets leave the handler added once.
        qrDecodeController.onQRScanFinished -= OnQRScanFinished;
        qrDecodeController.onQRScanFinished += OnQRScanFinished;
    }

    public void CloseMessageBox()
    {
        messagBox.SetActive(false);
        qrDecodeController.Reset();
    }

    public void StopIAPQR()
	{
		// Cancels a pending UpdateCor so it cannot restart the scanner once purchasing starts.
		if (cor != null)
		{
			StopCoroutine(cor);
		}
		cor = null;

		qrDecodeController.StopWork();
		Sc_SceneManager.Instance.Purchasing();
	}

	public void StopIAPQRFail()
	{
		if (cor != null)
		{
			StopCoroutine(cor);
		}
		cor = null;

		Sc_PopupController.Instance.ClosePopupByName("PopupBuy");
		qrDecodeController.StopWork();
		Sc_SceneManager.Instance.JumpToHomeScene();
	}

	public void StopQRScene()
    {
        qrDecodeController.StopWork();
        // Unlike the purchase exits, this also stops the webcam.
        qrDecodeController.e_DeviceController.dWebCam.Stop();
        Sc_SceneManager.Instance.JumpToHomeScene();
    }
	#endregion

	#region Custom_Coroutine
	private IEnumerator UpdateCor()
	{
		WaitForEndOfFrame wait = new WaitForEndOfFrame();

		// Polls once per frame until IsActivePopup returns false.
		while (Sc_PopupController.Instance.IsActivePopup())
		{
			yield return wait;
		}

		qrDecodeController.Reset();
		qrDecodeController.StartWork();
	}
	#endregion

	#region GoWork
	private void OnQRScanFinished(string dataText)
	{
		if (string.IsNullOrEmpty(dataText))
			return;

		Uri uri;

		// Compares the parsed Uri's string form, not the raw text, so the scan must equal
		// staticURL exactly after parsing.
		if (Uri.TryCreate(dataText, UriKind.Absolute, out uri) && staticURL.Equals(uri.ToString()))
		{
			Sc_PopupController.Instance.ActiveBuyPopup("sale");
			qrDecodeController.StopWork();
			cor = UpdateCor();
			StartCoroutine(cor);
			return;
		}

		// Unrecognised text shows the message box and resets the scanner rather than stopping it.
		messagBox.SetActive(true);

		// 다시 시작
		qrDecodeController.Reset();
	}
	#endregion
}
