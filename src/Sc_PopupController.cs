/*
 * Builds and drives the popup layer. Init indexes each child of PopupUI by name, gathers each
 * popup's per-language variants, and wires NGUI button clicks by method name to this controller,
 * the scene manager, the sound manager and the purchase callback. ResetFW then shows the current
 * language's variants, hides every popup, and may flash the guide hints. One isActivePopup flag
 * allows only one popup at a time: the close methods clear it, and ActiveKidsLock holds it during
 * the parental gate. A purchase runs ActiveBuyPopup, then the buy button, ActiveKidsLock, and
 * BuyProduct with the stored product id.
 */
using UnityEngine; using System.Collections; using System.Collections.Generic; using UnityEngine.Purchasing; using ZaldeVik.Util; using System.Reflection;

public class Sc_PopupController : MonoBehaviour {

    static Sc_PopupController _instance;
    static public Sc_PopupController Instance { get { return _instance; } }

    /// <summary>
    /// Popups keyed by GameObject name. Dictionary.Add throws on a second child with the same name,
    /// and the close and open methods look popups up by name.
    /// </summary>
    Dictionary<string, GameObject> diPopup = null;
    /// <summary>
    /// Each popup's language variants in LanguageGroup child order. The list is indexed by the
    /// scene manager's language index, so that order must match the eLanguage values.
    /// </summary>
    Dictionary<string, List<GameObject>> diPopupLanguage = null;
    int nActiveLanguageIndex = 1;
    bool isActivePopup = false;

    /// <summary>
    /// Static, so the info guide shows once per app session even when the controller is rebuilt.
    /// When isFristClear is set, ResetFW shows the prize guide each time.
    /// </summary>
    static bool isFristExcute = false;  
     static bool isFristClear = false;

    void Awake()
    {
        // The first instance persists across scenes; later copies are destroyed at once, so they
        // never reach Start.
        if (!Instance)
        {
            _instance = this;
            DontDestroyOnLoad(this.gameObject);
            return;
        }
        DestroyImmediate(this.gameObject);
    }

    // Use this for initialization
    void Start()
    {
        // Init can also be called from outside, so it runs here only if the lookups were not built
        // yet.
        if (diPopup == null || diPopupLanguage == null)
        {
            Init();
        }
        ResetFW();
    }

    void OnDestroy()
    {
        Resources.UnloadUnusedAssets();
    }

