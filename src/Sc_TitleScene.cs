/*
 * Shows the title screen, picks the background and UI size for the screen and the language, plays
 * an intro video and then moves on. Start sets up the visuals and starts VideoCor, which loads,
 * prepares and plays the clip; when it ends, MoveCorNextScene starts the music, runs the patch
 * step and opens either the permission notice or the home scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Video;
using ZaldeVik.Util;
using ZaldeVik;

public class Sc_TitleScene : MonoBehaviour
{
    public GameObject uiRootTitle;
    private int nWidth;
    private int nHeight;
    private VideoPlayer videoPlayer;
    private Sc_AnimationEventController eventController;

    void Awake()
    {
        videoPlayer = GameObject.Find("VideoPlayer").GetComponent<VideoPlayer>();
        eventController = GetComponent<Sc_AnimationEventController>();
    }

    void Start()
    {
        uiRootTitle.SetActive(true);
        Transform BgGroupTrans = GameObject.Find("TitleBgGroup").transform;

        // Hides every background under the first two groups so that only the one picked below is
        // shown.
        for (int i = 0; i < 2; i++)
        {
            foreach(Transform trans in BgGroupTrans.GetChild(i))
            {
                trans.gameObject.SetActive(false);
            }
        }

        nWidth = Screen.width;
        nHeight = Screen.height;

        // Reference resolutions, as width and height pairs at the same index.
        int[] arrWidth = new int[] { 960, 1136, 2048, 2732, 3326 };
        int[] arrHeight = new int[] { 640, 640, 1536, 1536, 1536 };
        int nWHRate = 0;

        // Integer division: a screen at least twice as wide as tall uses the last pair. Other
        // screens use the width search.
        if (nWidth / nHeight >= 2)
        {
            nWHRate = 4;
        }
        else
        {
            // Widths of 960 or less keep index 0; widths above 3326 keep index 4.
            if (arrWidth[0] < nWidth)
            {
                nWHRate = 4;

                // Picks the first pair whose width range holds the screen width: 1920 falls
                // between 1136 and 2048 and uses index 2, and exactly 1136 uses index 1.
                for(int i = 1; i < arrWidth.Length; i++)
                {
                    if(arrWidth[i-1] <= nWidth && arrWidth[i] >= nWidth)
                    {
                        nWHRate = i;
                        break;
                    }
                }
            }
        }
        
        NGUITools.GetRoot(BgGroupTrans.gameObject).GetComponent<UIRoot>().manualWidth = arrWidth[nWHRate];
        NGUITools.GetRoot(BgGroupTrans.gameObject).GetComponent<UIRoot>().manualHeight = arrHeight[nWHRate];

        GameObject currentBg = null;

        int nLanguage = Sc_SceneManager.Instance.GetLanguage();
        // A saved Lang preference overrides the manager's value and is written back to it.
        if (PlayerPrefs.HasKey("Lang")) nLanguage = PlayerPrefs.GetInt("Lang");
        Sc_SceneManager.Instance.SetLanguage(nLanguage);

        switch (nLanguage)
        {
            case (int)Language.CHINESE:
                // Background objects are named by width then height, for example 20481536 for
                // index 2.
                currentBg = BgGroupTrans.Find("zh").transform.Find(arrWidth[nWHRate].ToString() + arrHeight[nWHRate].ToString()).gameObject;
                break;
            default:
                currentBg = BgGroupTrans.Find("other").transform.Find(arrWidth[nWHRate].ToString() + arrHeight[nWHRate].ToString()).gameObject;
                break;
        }

        string strIdleClip = "title_idle";

        // Languages not listed here keep the plain title_idle clip.
        switch (nLanguage)
        {
            case (int)Language.KOREAN: strIdleClip += "_kr"; break;
            case (int)Language.ENGLISH: strIdleClip += "_en"; break;
            case (int)Language.CHINESE: strIdleClip += "_zh"; break;
            case (int)Language.JAPANESE: strIdleClip += "_ja"; break;
            case (int)Language.SPANISH: strIdleClip += "_es"; break;
        }

        GameObject.Find("title").GetComponent<Animator>().Play(strIdleClip);

        currentBg.SetActive(true);

        StartCoroutine(VideoCor());
    }

    IEnumerator VideoCor()
    {
        WaitForEndOfFrame eofWait = new WaitForEndOfFrame();
        yield return new WaitForSeconds(1.0f);

        string videoName = "Video\\";

        // Integer division: 2436x1125 gives 2 and loads Intro2436, while 1920x1080 gives 1 and
        // loads Intro1920.
        if(Screen.width / Screen.height > 1)
            videoName += "Intro2436\\";
        else
            videoName += "Intro1920\\";

        int langIndex = Sc_SceneManager.Instance.GetLanguage();
        // Only Korean gets its own video; every other language uses the en clip.
        if (langIndex == (int)Language.KOREAN)
            videoName += "ko";
        else
            videoName += "en";

        videoPlayer.clip = Resources.Load(videoName) as VideoClip;
        videoPlayer.audioOutputMode = UnityEngine.Video.VideoAudioOutputMode.AudioSource;
        // The video's sound goes through the AudioSource on the player's object.
        videoPlayer.SetTargetAudioSource(0, videoPlayer.gameObject.GetComponent<AudioSource>());
        videoPlayer.source = UnityEngine.Video.VideoSource.VideoClip;
        videoPlayer.Prepare();

        while(!videoPlayer.isPrepared)
        {
            yield return eofWait;
        }
        
        yield return new WaitForSeconds(1.0f);

        videoPlayer.Play();

        while (videoPlayer.isPlaying)
        {
            yield return eofWait;
        }

        videoPlayer.Stop();
        videoPlayer.gameObject.SetActive(false);
        GameObject.Find("LetterBox").SetActive(false);
        StartCoroutine(MoveCorNextScene());
    }

    IEnumerator MoveCorNextScene()
    {
        Sc_MainBGM.Instance.PlayBGM();

        gameObject.GetComponent<Sc_AnimationEventController>().PlayAudio(Sc_SceneManager.Instance.GetLanguage());

        // The patch time is measured, clamped to 2 to 3 seconds and then waited again: a 0.5
        // second patch adds 2 seconds, and a 5 second one adds 3.
        float time = Time.time;

        yield return StartCoroutine(ZaldeVik.Util.Patcher.PatchManager.Patch());
        time = Time.time - time;
        time = Mathf.Clamp(time, 2f, 3f);

        yield return new WaitForSeconds(time);

        // The notice shows until the PermissionNotice preference is 1; after that, the home scene
        // opens instead.
        if (!PlayerPrefs.HasKey("PermissionNotice") || PlayerPrefs.GetInt("PermissionNotice") != 1)
		{
            NativePopupController.ShowPermissionNotice();
		}
		else
		{
            Sc_SceneManager.Instance.JumpToHomeScene();
		}
    }
}
