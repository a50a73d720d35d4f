/*
 * Shared base for game scenes: it sets the frame rate and picks a UI layout for the screen shape,
 * registers itself with Sc_SceneManager, and gives subclasses virtual Init, ResetFW and touch
 * methods. A subclass calls ActiveStamp when its round ends. That shows the stamp popup and saves
 * the new stamp count, then either jumps to the next scene or, when the count reaches five, opens
 * the sticker choice. The sticker choice shows three stickers and waits until the base
 * TouchBeganEvent sets stickerObj, which can happen only after that choice has found stickerBtn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Sc_BaseFW : MonoBehaviour
{
    private const int nFrameRate = 60;

    /// <summary>
    /// Input limits that subclasses pass to the input manager; by default they cover the whole
    /// screen.
    /// </summary>
    protected Vector2 vMinScreenSize = Vector2.zero;
    protected Vector2 vMaxScreenSize = new Vector2(Screen.width, Screen.height);

    protected DragState dragState;
    protected SceneState sceneState;

    protected Sc_CollisionDetect collisionDetect;
    protected GameObject dragObj;
    protected Sc_AnimationEventController eventController;

    /// <summary>
    /// Sticker group names; the list is built only once, and its null check also guards the home
    /// button setup.
    /// </summary>
    private List<string> lstStickerGroup;

    private GameObject stickerBtn;
    private GameObject ui;
    private GameObject stickerObj;
    private GameObject mySticker;
    private GameObject closeBtn;
    private GameObject stickerEffect;
    private GameObject stampEffect;
    
    private bool isEndChose;

    private void Awake()
    {
        Resources.UnloadUnusedAssets();

        // targetFrameRate only takes effect when vSyncCount is 0.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = nFrameRate;

        float width = Screen.width;
        float height = Screen.height;

        ui = null;
        stickerBtn = null;
        stickerObj = null;

        // A height-to-width ratio of at least 0.5 keeps BaseUI, as with 1920x1080 at 0.5625; wider
        // screens such as 2340x1080 (about 0.46) use BaseUI3326, and the other layout is hidden.
        if ((height / width) >= 0.5f)
        {
            GameObject.Find("BaseUI3326").SetActive(false);
            ui = GameObject.Find("BaseUI");
        }
        else
        {
            GameObject.Find("BaseUI").SetActive(false);
            ui = GameObject.Find("BaseUI3326");
        }

        if (lstStickerGroup != null)
        {
            return;
        }
        lstStickerGroup = new List<string>() { "Animal", "Toy", "Balloon", "Dessert", "Fruit", "Fish" };

        Transform home = ui.transform.Find("HomeButton");
        if (home)
        {
            // Adds a click sound to the home button through an NGUI EventDelegate that calls
            // PlayAudio with 10 on the popup sound manager.
            EventDelegate homeBtnSound = new EventDelegate(Sc_PopupController.Instance.transform.Find("PopupSoundManager").GetComponent<Sc_SoundManager>(), "PlayAudio");
            EventDelegate.Parameter param = new EventDelegate.Parameter();
            param.value = 10;
            param.expectedType = typeof(int);
            homeBtnSound.parameters[0] = param;
            EventDelegate.Add(home.GetComponent<UIButton>().onClick, homeBtnSound);
        }
    }

    private void Start()
    {
        eventController = GetComponent<Sc_AnimationEventController>();
        // The subclass's Init runs before this component is registered as the scene manager's
        // framework.
        Init();
        Sc_SceneManager.Instance.framework = GetComponent<Sc_BaseFW>();
    }

    public virtual void Init() { }
    public virtual void ResetFW() { }
    public virtual void TouchBeganEvent()
    {
        // Sticker picking works only after ShowCorChoseSticker has found the sticker button.
        if (!stickerBtn)
        {
            return;
        }

        // Setting stickerObj also ends the wait at the end of ShowCorChoseSticker.
        stickerObj = Sc_SceneManager.Instance.inputManager.OnClickObj2DByTag("Sticker");
        if (!stickerObj)
        {
            return;
        }
        
        eventController.PlayAudio(9);
        closeBtn.SetActive(true);
        mySticker.SetActive(true);
        stickerBtn.SetActive(true);

        stickerEffect.transform.position = stickerObj.transform.position;
        stickerEffect.SetActive(true);
        // Starts an endless pulse on the picked sticker.
        StartCoroutine(AniCorTransScale(stickerObj, 1.1f));

        // Sc_BandGame forwards touches here only in StickerTime, so this state change ends further
        // picks there.
        sceneState = SceneState.StampTime;
    }
    public virtual void TouchMovedEvent() { }
    public virtual void TouchEndedEvent() { }
    public virtual void TouchCancleEvent() { }
    public virtual void TouchStayEvent() { }

    public void ActiveStamp()
    {
        sceneState = SceneState.StickerTime;
        if (eventController == null)
        {
            eventController = Sc_SceneManager.Instance.framework.GetComponent<Sc_AnimationEventController>();
        }
        eventController.SetSoundManager(GameObject.Find("PopupSoundManager").GetComponent<Sc_SoundManager>());

        eventController.PlayRandomAudio(5, 7);
        StartCoroutine(ShowCorStamp());

        // Every direct child of the UI root needs a UIButton and a BoxCollider; all of them are
        // disabled while the reward runs.
        foreach (Transform child in ui.transform)
        {
            child.GetComponent<UIButton>().state = UIButtonColor.State.Disabled;
            child.GetComponent<BoxCollider>().enabled = false;
        }

        StartCoroutine(UpdateCor());
    }

    private IEnumerator UpdateCor()
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        while (Sc_PopupController.Instance.IsActivePopup())
        {
            yield return wait;
        }
    }

    private IEnumerator ShowCorStamp()
    {
        Sc_PopupController.Instance.ActivePopupByName("PopupStamp");

        int count = Sc_SceneManager.Instance.GetStampCount();
        Transform stampGroup = GameObject.Find("StampGroup").transform;
        // Shows the stamps already earned; child number count is shown next, so StampGroup needs
        // more than count children.
        for (int i = 0; i < count; i++)
        {
            stampGroup.GetChild(i).gameObject.SetActive(true);
        }
        yield return new WaitForSeconds(1f);
        
        if (stampEffect == null)
        {
            stampEffect = GameObject.Find("stampEffect");
        }
        stampEffect.SetActive(false);
        stampGroup.GetChild(count).gameObject.SetActive(true);
        stampGroup.GetChild(count).GetComponent<Animator>().Rebind();
        stampGroup.GetChild(count).GetComponent<Animator>().Play(stampGroup.GetChild(count).name);
        stampEffect.transform.position = stampGroup.GetChild(count).gameObject.transform.position;
        stampEffect.SetActive(true);

        eventController.PlayAudio(8);
        Sc_SceneManager.Instance.SetStampCount(count + 1);
        // Saves the new count so it persists between sessions.
        PlayerPrefs.SetInt("StampCount", Sc_SceneManager.Instance.GetStampCount());
        PlayerPrefs.Save();

        yield return new WaitForSeconds(2f);
        Sc_PopupController.Instance.ClosePopupByName("PopupStamp");

        // The fifth stamp clears the counter and the shown stamps and opens the sticker choice;
        // otherwise the effect is moved off-screen and the next scene loads.
        if (count + 1 >= 5)
        {
            Sc_SceneManager.Instance.SetStampCount(0);
            for (int i = 0; i < stampGroup.childCount; i++)
            {
                stampGroup.GetChild(i).gameObject.SetActive(false);
            }
            StartCoroutine(ShowCorChoseSticker());
            while (!isEndChose)
            {
                yield return true;
            }
        }
        else
        {
            stampEffect.transform.position = new Vector3(0f, -2000f, 0f);
            Sc_SceneManager.Instance.JumpToNextScene();
        }

        yield return true;
    }

    private IEnumerator ShowCorChoseSticker()
    {
        Sc_PopupController.Instance.ActivePopupByName("PopupSticker");

        Transform stickerPos = GameObject.Find("StickerPosGroup").transform;
        Transform sticker = GameObject.Find("StickerGroup").transform;
        foreach (Transform group in sticker)
        {
            foreach (Transform item in group)
            {
                item.gameObject.SetActive(false);
            }
        }
        if (closeBtn == null)
        {
            closeBtn = GameObject.Find("CloseButton");
        }
        if (mySticker == null)
        {
            mySticker = closeBtn.transform.parent.Find("LanguageGroup").GetChild(Sc_SceneManager.Instance.GetLanguage()).Find("Btn").gameObject;
        }
        if (stickerEffect == null)
        {
            stickerEffect = GameObject.Find("Sticker_Shine");
        }
        closeBtn.SetActive(false);
        mySticker.SetActive(false);
        stickerEffect.SetActive(false);

        if (stickerBtn == null)
        {
            stickerBtn = GameObject.Find("StickerBtn");
        }
        stickerBtn.SetActive(false);

        List<int> randomList = Sc_SceneManager.Instance.GetRandomList();
        // A random start spreads the choice over the list; with three or fewer entries it starts
        // at 0, and the list is topped up to three distinct ids from 0 to 29.
        int startPos = Random.Range(0, randomList.Count);

        if (randomList.Count <= 3)
        {
            startPos = 0;
            int nAddCount = 3 - randomList.Count;
            for (int i = 0; i < nAddCount;)
            {
                int nStickerId = Random.Range(0, 30);
                bool isDuplicate = false;
                foreach (int j in randomList)
                {
                    if (j == nStickerId)
                    {
                        isDuplicate = true;
                        break;
                    }
                }
                if (isDuplicate)
                {
                    continue;
                }
                randomList.Add(nStickerId);
                ++i;
            }
        }
        
        eventController.PlayAudio(Sc_SceneManager.Instance.GetLanguage());
        for (int i = 0; i < 3; i++)
        {
            // Wraps around the list: with 5 entries and startPos 4, entries 4, 0 and 1 are shown.
            // Id 17 maps to item 2 of group 3.
            int nNextPos = (startPos + i) % randomList.Count;
            GameObject obj = sticker.GetChild(randomList[nNextPos] / 5).transform.GetChild(randomList[nNextPos] % 5).gameObject;
            obj.transform.position = stickerPos.GetChild(i).position;
            obj.SetActive(true);
        }
        while (stickerObj == null)
        {
            yield return true;
        }
        // Sticker names must be integer text for int.Parse; the parent group's name is passed
        // along with it.
        Sc_SceneManager.Instance.ActiveSticker(stickerObj.transform.parent.name, int.Parse(stickerObj.name));
        stickerObj = null;
        yield return true;
    }

    private IEnumerator AniCorTransScale(GameObject obj, float scaleFactor)
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        Transform tempTrans = obj.transform;
        Vector3 targetScale = tempTrans.localScale;
        float fT;
        // Each half of the pulse steps fT by 1/30 per frame, so it takes about 31 frames to go
        // from the base scale to scaleFactor times it, and as long to come back; the loop never
        // ends on its own.
        float fFactor = 1.0f / 30.0f;
        while (true)
        {
            fT = 0.0f;
            while (fT <= 1.0f)
            {
                tempTrans.localScale = Vector3.Slerp(targetScale, targetScale * scaleFactor, fT);
                fT += fFactor;
                yield return wait;
            }
            fT = 0.0f;
            while (fT <= 1.0f)
            {
                tempTrans.localScale = Vector3.Slerp(targetScale * scaleFactor, targetScale, fT);
                fT += fFactor;
                yield return wait;
            }
        }
    }
}