    public void Init()
    {
        Transform tsRoot = GameObject.Find("PopupUI").transform;
        if (!tsRoot)
            return;

        diPopup = new Dictionary<string, GameObject>();
        diPopupLanguage = new Dictionary<string, List<GameObject>>();

        foreach (Transform ts in tsRoot)
        {
            diPopup.Add(ts.gameObject.name, ts.gameObject);

            Transform tsLanguage = ts.Find("LanguageGroup");
            if (tsLanguage)
            {
                List<GameObject> lstObj = new List<GameObject>();
                foreach (Transform tsObj in tsLanguage)
                {
                    lstObj.Add(tsObj.gameObject);
                }
                diPopupLanguage.Add(ts.gameObject.name, lstObj);
            }

            Transform tsClose = ts.Find("CloseButton");
            if (tsClose)
            {
                {
                    // Close plays the button's own sound first; the popup hides only when that
                    // sound ends (CorClosePopup).
                    EventDelegate evClose = new EventDelegate(Instance, "ClosePopupBtn");

                    EventDelegate.Parameter param = new EventDelegate.Parameter();
                    param.value = tsClose.GetComponent<AudioSource>();
                    param.expectedType = typeof(AudioSource);
                    evClose.parameters[0] = param;

                    param = new EventDelegate.Parameter();
                    param.value = diPopup[ts.gameObject.name];
                    param.expectedType = typeof(GameObject);
                    evClose.parameters[1] = param;

                    EventDelegate.Add(tsClose.gameObject.GetComponent<UIButton>().onClick, evClose);
                }
                if (ts.gameObject.name.Equals("PopupSticker"))
                {
                    // The sticker popup's close button also forces the scene jump, after the close
                    // delegate added above.
                    EventDelegate evClose = new EventDelegate(Sc_SceneManager.Instance, "JumpToNextSceneForce");
                    EventDelegate.Add(tsClose.gameObject.GetComponent<UIButton>().onClick, evClose);
                }
            }
        }

        GameObject goLanguageTemp = GameObject.Find("LanguageButtonGroup");
        if (goLanguageTemp)
        {
            foreach (Transform tsl in goLanguageTemp.transform)
            {
                // Every language button shares one handler; ChangeLanguagePopup tells them apart
                // by UIButton.current.name.
                EventDelegate evLanguageBtn = new EventDelegate(Instance, "ChangeLanguagePopup");
                EventDelegate.Add(tsl.gameObject.GetComponent<UIButton>().onClick, evLanguageBtn);
            }
        }

        GameObject goInfoBtnTemp = GameObject.Find("InfoButton");
        if (goInfoBtnTemp)
        {
            EventDelegate evInfoBtn = new EventDelegate(Instance, "ActivePopup");

            EventDelegate.Parameter param = new EventDelegate.Parameter();
            param.value = diPopup["PopupInfo"];
            param.expectedType = typeof(GameObject);
            evInfoBtn.parameters[0] = param;
            EventDelegate.Add(goInfoBtnTemp.GetComponent<UIButton>().onClick, evInfoBtn);

            // Sound 10 from the PopupSoundManager child plays alongside opening the info popup.
            EventDelegate evInfoBtnSound = new EventDelegate(Instance.transform.Find("PopupSoundManager").GetComponent<Sc_SoundManager>(), "PlayAudio");

            param = new EventDelegate.Parameter();
            param.value = 10;
            param.expectedType = typeof(int);
            evInfoBtnSound.parameters[0] = param;
            EventDelegate.Add(goInfoBtnTemp.GetComponent<UIButton>().onClick, evInfoBtnSound);
        }

        GameObject goMoreAppsTemp = GameObject.Find("MoreApps");
        if (goMoreAppsTemp)
        {
            EventDelegate evMoreApps = new EventDelegate(Sc_SceneManager.Instance, "JumpToMoreApps");
            EventDelegate.Add(goMoreAppsTemp.GetComponent<UIButton>().onClick, evMoreApps);
        }

        GameObject goPrizeTemp = GameObject.Find("PrizeButton");
        if (goPrizeTemp)
        {
            EventDelegate evPrizeBtn = new EventDelegate(Sc_SceneManager.Instance, "JumpToPrizeScene");
            EventDelegate.Add(goPrizeTemp.GetComponent<UIButton>().onClick, evPrizeBtn);

            EventDelegate evPrizeBtnSound = new EventDelegate(Instance.transform.Find("PopupSoundManager").GetComponent<Sc_SoundManager>(), "PlayAudio");

            EventDelegate.Parameter param = new EventDelegate.Parameter();
            param.value = 10;
            param.expectedType = typeof(int);
            evPrizeBtnSound.parameters[0] = param;
            EventDelegate.Add(goPrizeTemp.GetComponent<UIButton>().onClick, evPrizeBtnSound);
        }



        GameObject goStickerBtn = GameObject.Find("StickerBtn");
        if (goStickerBtn)
        {
            EventDelegate evPrizeBtn = new EventDelegate(Sc_SceneManager.Instance, "JumpToPrizeScene");
            EventDelegate.Add(goStickerBtn.GetComponent<UIButton>().onClick, evPrizeBtn);

            evPrizeBtn = new EventDelegate(Instance, "ClosePopup");
            EventDelegate.Parameter param = new EventDelegate.Parameter();
            // PopupSticker is found by name at Init time, and the click closes it after jumping to
            // the prize scene.
            param.value = GameObject.Find("PopupSticker");
            param.expectedType = typeof(GameObject);
            evPrizeBtn.parameters[0] = param;
            EventDelegate.Add(goStickerBtn.GetComponent<UIButton>().onClick, evPrizeBtn);
        }

        // Each language variant of PopupBuy has its own BuyBtn, so every one is wired to
        // ActiveKidsLock.
        for (int i = 0; i < diPopupLanguage["PopupBuy"].Count; ++i)
        {
            GameObject goBuyBtn = diPopupLanguage["PopupBuy"][i].transform.Find("BuyBtn").gameObject;
            EventDelegate evBuyBtn = new EventDelegate(Instance, "ActiveKidsLock");
            EventDelegate.Add(goBuyBtn.GetComponent<UIButton>().onClick, evBuyBtn);
        }

        for (int i = 0; i < diPopupLanguage["PopupInfo"].Count; ++i)
        {
            GameObject goRestoreBtn = diPopupLanguage["PopupInfo"][i].transform.Find("RestoreBtn").gameObject;
            EventDelegate evRestoreBtn = new EventDelegate(SSIAPCallback.Instance, "RestoreProduct");
            EventDelegate.Add(goRestoreBtn.GetComponent<UIButton>().onClick, evRestoreBtn);
        }

        // The QR button sits on PopupInfo itself, not on a language variant, so it is wired once.
        GameObject goQRBtn = diPopup["PopupInfo"].transform.Find("QRBtn").gameObject;
        EventDelegate evQRBtn = new EventDelegate(Sc_SceneManager.Instance, "JumpToQRScene");
        EventDelegate.Add(goQRBtn.GetComponent<UIButton>().onClick, evQRBtn);
    }

