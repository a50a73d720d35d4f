/*
 * Drives the main menu scene, a horizontally scrolled strip (MainObjectGroup) whose children are
 * scene entry buttons. Init positions the strip once, using the screen's aspect ratio and the
 * front value from Sc_SceneManager. ResetFW runs on every entry and restarts popups, music and the
 * notification coroutine. The touch handlers share dragState and dragObj: a horizontal move makes
 * the touch a drag that the input manager flings, while a tap released on the same object it began
 * on starts a scene change. isEnd is false while that change is pending, so every touch handler
 * returns early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class Sc_MainScene : Sc_BaseFW
{
	#region Variable
	private const float fTouchMaxTime = 0.2f;

	private GameObject mainObj;
	private GameObject title;
    private GameObject moreApps;
	private float fTouchKeepTime;

	private List<string> lstURL = new List<string>();

	private string appHost = string.Empty;
	private string sceneName = string.Empty;
    private string moreAppsURL = string.Empty;

    private bool isEnd = true;
	#endregion

	#region Unity_CallBack_Function
	#endregion

	#region Override_Function
	public override void Init()
	{
		// Setup runs only on the first Init, while mainObj is unassigned; later calls go straight
		// to ResetFW.
		if (mainObj == null)
        {
			mainObj = GameObject.Find("MainObjectGroup");

			GameObject sceneGroup = mainObj.transform.Find("SceneGroup").gameObject;
			foreach (Transform child in sceneGroup.transform) {
				// The first child of each NonFreeContents button is shown exactly when
				// GetFreeUserCheck is true, the same test that sends a tap to the buy popup.
				if (child.CompareTag("NonFreeContents"))
					child.GetChild(0).gameObject.SetActive(Sc_SceneManager.Instance.GetFreeUserCheck());
			}

            UIRoot uiRoot = GameObject.Find("UI Root").GetComponent<UIRoot>();

            // Integer arithmetic: with Screen.width 1920 and manualWidth 1280 this is 960 +
            // (-640)/2 = 640, about half the UI root's manual width.
            float width = Screen.width / 2 + (uiRoot.manualWidth - Screen.width) / 2;
            float factor = (float)Screen.width / Screen.height;

            // factor first holds the aspect ratio, then becomes an x offset: 16:9 (1.78) gives
            // 340, 2.1 or more gives 681, below 1.7 gives 250.
            if (factor >= 1.7f && factor < 2.1f)
            {
                factor = 340;
            }
            else if (factor >= 2.1f)
            {
                factor = 681;
            }
            else if (factor < 1.7f)
            {
                factor = 250;
            }
            else
            {
                factor = 0;
            }

            // With width 640 the strip's x limits are -8370 and -640; the input manager keeps
            // drags and flings between them.
            vMinScreenSize = new Vector2(-(9010f - width), 0);
            vMaxScreenSize = new Vector2(-width, 0);

			// GetFront 0 puts the strip at the max limit minus factor (-980 in the 16:9 example),
			// 2 at the min limit, any other value 75% of the way from max to min.
			mainObj.transform.localPosition = (Sc_SceneManager.Instance.GetFront()==0) ? vMaxScreenSize - new Vector2(factor, 0): (Sc_SceneManager.Instance.GetFront() == 2) ? vMinScreenSize : vMaxScreenSize + (vMinScreenSize-vMaxScreenSize) * 0.75f;

			Sc_SceneManager.Instance.inputManager.SetScreenSize(vMinScreenSize, vMaxScreenSize);

            if (moreApps == null)
            {
                moreApps = GameObject.Find("MoreApps");
            }
			if(!title)
				title = GameObject.Find("Title").transform.Find("TitleName").gameObject;
			ChangeTitle ();
		}

		ResetFW();
	}

	public override void ResetFW()
	{
        Sc_PopupController.Instance.Init();

		dragState = DragState.None;
		
		if(!Sc_MainBGM.Instance.IsPlayBGM())
			Sc_MainBGM.Instance.PlayBGM();
		
		// Started on every reset: notifications are scheduled only once, but the event popup is
		// shown each time.
		StartCoroutine(CorPushSetting());
	}

	public override void TouchBeganEvent()
	{
		if (!isEnd) {
			return;
		}
        Sc_PopupController.Instance.ClosePopupByName("PopupInfoGuide");
        Sc_PopupController.Instance.ClosePopupByName("PopupPrizeGuide");
		Sc_SceneManager.Instance.inputManager.OnTouchScreen ();
		Sc_SceneManager.Instance.inputManager.OnTouchBeginPos ();
		dragState = DragState.None;
		
		fTouchKeepTime = 0;
		
		dragObj = Sc_SceneManager.Instance.inputManager.OnClickObj2D ();
		Sc_SceneManager.Instance.inputManager.isDragMove = false;
	}

	public override void TouchMovedEvent()
	{
		if (!isEnd) {
			return;
		}
		fTouchKeepTime += Time.smoothDeltaTime;

		Vector2 temp = Sc_SceneManager.Instance.inputManager.GetDeltaPosPre ();
		// Overwritten on every move, so only the last move's horizontal delta (over 20) decides
		// whether release is a drag or a tap.
		dragState    = ((Mathf.Abs (temp.x) > 20f) ? DragState.Drag : DragState.None);
		
		Sc_SceneManager.Instance.inputManager.OnTouchScreen ();
		Sc_SceneManager.Instance.inputManager.EventDragAwayMove (ref mainObj);
	}

	public override void TouchEndedEvent()
	{
		if (!isEnd) {
			return;
		}
        
		if (dragState == DragState.Drag && mainObj != null) {
			Sc_SceneManager.Instance.inputManager.OnTouchScreen ();
			Sc_SceneManager.Instance.inputManager.DragVelocity (ref mainObj, false);
			return;
		}
		
		dragState = DragState.None;

        if (!dragObj) {
			return;
		}
		// A tap counts only if release lands on the object touched at TouchBeganEvent.
		GameObject objTemp = Sc_SceneManager.Instance.inputManager.OnClickObj2D ();
		if (!dragObj.Equals (objTemp)) {
			return;
		}

        eventController.PlayAudio(5);

		switch (dragObj.tag)
        {
			case "FreeContents":
				break;
			
			// Paid content for a free user opens the buy popup and stops; otherwise it falls
			// through like free content.
			case "NonFreeContents":
				if (Sc_SceneManager.Instance.GetFreeUserCheck())
				{
					Sc_PopupController.Instance.ActiveBuyPopup("origin");
					return;
				}
				break;
		}

		// The tapped object's name is used as the scene name for the jump.
		sceneName = dragObj.name;
		
		StartCoroutine (MoveCorGameScene ());
    }

	public override void TouchCancleEvent()
	{
	}

	public override void TouchStayEvent()
	{
	}
	#endregion
	
	#region Custom_Function
	public void SetScene(GameObject obj)
    {
        sceneName = obj.name;
    }

	public void JumpToScene()
	{
		if (sceneName.Equals(string.Empty))
		{
			return;
		}

		Sc_SceneManager.Instance.JumpToScene(sceneName);
	}

	public void ChangeTitle()
	{
		int nLanguageIndex = Sc_SceneManager.Instance.GetLanguage ();

		string strLanguageMark = "main_title_";
        
		// An index outside the five listed languages leaves the sprite name as main_title_ with no
		// suffix.
		switch (nLanguageIndex)
		{
		case (int)Language.ENGLISH:
			strLanguageMark += "en";
			break;
		case (int)Language.KOREAN:
			strLanguageMark += "ko";
			break;
		case (int)Language.CHINESE:
			strLanguageMark += "zh";
			break;
		case (int)Language.JAPANESE:
			strLanguageMark += "ja";
			break;
		case (int)Language.SPANISH:
			strLanguageMark += "es";
			break;
		}

        title.GetComponent<UISprite>().spriteName = strLanguageMark;
	}

    public void MoreApps()
    {
        eventController.PlayAudio(5);
    }
    #endregion

    #region Custom_Coroutine

    private IEnumerator MoveCorGameScene()
	{
		isEnd = false;

		yield return new WaitForSeconds (0.5f);

		Sc_SceneManager.Instance.JumpToScene(sceneName);
		
		isEnd = true;
	}

	#endregion
    
	#region Smart-Anatomy Custom
	private IEnumerator CorPushSetting()
	{
		yield return new WaitForSeconds(0.5f);

		// GetInt returns 0 for a key never set, so this block runs until PushCheck is saved as 1
		// below.
		if (PlayerPrefs.GetInt("PushCheck") == 0)
		{
			string[] strPush = new string[5];
			
			// All Chinese variants share one set of texts; unlisted languages get English.
			switch (Application.systemLanguage)
			{
			case SystemLanguage.Korean:
					strPush[0] = "일, 이, 삼, 사, 오~감각!\n오감각 돌림판을 돌려 보세요!";
					strPush[1] = "후~ 후~ 풍선을 크게 불 수 있게 도와주세요!";
					strPush[2] = "똑똑한 생각 대장을 만나 보세요!";
					strPush[3] = "신나는 게임도 하고, 스티커도 모아 보세요!";
					strPush[4] = "노래와 활동으로 나의 몸에 대해 재밌게 배워봐요!";
					break;
				case SystemLanguage.Chinese:
				case SystemLanguage.ChineseSimplified:
				case SystemLanguage.ChineseTraditional:
					strPush [0] = "1，2，3，4，5~感觉！\n请转动五感转盘吧！";
					strPush[1] = "呼~呼~请协助把气球吹大吧！";
					strPush[2] = "和身体的船长见个面吧。 ";
					strPush[3] = "畅玩趣味游戏，收集各种贴纸吧！";
					strPush[4] = "通过歌曲和活动，有趣地学习我的身体吧 。";
					break;
				case SystemLanguage.Japanese:
					strPush [0] = "１、２、３、４、５〜感覚！\n五感のルーレットを回して見よう！";
					strPush[1] = "ふうふう〜みんな、風船を膨らませよう！";
					strPush[2] = "賢い思考の隊長に会いに行くんだ！";
					strPush[3] = "ゲームプレーして、シールを集めてね！";
					strPush[4] = "歌といろんな遊びゲームで、自分の体について楽しく学んで見ましょう！";
					break;
			case SystemLanguage.Spanish:
					strPush[0] = "¡Uno, dos, tres, cuatro, cinco! ¡Cinco sentidos!\n¡Gira la rueda de los cinco sentidos!";
					strPush[1] = "Ayuda a inflar un globo tan grande como sea posible.";
					strPush[2] = "Es hora de conocer al capitán del cuerpo.";
					strPush[3] = "¡Juega y colecciona adhesivos!";
					strPush[4] = "¡Canta y aprende sobre las partes del cuerpo!";
					break;
			default:
					strPush[0] = "One, two, three, four, five! Five senses!\nSpin the \"Five Senses\" wheel!";
					strPush[1] = "Help blow up a balloon as big as you can!";
					strPush[2] = "It's time to meet the captain of the body!";
					strPush[3] = "Play games and collect stickers!";
					strPush[4] = "Sing along and learn about the parts of the body!";
					break;
			}

			DateTime startDate = DateTime.Now;

			// Notification ids 0 to 4 fire 1, 2, 3, 7 and 14 days from now, times formatted
			// yyyyMMddHHmmss in local time.
			ZaldeVik.SingletonInterface<ZaldeVik.Util.SSApplication>.Instance.application.AddLocalPush(0, startDate.AddDays(1).ToString("yyyyMMddHHmmss"), strPush[0]);
			ZaldeVik.SingletonInterface<ZaldeVik.Util.SSApplication>.Instance.application.AddLocalPush(1, startDate.AddDays(2).ToString("yyyyMMddHHmmss"), strPush[1]);
			ZaldeVik.SingletonInterface<ZaldeVik.Util.SSApplication>.Instance.application.AddLocalPush(2, startDate.AddDays(3).ToString("yyyyMMddHHmmss"), strPush[2]);
			ZaldeVik.SingletonInterface<ZaldeVik.Util.SSApplication>.Instance.application.AddLocalPush(3, startDate.AddDays(7).ToString("yyyyMMddHHmmss"), strPush[3]);
			ZaldeVik.SingletonInterface<ZaldeVik.Util.SSApplication>.Instance.application.AddLocalPush(4, startDate.AddDays(14).ToString("yyyyMMddHHmmss"), strPush[4]);

			PlayerPrefs.SetInt("PushCheck", 1);
			PlayerPrefs.Save();

			StartCoroutine(ZaldeVik.Util.Patcher.LogSender.SendEventLog("ubid", null));
		}

		// Init EventPopupManager
		ZaldeVik.Util.Patcher.EventPopupManager.OpenPuchasePageDelegate = EventPopupBuyPopup;

		// The delegate is assigned before the popup is shown, so its purchase action reaches
		// EventPopupBuyPopup.
		StartCoroutine(ZaldeVik.Util.Patcher.EventPopupManager.ShowEventPopup());

		yield return true;
	}
	
	public void EventPopupBuyPopup()
	{
		Debug.Log("Open Purchas");
		Sc_PopupController.Instance.SetActiveState(false);
		Sc_PopupController.Instance.ActiveBuyPopup("origin");
	}
	#endregion
}
