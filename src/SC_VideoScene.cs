/*
 * Drives a video-browsing scene. Init finds the scene objects once, and ResetFW picks the
 * language's first clip and starts an intro noise animation, which then waits for a download while
 * highlighting the button whose number SetDownValue reports. TouchBeganEvent uses the isDown,
 * isPlay and isNoise flags to choose what a touch does: show a download alert, fade the playback
 * controls in, start playback, or select a video button. In ChangeVideoName, PlayVideo and the
 * wrap logic, nCurrentVideoIndex holds a 1-based clip number that becomes a file name such as
 * "en_video3.mp4". PlayVideo prepares that file from the download path, and PlayCorVideo moves the
 * slider along with playback and chains to the next clip, wrapping after the last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TheNextFlow.UnityPlugins;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Scene state lives in flags that the coroutines set and TouchBeganEvent reads to decide what a
/// touch does.
/// </summary>
public class Sc_VideoScene : Sc_BaseFW
{
    private const double fMoveTime = 10f;

    // List
    List<GameObject> lstVideoButton;
    /// <summary>
    /// Children of NoiseGroup, flipped by the noise transitions.
    /// </summary>
    List<GameObject> lstNoise;
    /// <summary>
    /// Background sprite names, paired with the buttons by position and looked up with a 0-based
    /// index; its Count of ten is the upper bound for the 1-based clip number.
    /// </summary>
    List<string> lstVideoName;

    // GameObject
    GameObject videoScreen, playSceenBtn;
    GameObject playVideo, playBoard, sliderObj;
    GameObject playBtn, pauseBtn;
    /// <summary>
    /// Alpha of this panel hides (0) or shows (1) the playback controls; AniCorPlayBoard fades it.
    /// </summary>
    UIPanel rootPlayUI;

    // VideoPlayer
    VideoPlayer videoPlayer;

    // UISlider
    UISlider slider;

    // IEnumerator Ani값
    IEnumerator corPlay = null;
    /// <summary>
    /// Non-null while a fade-in started from a touch runs; AniCorPlayBoard clears it when it ends.
    /// </summary>
    IEnumerator corPlayBoard = null;
    /// <summary>
    /// Pending 5-second auto-hide; each touch during playback restarts it, so the controls stay up
    /// while the user keeps touching.
    /// </summary>
    IEnumerator corDelay = null;

    // Animator
    Animator playBtnAin;

    // bool
    bool isNoise, isPlay, isAni;
    /// <summary>
    /// isDown is true while AniCorFirst waits for the download; isDownPop keeps it to one alert at
    /// a time.
    /// </summary>
    bool isDown, isDownPop;

    // value
    int nCurrentVideoIndex;
    /// <summary>
    /// File name appended to the download path in PlayVideo, e.g. "en_video3.mp4".
    /// </summary>
    string strVideoName = string.Empty;

    /// <summary>
    /// Builds the lists and finds objects only on the first call; when lstVideoButton, lstNoise and
    /// videoScreen are all set already, it just calls ResetFW.
    /// </summary>
    public override void Init()
    {
        if (lstVideoButton == null || lstNoise == null || videoScreen == null)
        {
        }
        else
        {
            ResetFW();
            return;
        }

        videoScreen = GameObject.Find("VideoScreen");

        // Video List
        lstVideoButton = new List<GameObject>();
        Transform tr = GameObject.Find("VideoButtonGroup").transform;

        bool isFreeUser = Sc_SceneManager.Instance.GetFreeUserCheck();

        foreach (Transform temp in tr)
        {
            lstVideoButton.Add(temp.gameObject);

            // Buttons tagged NonFreeContents show their first child only when GetFreeUserCheck
            // returns true.
            if (temp.CompareTag("NonFreeContents"))
            {
                temp.GetChild(0).gameObject.SetActive(isFreeUser);
            }
        }

        // Noise List
        lstNoise = new List<GameObject>();
        tr = GameObject.Find("NoiseGroup").transform;

        foreach (Transform temp in tr)
            lstNoise.Add(temp.gameObject);

        lstVideoName = new List<string>
        { "bodyparts", "lungs", "fivesenses", "brain",
            "bones", "teeth", "heart", "digestion",
            "immunesystem","i'vegottherhythm"};

        // GameObject
        playSceenBtn = GameObject.Find("Play");
        playBtnAin = playSceenBtn.GetComponent<Animator>();
        // nCurrentVideoIndex is still 0 on the first call, so this picks the first button and
        // gives it the "_off" sprite that ChangeVideo uses for the selected video.
        playVideo = lstVideoButton[nCurrentVideoIndex];
        playVideo.GetComponent<UISprite>().spriteName = playVideo.name + "_off";

        videoPlayer = GameObject.Find("VideoPlayer").GetComponent<VideoPlayer>();
        playBoard = GameObject.Find("PlayBoard");
        sliderObj = GameObject.Find("Slider");
        slider = sliderObj.GetComponent<UISlider>();
        playBtn = GameObject.Find("PlayBtn");
        pauseBtn = GameObject.Find("PauseBtn");
        playBtn.SetActive(false);
        rootPlayUI = GameObject.Find("RootPlayUI").GetComponent<UIPanel>();
        playBoard.SetActive(false);
        sliderObj.SetActive(false);

        // InputManager
        vMinScreenSize = new Vector2(Screen.width * 0.1f, Screen.height * 0.1f);
        vMaxScreenSize = new Vector2(Screen.width * 0.9f, Screen.height * 0.9f);
        Sc_SceneManager.Instance.inputManager.SetScreenSize(vMinScreenSize, vMaxScreenSize);

        ResetFW();
    }

    /// <summary>
    /// Returns to clip 1 in the current language and reruns the intro; a language value outside 0–4
    /// leaves strVideoName as it was.
    /// </summary>
    public override void ResetFW()
    {
        // # 언어별로 다른 비디오 재생
        switch (Sc_SceneManager.Instance.GetLanguage())
        {
            case 0: strVideoName = "en_video1.mp4"; break;
            case 1: strVideoName = "ko_video1.mp4"; break;
            case 2: strVideoName = "zh_video1.mp4"; break;
            case 3: strVideoName = "ja_video1.mp4"; break;
            case 4: strVideoName = "es_video1.mp4"; break;
        }

        // 애니메이션 배경: the picture of the highlighted video, whatever base the index has.
        videoScreen.GetComponent<UISprite>().spriteName = lstVideoName[lstVideoButton.IndexOf(playVideo)];
        // Set to 1 so it matches the starting nPreValue in AniCorFirst, and the highlight moves
        // only once SetDownValue changes it.
        nCurrentVideoIndex = 1;
        StartCoroutine(AniCorFirst());
    }

    // BaseFW 상속
    public override void TouchBeganEvent()
    {
        if (isDown)
        {
            if (!isDownPop)
            {
                // Cleared only by the dialog's close callback, so further touches open no second
                // dialog while one is open.
                isDownPop = true;
                switch (Application.systemLanguage)
                {
                    case SystemLanguage.Korean:
                        MobileNativePopups.OpenAlertDialog(" ", "영상 다운로드 중입니다.", "확인", () =>
                        {
                            isDownPop = false; return;
                        });
                        break;
                    case SystemLanguage.ChineseSimplified:
                    case SystemLanguage.ChineseTraditional:
                    case SystemLanguage.Chinese:
                        MobileNativePopups.OpenAlertDialog(" ", "正在下载视频...", "确认", () =>
                        {
                            isDownPop = false; return;
                        });
                        break;
                    case SystemLanguage.Japanese:
                        MobileNativePopups.OpenAlertDialog(" ", "動画ダウンロード中", "確認", () =>
                        {
                            isDownPop = false; return;
                        });
                        break;
                    case SystemLanguage.Spanish:
                        MobileNativePopups.OpenAlertDialog(" ", "Descargando...", "OK", () =>
                        {
                            isDownPop = false; return;
                        });
                        break;
                    default:
                        MobileNativePopups.OpenAlertDialog(" ", "Downloading...", "OK", () =>
                        {
                            isDownPop = false; return;
                        });
                        break;
                }
            }
            // While downloading, touches do nothing else.
            return;
        }

        if (isPlay)
        {
            // Touches during a fade are ignored.
            if (isAni) return;

            // Restarting the pending auto-hide postpones it by another 5 seconds from this touch.
            if (corDelay != null)
            {
                StopCoroutine(corDelay);
                corDelay = DelayCorPlayBoard();
                StartCoroutine(corDelay);
            }

            // Fades in only when no fade is running; if the panel is already fully shown, the loop
            // ends at once and only schedules the auto-hide.
            if (corPlayBoard == null)
            {
                corPlayBoard = AniCorPlayBoard(1);
                StartCoroutine(corPlayBoard);
            }
        }
        else
        {
            // No selection while the noise transition runs.
            if (isNoise) return;

            dragObj = Sc_SceneManager.Instance.inputManager.OnClickObj2D();

            // With nothing under the touch, the touch is dropped.
            if (!dragObj) return;
            // A "Player" object starts the play-button animation and then playback; an object
            // tagged FreeContents or NonFreeContents becomes the selected video.
            if (dragObj.CompareTag("Player"))
            {
                StartCoroutine(AniCorPlayBtn());
            }
            else if (dragObj.CompareTag("FreeContents") || dragObj.CompareTag("NonFreeContents"))
            {
                ChangeVideo(dragObj);
            }
        }
    }

    public override void TouchMovedEvent()
    {
    }

    public override void TouchEndedEvent()
    {
    }

    public override void TouchStayEvent() { }

    public override void TouchCancleEvent() { }

    // # 비디오 버튼 바꾸기
    void ChangeVideo(GameObject obj)
    {
        // Selecting the button that is already selected does nothing, so no sound or noise
        // transition plays.
        if (playVideo.Equals(obj))
            return;

        // 비디오 인덱스 활성화
        nCurrentVideoIndex = lstVideoButton.IndexOf(obj);

        // 이전 비디오 희미하게
        playVideo.GetComponent<UISprite>().spriteName = playVideo.name + "_on";

        // 현재 비디오 진하게
        playVideo = obj;
        playVideo.GetComponent<UISprite>().spriteName = playVideo.name + "_off";

        // 현재 영상 ++
        nCurrentVideoIndex++;

        // 공용 비디오명 변경
        ChangeVideoName();

        eventController.PlayAudio(1);
        // The 0-based button index was turned into a 1-based clip number above, so 1 is subtracted
        // again: the third button gives clip 3, a file ending in "video3.mp4", and the background
        // lstVideoName[2], "fivesenses".
        videoScreen.GetComponent<UISprite>().spriteName = lstVideoName[nCurrentVideoIndex - 1];
    }

    /// <summary>
    /// Highlights the button for the 1-based clip number index (index 4 selects lstVideoButton[3])
    /// and sets its background; unlike ChangeVideo, it leaves strVideoName unchanged and runs no
    /// transition.
    /// </summary>
    void ChangeVideoIndex(int index)
    {
        // 이전 비디오 희미하게
        playVideo.GetComponent<UISprite>().spriteName = playVideo.name + "_on";

        // 현재 비디오 인덱스
        nCurrentVideoIndex = index - 1;

        // 현재 비디오 진하게
        playVideo = lstVideoButton[nCurrentVideoIndex];
        playVideo.GetComponent<UISprite>().spriteName = playVideo.name + "_off";

        // 현재 영상 ++
        nCurrentVideoIndex++;

        eventController.PlayAudio(1);
        videoScreen.GetComponent<UISprite>().spriteName = lstVideoName[nCurrentVideoIndex - 1];
    }

    // # 플레이
    private void PlayVideo()
    {
        // 멤버십 구매자, 무료 컨텐츠
        if (Sc_SceneManager.Instance.GetFreeUserCheck())
        {
            Debug.Log(nCurrentVideoIndex);
            // When GetFreeUserCheck is true, only clips 1 and 2 play; any other number pauses a
            // running video, opens the buy popup, restores the background music and leaves the
            // scene.
            if (nCurrentVideoIndex <= 0 || nCurrentVideoIndex > 2)
            {
                // PlayBtn toggles, so it is called only while the video is playing, to pause it.
                if (videoPlayer.isPlaying)
                    PlayBtn();

                Sc_PopupController.Instance.ActiveBuyPopup("origin");
                if (!eventController.isPlayBGM())
                    eventController.PlayBGM();
                // JumpToScene chooses its target by whether playBoard is active.
                JumpToScene();
                return;
            }
        }

        string strPath = string.Empty;

        // Video file Setup
        strPath = Sc_SceneManager.Instance.downloadManager.pathDLC;
        // The name is appended directly, so any path separator has to come from pathDLC.
        strPath += strVideoName;

        videoPlayer.url = strPath;

        // Video player
        videoPlayer.Prepare();
        playBoard.SetActive(true);
        sliderObj.SetActive(true);

        // 기존 코루틴 정지
        if (corPlay != null)
            StopCoroutine(corPlay);

        // 새로운 코루틴 시작
        corPlay = PlayCorVideo();
        // The controls start hidden during playback; a touch fades them in.
        rootPlayUI.alpha = 0f;
        StartCoroutine(corPlay);
    }

    // # 슬라이드
    public void SlidePlay()
    {
        // Slider edits seek only while PlayCorVideo is playing a video.
        if (!isPlay) return;

        // Maps the 0–1 slider to a frame; e.g. 3000 frames at 0.5 seeks to frame 1500.
        videoPlayer.frame = (long)(videoPlayer.frameCount * slider.value);
    }

    /// <summary>
    /// Toggles between pause and play; isPlaying keeps the state before the toggle, so after
    /// pausing playBtn shows, and after resuming pauseBtn shows.
    /// </summary>
    public void PlayBtn()
    {
        // 이전 상태
        bool isPlaying = true;

        // 재생중이 아니면 재생
        if (!videoPlayer.isPlaying)
        {
            isPlaying = false;
            videoPlayer.Play();
        }
        else
        {
            videoPlayer.Pause();
        }

        eventController.PlayAudio(0);

        playBtn.SetActive(isPlaying);
        pauseBtn.SetActive(!isPlaying);
    }

    public void MoveVideoBtn(GameObject obj)
    {
        // Any object not named "NextBtn" steps back.
        int nFactor = obj.name.Equals("NextBtn") ? 1 : -1;

        // 다음 비디오
        nCurrentVideoIndex += nFactor;

        // 뒤로 갔는데 Min값이거나
        // 앞으로 갔는데 Max값이면
        if (nCurrentVideoIndex > lstVideoName.Count)
        {
            // Wraps within 1..Count: stepping past 10 gives 1, and stepping below 1 gives 10.
            nCurrentVideoIndex = 1;
        }
        else if (nCurrentVideoIndex <= 0)
        {
            nCurrentVideoIndex = lstVideoName.Count;
        }

        eventController.PlayAudio(0);
        // There is no noise transition here, and the highlighted button and background sprite stay
        // as they were; only the file name changes before playing.
        ChangeVideoName(false);
        PlayVideo();
    }

    // # 비디오 재생명 변경
    void ChangeVideoName(bool isTrans = true)
    {
        string strName = string.Empty;

        // 영상변경시 가림
        if(isTrans)
            StartCoroutine(ShowCorScreenTrans());

        // Prefix by language code 0–4; with the 1-based number, language 1 and clip 4 give
        // "ko_video4.mp4".
        switch (Sc_SceneManager.Instance.GetLanguage())
        {
            case 0:
                strName = "en_video";
                break;
            case 1:
                strName = "ko_video";
                break;
            case 2:
                strName = "zh_video";
                break;
            case 3:
                strName = "ja_video";
                break;
            case 4:
                strName = "es_video";
                break;
        }

        // 현재 비디오명
        strName += nCurrentVideoIndex.ToString() + ".mp4";

        strVideoName = string.Copy(strName);
    }

    public void JumpToScene()
    {
        if (playBoard.activeSelf)
        {
            Sc_SceneManager.Instance.JumpToVideoScene();
        }
        else
        {
            Sc_SceneManager.Instance.JumpToHomeScene();
        }
    }

    // # 플레이버튼 클릭시 살짝 투명화 애니메이션 이후 플레이
    IEnumerator AniCorPlayBtn()
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();

        // 소리 & 배경음 꺼짐
        eventController.PlayAudio(0);
        eventController.PauseBGM();

        // Rebind resets the animator to its default state before the tap state is played.
        playBtnAin.Rebind();
        playBtnAin.Play("movie_btn_play_tap");

        while (true)
        {
            // Playback starts once the tap animation is 80% through its first loop; this is
            // checked at the end of each frame.
            if (playBtnAin.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.8f)
                break;

            yield return wait;
        }

        // Play
        PlayVideo();
    }

    // # 비디오 변경시 트랜지션
    IEnumerator ShowCorScreenTrans()
    {
        // isNoise blocks selection touches, and the play button is hidden for the whole
        // transition.
        isNoise = true;
        playSceenBtn.SetActive(false);
        WaitForEndOfFrame wait = new WaitForEndOfFrame();

        // 배경
        int rate = lstNoise.Count * 4;
        // With two noise objects, rate is 8: entry 0 shows for 12 frames, then 7 flips between
        // entries 0 and 1 come every 4 frames, 40 frames in all.
        int waitFrame = 4;

        // 애니메이션
        eventController.PlayAudio(2);
        lstNoise[0].SetActive(true);
        for (int j = 0; j < waitFrame * 3; j++)
            yield return wait;

        for (int i = 1; i < rate; i++)
        {
            // Uses only entries 0 and 1 whatever the list size, so lstNoise needs at least two.
            lstNoise[(i - 1) % 2].SetActive(false);
            lstNoise[i % 2].SetActive(true);
            for (int j = 0; j < waitFrame; j++)
                yield return wait;
        }

        // Hides whichever entry the last flip showed: (8 - 1) % 2 = 1.
        lstNoise[(rate - 1) % 2].SetActive(false);

        isNoise = false;
        playSceenBtn.SetActive(true);
    }

    // # ------------------------- IEnumerator ------------------------- 

    // # Video 재생 Coroutine
    IEnumerator PlayCorVideo()
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        FileInfo info = new FileInfo(videoPlayer.url);

        // 영상 준비
        while (!videoPlayer.isPrepared)
        {
            yield return wait;
        }

        // 영상 재생
        videoPlayer.Play();
        // isPlay switches touches to the control-fade branch and enables SlidePlay.
        isPlay = true;

        // 슬라이더 초기화
        slider.value = 0f;

        // 재생
        while (!videoPlayer.isPlaying)
            yield return wait;

        // 비디오 재생시 슬라이더 동작..
        while (slider.value < 1f)
        {
            // The slider follows frame over the last frame index, frameCount - 1; the loop ends once
            // it reaches 1.
            slider.Set(videoPlayer.frame / (float)(videoPlayer.frameCount - 1), false);
            // With 301 frames, frame 150 sets 0.5 and frame 300 sets 1, ending the loop.
            yield return wait;
        }

        // Cleared before the next clip is prepared, so touches and SlidePlay stop acting on the
        // finished one.
        isPlay = false;

        // 다음 비디오 재생동영상
        nCurrentVideoIndex += 1;

        // 마지막줄 재생시
        if (nCurrentVideoIndex > lstVideoName.Count)
        {
            // After clip 10, playback wraps to clip 1.
            nCurrentVideoIndex = 1;
        }

        // Cleared before PlayVideo, which stores the coroutine of the next clip here.
        corPlay = null;

        // 다음 동영상 명으로 변경
        ChangeVideoName();
        // Chains to the next clip; with GetFreeUserCheck true, reaching clip 3 leads to the buy
        // popup and leaving the scene instead.
        PlayVideo();
    }

    // # 플레이보드 페이드 인 효과
    IEnumerator AniCorPlayBoard(int nFactor)
    {
        // nFactor 1 fades in and -1 fades out, by 0.05 about every 0.01 s, so a full fade takes
        // about 20 steps; isAni blocks touches meanwhile.
        isAni = true;
        WaitForSeconds wait = new WaitForSeconds(0.01f);

        while (true)
        {
            rootPlayUI.alpha += 0.05f * nFactor;
            if (rootPlayUI.alpha >= 1f || rootPlayUI.alpha <= 0f)
                break;

            yield return wait;
        }

        isAni = false;
        // Clearing this lets the next touch start another fade-in.
        corPlayBoard = null;

        // Only a fade-in schedules the auto-hide, and only when none is pending; the fade-out it
        // leads to is not stored in corPlayBoard.
        if (corDelay == null && nFactor >= 0)
        {
            corDelay = DelayCorPlayBoard();
            StartCoroutine(corDelay);
        }
    }

    // 5초후 낮추기
    IEnumerator DelayCorPlayBoard()
    {
        // 딜레이
        WaitForSeconds wait = new WaitForSeconds(5f);
        yield return wait;

        // Fades the controls out once 5 seconds pass without a touch restarting this wait.
        StartCoroutine(AniCorPlayBoard(-1));
        // Cleared so the next fade-in can schedule a new delay.
        corDelay = null;
    }

    // # --------------- FirstScreen Ani ---------------
    IEnumerator AniCorFirst()
    {
        // Runs the same noise sequence as ShowCorScreenTrans, but the play button stays hidden
        // until the download wait below ends.
        isNoise = true;
        playSceenBtn.SetActive(false);
        WaitForEndOfFrame wait = new WaitForEndOfFrame();

        // 배경
        int rate = lstNoise.Count * 4;
        int waitFrame = 4;

        // 애니메이션
        eventController.PlayAudio(2);
        lstNoise[0].SetActive(true);
        for (int j = 0; j < waitFrame * 3; j++)
            yield return wait;

        for (int i = 1; i < rate; i++)
        {
            lstNoise[(i - 1) % 2].SetActive(false);
            lstNoise[i % 2].SetActive(true);
            for (int j = 0; j < waitFrame; j++)
                yield return wait;
        }

        lstNoise[(rate - 1) % 2].SetActive(false);

        isNoise = false;

        // From here on, touches only show the download alert.
        isDown = true;
        // Starts at 1 to match the clip number ResetFW set, so only a change made through
        // SetDownValue moves the highlight.
        int nPreValue = 1;

        // DownloadFile is called on the Sc_DownloadManager of this same GameObject.
        GetComponent<Sc_DownloadManager>().DownloadFile();
        while (true)
        {
            // Checked once per frame; a value above 10 ends the wait.
            if (nCurrentVideoIndex > 10)
            {
                break;
            }

            if (nPreValue != nCurrentVideoIndex)
            {
                nPreValue = nCurrentVideoIndex;
                // Highlights the button for each new value; e.g. SetDownValue(4) selects the
                // fourth button.
                ChangeVideoIndex(nCurrentVideoIndex);
            }

            // Yielding a value that is not a yield instruction resumes the coroutine on the next
            // frame.
            yield return true;
        }

        // Returns to clip 1 and its button; strVideoName still holds the clip-1 name set in
        // ResetFW.
        nCurrentVideoIndex = 1;
        ChangeVideoIndex(nCurrentVideoIndex);


        playSceenBtn.SetActive(true);
        isDown = false;
    }

    /// <summary>
    /// Writes the clip number that AniCorFirst polls during the download; a value above 10 ends
    /// that wait.
    /// </summary>
    public void SetDownValue(int value)
    {
        nCurrentVideoIndex = value;
    }
}
