using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using ZaldeVik.Util;
using ZaldeVik.Util.MoreApps;

/// <summary>
/// Persistent manager created on first use: turns touch 0 into the current framework's touch
/// events, keeps the language, purchase, stamp and sticker state, and moves between scenes
/// through the loading scene.
/// </summary>
public class Sc_SceneManager : ZaldeVik.SingletonInterface<Sc_SceneManager>
{
    #region Variable
    private const string strHomeScene = "MyBodyMainScene";
    private const string strLoadingScene = "LoadingScene";
    private const string strVideoScene = "VideoScene";
    private const string strPrizeScene = "PrizeScene";
    private const string strQRScene = "QRScene";
    private const string strMoreAppsScene = "MoreAppsScene";
    private const int nStickerGroupSize = 5;

    public Sc_BaseFW framework;
    public Sc_InputManager inputManager;
    public Sc_DownloadManager downloadManager;

    // Sticker groups in the order of the sticker popup's StickerGroup children; id = group * 5 + item.
    private List<string> lstStickerGroup = new List<string>() { "Animal", "Toy", "Balloon", "Dessert", "Fruit", "Fish" };
    private List<bool> lstSticker = new List<bool>();
    private int nNewSticker = -1;

    // Names and locks of the home strip's activities, in strip order, recorded when leaving home.
    private List<string> lstScene = new List<string>();
    private List<bool> lstLockScene = new List<bool>();
    private int nFront;

    private Vector2 vLastTouchPos;
    private Vector2 vCurrTouchPos;
    private Vector2 vDeltaPos;

    private int nLanguage;
    private bool isFreeUser = true;
    private int nStampCount;
    private string strLoadingTarget;
    private Texture2D preSceneShot;
    #endregion

    #region Unity_CallBack_Function
    private void Awake()
    {
        inputManager = gameObject.AddComponent<Sc_InputManager>();
        downloadManager = gameObject.AddComponent<Sc_DownloadManager>();

        nLanguage = PlayerPrefs.HasKey("Lang") ? PlayerPrefs.GetInt("Lang") : GetDeviceLanguage();

        // The fifth stamp is saved before the count goes back to 0, so a saved 5 means 0.
        nStampCount = PlayerPrefs.GetInt("StampCount");
        if (nStampCount >= 5)
        {
            nStampCount = 0;
        }

        string strSticker = PlayerPrefs.GetString("StickerList", string.Empty);
        for (int i = 0; i < lstStickerGroup.Count * nStickerGroupSize; i++)
        {
            lstSticker.Add(i < strSticker.Length && strSticker[i] == '1');
        }
    }

    private void Update()
    {
        if (Input.touchCount == 0)
        {
            return;
        }

        Touch touch = Input.GetTouch(0);
        if (touch.phase == TouchPhase.Began)
        {
            vLastTouchPos = touch.position;
        }
        else
        {
            vLastTouchPos = vCurrTouchPos;
        }
        vCurrTouchPos = touch.position;
        vDeltaPos = vCurrTouchPos - vLastTouchPos;

        if (!framework)
        {
            return;
        }

        switch (touch.phase)
        {
            case TouchPhase.Began:
                framework.TouchBeganEvent();
                break;
            case TouchPhase.Moved:
                framework.TouchMovedEvent();
                break;
            case TouchPhase.Stationary:
                framework.TouchStayEvent();
                break;
            case TouchPhase.Ended:
                framework.TouchEndedEvent();
                break;
            case TouchPhase.Canceled:
                framework.TouchCancleEvent();
                break;
        }
    }
    #endregion

    #region Custom_Function
    /// <summary>
    /// Positions of touch 0 taken once per frame: on Began last and current are the same point.
    /// </summary>
    public void GetTouchPos(out Vector2 last, out Vector2 current, out Vector2 delta)
    {
        last = vLastTouchPos;
        current = vCurrTouchPos;
        delta = vDeltaPos;
    }

    public int GetLanguage()
    {
        return nLanguage;
    }

    public void SetLanguage(int index)
    {
        nLanguage = index;
        PlayerPrefs.SetInt("Lang", nLanguage);
        PlayerPrefs.Save();
    }

    private int GetDeviceLanguage()
    {
        switch (Application.systemLanguage)
        {
            case SystemLanguage.Korean:
                return (int)Language.KOREAN;
            case SystemLanguage.Chinese:
            case SystemLanguage.ChineseSimplified:
            case SystemLanguage.ChineseTraditional:
                return (int)Language.CHINESE;
            case SystemLanguage.Japanese:
                return (int)Language.JAPANESE;
            case SystemLanguage.Spanish:
                return (int)Language.SPANISH;
            default:
                return (int)Language.ENGLISH;
        }
    }

    /// <summary>
    /// True until the store reports a purchase in this run; only Purchasing() ends it.
    /// </summary>
    public bool GetFreeUserCheck()
    {
        return isFreeUser;
    }

    public void Purchasing()
    {
        isFreeUser = false;
        PlayerPrefs.SetInt("isPurchased", 1);
        PlayerPrefs.Save();
    }

    public int GetStampCount()
    {
        return nStampCount;
    }

    public void SetStampCount(int count)
    {
        nStampCount = count;
    }