    public void ResetFW()
    {
        nActiveLanguageIndex = Sc_SceneManager.Instance.GetLanguage();
        foreach (KeyValuePair<string, List<GameObject>> items in diPopupLanguage)
        {
            // Turns variant 1 off, then the current language's on: with index 3, [1] goes off and
            // [3] on, and the other variants keep their state.
            items.Value[1].SetActive(false);
            items.Value[nActiveLanguageIndex].SetActive(true);
        }

        this.diPopupLanguage["PopupInfo"][nActiveLanguageIndex].SetActive(true);
        this.diPopupLanguage["PopupPrize"][nActiveLanguageIndex].SetActive(true);
        this.diPopupLanguage["PopupBuy"][nActiveLanguageIndex].SetActive(true);

        // Hides whole popups while their language variants stay set, so the next open already
        // shows the right language.
        foreach (KeyValuePair<string, GameObject> items in diPopup)
        {
            items.Value.SetActive(false);
        }

        if (!isFristExcute)
        {
            // The guide is placed at its button and shown for five seconds by ShowCorFristPopup.
            StartCoroutine(ShowCorFristPopup(diPopup["PopupInfoGuide"]));
            isFristExcute = true;
        }

        if(isFristClear)
        {
            StartCoroutine(ShowCorFristPopup(diPopup["PopupPrizeGuide"]));
        }
    }

    public void ClosePopup(GameObject pop)
    {
        // The name lookup lets callers pass any object with a popup's name. Closing PopupBuy also
        // stops narration clip 11 + language, the one ActiveBuyPopup starts.
        diPopup[pop.name].SetActive(false);
        isActivePopup = false;
        if(pop.name.Equals("PopupBuy"))
        {
            GameObject.Find("PopupSoundManager").GetComponent<Sc_SoundManager>().StopAudio(11 + Sc_SceneManager.Instance.GetLanguage());
        }
    }

    public void ClosePopupByName(string name)
    {
        diPopup[name].SetActive(false);
        isActivePopup = false;
        if (name.Equals("PopupBuy"))
        {
            GameObject.Find("PopupSoundManager").GetComponent<Sc_SoundManager>().StopAudio(11 + Sc_SceneManager.Instance.GetLanguage());
        }
    }

    public void ClosePopupBtn(AudioSource audioSource, GameObject pop)
    {
        // The popup stays open until the close sound has finished.
        audioSource.Play();
        StartCoroutine(CorClosePopup(audioSource, pop));
    }

    IEnumerator CorClosePopup(AudioSource audioSource, GameObject pop)
    {
        while (audioSource.isPlaying)
        {
            // Any yielded value that is not a special instruction waits one frame, so this polls
            // the clip each frame.
            yield return true;
        }

        ClosePopup(pop);
    }

    public void ActivePopup(GameObject pop)
    {
        // Ignored while another popup is open; opening also hides both guide hints.
        if (isActivePopup)
            return;

		diPopup[pop.name].SetActive(true);
        isActivePopup = true;
        diPopup["PopupInfoGuide"].SetActive(false);
        diPopup["PopupPrizeGuide"].SetActive(false);
	}

    public void ActivePopupByName(string name)
    {
        if (isActivePopup)
            return;

        diPopup[name].SetActive(true);

        // PopupMoreInfo does not set the flag, so it never blocks other popups.
        if (!name.Equals("PopupMoreInfo"))
            isActivePopup = true;
    }

    /// <summary>
    /// Static, so the id chosen in ActiveBuyPopup is still there when the KidsLock callback buys
    /// it.
    /// </summary>
    static string currentProductID = string.Empty;
    public void ActiveBuyPopup(string sale)
    {
        string strID = string.Empty;
        // "origin" and "sale" pick different products; any other value leaves the id empty unless
        // the Amazon override below sets it.
        switch (sale)
        {
            case "origin":
                strID = "kr.co.zaldevik.mybody.fullpack";
                break;

            case "sale":
                strID = "kr.co.zaldevik.mybody.qrpack";
                break;
        }

        if (SettingInspector.GetCurrentAndroidPlatform() == AndroidPlatform.Amazon)
        {
            strID = "kr.co.zaldevik.mybody.fullpack";
        }

        // Stopping first makes the narration restart from the beginning.
        GameObject.Find("PopupSoundManager").GetComponent<Sc_SoundManager>().StopAudio(11 + Sc_SceneManager.Instance.GetLanguage());
        GameObject.Find("PopupSoundManager").GetComponent<Sc_SoundManager>().PlayAudio(11 + Sc_SceneManager.Instance.GetLanguage());
        currentProductID = strID;
        this.ActivePopupByName("PopupBuy");
        this.ActivePrice(strID);
    }

    void ActivePrice(string prdouctID)
    {
        UILabel uiPrice = GameObject.Find("PriceLable").GetComponent<UILabel>();
        // The price text comes from the IAP module's local data for that product id.
        uiPrice.text = (string)SSIAPModule.Instance.GetLocalData(prdouctID, "localPriceStr");
    }


    public bool GetPopupActiveState( string name )
    {
        return diPopup[name].activeSelf;
    }

    public GameObject GetPopupObj(string name)
    {
        // An unknown name throws KeyNotFoundException from the indexer; this check only catches a
        // popup object that has been destroyed.
        if(diPopup[name])
        {
            return diPopup[name];
        }
        return null;
    }

    public bool IsActivePopup()
    {
        return isActivePopup;
    }

    public void SetActiveState(bool state)
    {
        this.isActivePopup = state;
    }

    public void ChangeLanguagePopup()
    {
        // The old index is read before SetLanguage overwrites it, so that language's variants can
        // be hidden. Names outside the five cases keep the current index.
        int nPreviousLanIndex = Sc_SceneManager.Instance.GetLanguage();

        switch (UIButton.current.name)
        {
            case "English":
                nActiveLanguageIndex = (int)eLanguage.ENGLISH;
                break;
            case "Korea":
                nActiveLanguageIndex = (int)eLanguage.KOREA;
                break;
            case "China":
                nActiveLanguageIndex = (int)eLanguage.CHINA;
                break;
            case "Japan":
                nActiveLanguageIndex = (int)eLanguage.JAPAN;
                break;
            case "Spain":
                nActiveLanguageIndex = (int)eLanguage.SPAIN;
                break;
        }

        Sc_SceneManager.Instance.SetLanguage(nActiveLanguageIndex);

        foreach (KeyValuePair<string, List<GameObject>> items in diPopupLanguage)
        {
            items.Value[nPreviousLanIndex].SetActive(false);
            items.Value[nActiveLanguageIndex].SetActive(true);
        }

        GameObject goScene = GameObject.Find("MyBodyMainScene");
        if (!goScene)
            return;
        // The main scene title is refreshed only when the main scene object exists.
        goScene.GetComponent<Sc_MainScene>().SendMessage("ChangeTitle");
    }

    public void ActiveKidsLock()
    {
        ClosePopupByName("PopupBuy");
        SystemLanguage sysLang = SystemLanguage.Korean;
        switch (nActiveLanguageIndex)
        {
            case (int)eLanguage.ENGLISH:
                sysLang = SystemLanguage.English;
                break;
            case (int)eLanguage.KOREA:
                sysLang = SystemLanguage.Korean;
                break;
            case (int)eLanguage.CHINA:
                sysLang = SystemLanguage.Chinese;
                break;
            case (int)eLanguage.JAPAN:
                sysLang = SystemLanguage.Japanese;
                break;
            case (int)eLanguage.SPAIN:
                sysLang = SystemLanguage.Spanish;
                break;
        }

		// Holding the flag keeps other popups from opening while the parental gate is up; the
		// callback clears it.
		SetActiveState(true);

        KidsLock.Open(delegate (bool result)
        {
			//ParentDialogManager에의한 강제종료시 SSIAP 응답이 늦게 도착함으로 여기서 초기화
			SetActiveState(false);

			if (result)
            {
                // The purchase goes ahead only if the parental gate reports success.
                SSIAPCallback.Instance.BuyProduct(currentProductID);
            }
        }, sysLang);
    }

    IEnumerator ShowCorFristPopup(GameObject obj)
    {
        if(obj.name.Equals("PopupInfoGuide"))
        {
            obj.transform.position = GameObject.Find("InfoButton").transform.position; 
        }
        else
        {
            obj.transform.position = GameObject.Find("PrizeButton").transform.position; 
        }

        if(obj)
        {
            obj.SetActive(true);
        }
     
        // The hint disappears after five seconds unless its object was destroyed in the meantime.
        yield return new WaitForSeconds(5.0f);

        if (obj)
        {
            obj.SetActive(false);
        }
    }
}