    /// <summary>
    /// A new list of the sticker ids not collected yet; the caller may add to it.
    /// </summary>
    public List<int> GetRandomList()
    {
        List<int> lstRandom = new List<int>();
        for (int i = 0; i < lstSticker.Count; i++)
        {
            if (!lstSticker[i])
            {
                lstRandom.Add(i);
            }
        }
        return lstRandom;
    }

    public void ActiveSticker(string groupName, int itemIndex)
    {
        nNewSticker = lstStickerGroup.IndexOf(groupName) * nStickerGroupSize + itemIndex;
        lstSticker[nNewSticker] = true;

        string strSticker = string.Empty;
        foreach (bool isCollected in lstSticker)
        {
            strSticker += isCollected ? "1" : "0";
        }
        PlayerPrefs.SetString("StickerList", strSticker);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Reports the sticker earned last once (book = its group, sticker = its item); -1 when none.
    /// </summary>
    public void SetStickerInfo(out int bookIndex, out int stickerIndex)
    {
        bookIndex = (nNewSticker < 0) ? -1 : nNewSticker / nStickerGroupSize;
        stickerIndex = (nNewSticker < 0) ? -1 : nNewSticker % nStickerGroupSize;
        nNewSticker = -1;
    }

    /// <summary>
    /// The five collected flags of a group.
    /// </summary>
    public List<bool> GetPrizeState(string bookName)
    {
        int nGroup = lstStickerGroup.IndexOf(bookName);
        List<bool> lstState = new List<bool>();
        for (int i = 0; i < nStickerGroupSize; i++)
        {
            lstState.Add(lstSticker[nGroup * nStickerGroupSize + i]);
        }
        return lstState;
    }

    public int GetStickerCount()
    {
        return lstSticker.FindAll(isCollected => isCollected).Count;
    }

    /// <summary>
    /// Which third of the home strip the last activity sits in: 0 first, 1 middle, 2 last.
    /// </summary>
    public int GetFront()
    {
        return nFront;
    }

    public string GetLoadingSceneNmae()
    {
        return strLoadingTarget;
    }

    public Texture GetPreSceneShot()
    {
        return preSceneShot;
    }

    public void ReleasePreSceneShot()
    {
        if (preSceneShot != null)
        {
            Destroy(preSceneShot);
            preSceneShot = null;
        }
    }
    #endregion

    #region Scene_Jump
    public void JumpToScene(string sceneName)
    {
        MoveScene(sceneName);
    }

    public void JumpToHomeScene()
    {
        MoveScene(strHomeScene);
    }

    public void JumpToVideoScene()
    {
        MoveScene(strVideoScene);
    }

    public void JumpToPrizeScene()
    {
        MoveScene(strPrizeScene);
    }

    public void JumpToQRScene()
    {
        Sc_PopupController.Instance.ClosePopupByName("PopupInfo");
        MoveScene(strQRScene);
    }

    /// <summary>
    /// The same as the more-apps icon button: only online, with its click sound, straight to the scene.
    /// </summary>
    public void JumpToMoreApps()
    {
        if (MoreAppsDataManager.EnableInternet())
        {
            SoundManager.Instance.PlaySound("MoreApps/Sounds/Click");
            MoreAppsDataManager.preScenePath = SceneManager.GetActiveScene().path;
            SceneManager.LoadScene(strMoreAppsScene);
        }
    }

    /// <summary>
    /// Waits while a popup is open, as after the stamp popup; JumpToNextSceneForce does not wait.
    /// </summary>
    public void JumpToNextScene()
    {
        if (Sc_PopupController.Instance.IsActivePopup())
        {
            return;
        }
        JumpToNextSceneForce();
    }

    /// <summary>
    /// The activity after the current one on the home strip, skipping locked ones for a free
    /// user; home after the last.
    /// </summary>
    public void JumpToNextSceneForce()
    {
        string strNext = strHomeScene;
        for (int i = lstScene.IndexOf(SceneManager.GetActiveScene().name) + 1; i < lstScene.Count; i++)
        {
            if (!isFreeUser || !lstLockScene[i])
            {
                strNext = lstScene[i];
                break;
            }
        }
        MoveScene(strNext);
    }

    private void MoveScene(string sceneName)
    {
        if (SceneManager.GetActiveScene().name == strHomeScene)
        {
            RecordHomeStrip();
        }
        if (lstScene.Contains(sceneName))
        {
            nFront = lstScene.IndexOf(sceneName) * 3 / lstScene.Count;
        }

        strLoadingTarget = sceneName;
        StartCoroutine(MoveCorLoadingScene());
    }

    private void RecordHomeStrip()
    {
        GameObject mainObj = GameObject.Find("MainObjectGroup");
        if (!mainObj)
        {
            return;
        }
        lstScene.Clear();
        lstLockScene.Clear();
        foreach (Transform child in mainObj.transform.Find("SceneGroup"))
        {
            lstScene.Add(child.name);
            lstLockScene.Add(child.CompareTag("NonFreeContents"));
        }
    }

    /// <summary>
    /// Takes the shot of the scene being left at the end of the frame, then shows the loading scene.
    /// </summary>
    private IEnumerator MoveCorLoadingScene()
    {
        yield return new WaitForEndOfFrame();

        ReleasePreSceneShot();
        preSceneShot = new Texture2D(Screen.width, Screen.height);
        preSceneShot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        preSceneShot.Apply();

        SceneManager.LoadScene(strLoadingScene);
    }
    #endregion
}
