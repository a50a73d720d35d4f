/*
 * Runs a tap game in which each tap on the balloon plays a child animation, and every fifth tap
 * moves to the next of four stages, so twenty counted taps end the round. ResetFW picks a balloon
 * color and starts the intro, whose guide hand waits for the first tap. That tap only leaves the
 * Ready state and is not counted. isAni, set by the intro and by DelayCor, drops taps while an
 * animation runs. After the fourth stage, ShowCorResult shows confetti, the end animation and the
 * stamp.
 */
using System.Collections;
using UnityEngine;


public class Sc_LungBalloon : Sc_BaseFW
{
    private const float fBalloonIdle = .5f;
    private const float fBalloonFactor = 1.1f;

    private int nTouchCount = 0;
    private int nStage = 1;
    private GameObject guidPointer;
    private GameObject guidLine;
    private GameObject confettiParticle;
    private IEnumerator cor;

    private Animator kidAni;

    private bool isAni;

    /// <summary>
    /// The lookups run on the first call only, later calls just reset, and the input area is the
    /// middle 80% of the screen.
    /// </summary>
    public override void Init()
    {
        if (guidLine != null)
        {
        }
        else
        {
            guidPointer = GameObject.Find("GuideHand");
            guidLine = GameObject.Find("GuidLine");
            kidAni = GameObject.Find("Kid").GetComponent<Animator>();
            confettiParticle = GameObject.Find("ConfettiParticleSystem");
            vMinScreenSize = new Vector2(Screen.width * .1f, Screen.height * .1f);
            vMaxScreenSize = new Vector2(Screen.width * .9f, Screen.height * .9f);
            Sc_SceneManager.Instance.inputManager.SetScreenSize(vMinScreenSize, vMaxScreenSize);
        }

        ResetFW();
    }

    public override void ResetFW()
    {
        sceneState = SceneState.Ready;
        // A new round starts at the first stage, with the child animated and the scene's sounds
        // (the stamp moved them to the popup's).
        nStage = 1;
        kidAni.enabled = true;
        eventController.SetSoundManager(GameObject.Find("SoundManager").GetComponent<Sc_SoundManager>());

        GameObject bp = GameObject.Find("BalloonSprites");
        GameObject bep = GameObject.Find("BalloonESprites");
        GameObject nowBalloon = GameObject.Find("gm03_balloon_pink");
        GameObject nowBalloonFr = GameObject.Find("gm03_balFr");
        // nRand is 0, 1 or 2, as the int form of Random.Range excludes its upper bound; the same
        // index picks the balloon and its frame, so their colors match.
        int nRand = Random.Range(0, 3);
        //색상 3개를 돌려서 풍선 색 바꾸어줌
        nowBalloon.GetComponent<SpriteRenderer>().sprite
            = bp.transform.GetChild(nRand).GetComponent<SpriteRenderer>().sprite;
        nowBalloonFr.GetComponent<SpriteRenderer>().sprite
            = bep.transform.GetChild(nRand).GetComponent<SpriteRenderer>().sprite;
        confettiParticle.SetActive(false);
        //전체 UI및 오브젝트를 보여주는 코루틴 실행
        cor = AniCorFrist();
        StartCoroutine(cor);
    }

    public override void TouchBeganEvent()
    {
        if (sceneState == SceneState.StickerTime)
        {
            base.TouchBeganEvent();
            return;
        }
        switch (sceneState)
        {
            case SceneState.Ready:
                if (isAni)
                    return;
                sceneState = SceneState.Normal;
                break;
                //실제 풍선에 대한 상호작용,
                //대상의 마우스 클릭에 대한 조건을 판단 => 대상이 아니면 Return
                //대상이라면, NowStage별 애니메이션 카운트를 늘려잡음(상호작용만한)
                //해당 애니메이션 상호작용의 유무 판단
                //풍선의 애니메이션 상호작용에 따른 풍선 및 아이 표정 애니메이션 동작
                //Stage체크 후 풍선이 터지지 않았다면 추가조건 판단
                //마지막 조건 => 풍선이 터짐과 동시에 정답표시까지
            case SceneState.Normal:
                if (isAni)
                    return;
                // Only an object tagged Target counts as a tap on the balloon.
                dragObj = Sc_SceneManager.Instance.inputManager.OnClickObj2DByTag("Target");

                if (dragObj == false)
                    return;
                nTouchCount++;
                string aniTag = string.Empty;
                // aniTag names the current stage's clips, and its "_t" clip plays for each tap.
                switch (nStage)
                {
                    case 1:
                        aniTag = string.Copy("gm03_ch_1st");
                        break;
                    case 2:
                        aniTag = string.Copy("gm03_ch_2nd");
                        break;
                    case 3:
                        aniTag = string.Copy("gm03_ch_3rd");
                        break;
                    case 4:
                        aniTag = string.Copy("gm03_ch_4th");
                        break;
                }

                kidAni.Play(aniTag + "_t");


                // The fifth tap plays the stage's "_up" clip, chosen before nStage grows: in stage
                // 1 it plays gm03_ch_1st_up and moves to stage 2. After stage 4, nStage is 5 and
                // the result starts; AnswerTime has no case in the switch, so later taps do
                // nothing.
                if (nTouchCount >= 5)
                {
                    nStage++;
                    nTouchCount = 0;
                    kidAni.Rebind();
                    kidAni.Play(aniTag + "_up");
                    if (nStage > 4)
                    {
                        sceneState = SceneState.AnswerTime;
                        StartCoroutine(ShowCorResult());
                        return;
                    }
                }
                //애니메이션이 실행되는 동안 이전버튼과 메뉴, 비디오버튼의 상호작용을 차단한다.
                StartCoroutine(DelayCor());
                break;
        }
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

    /// <summary>
    /// Keeps isAni set until the child's animation reaches 70%, dropping taps until then.
    /// </summary>
    private IEnumerator DelayCor()
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        isAni = true;
        while (true)
        {
            if (kidAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= .7f)
                break;
            yield return wait;
        }
        isAni = false;
    }

    /// <summary>
    /// Plays the intro clip for the language, then hides the hand and drops taps for one second.
    /// The hand then shows until the first tap changes the state, and its out animation plays with
    /// taps dropped until it completes.
    /// </summary>
    private IEnumerator AniCorFrist()
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        isAni = true;
        eventController.PlayAudio(Sc_SceneManager.Instance.GetLanguage());
        guidPointer.SetActive(false);
        yield return new WaitForSeconds(1f);
        guidPointer.SetActive(true);
        isAni = false;
        while (sceneState == SceneState.Ready)
        {
            yield return wait;
        }
        Animator guideAni = guidPointer.GetComponent<Animator>();
        isAni = true;
        guideAni.Rebind();
        guideAni.Play("gm03_guide_out");

        while (true)
        {
            if (guideAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                break;
            yield return wait;

        }
        guidPointer.SetActive(false);
        isAni = false;
    }

    /// <summary>
    /// Waits for half of the last stage's "_up" clip, then plays confetti, sound 6 and the end
    /// animation. At 80% the animator is turned off, holding the pose, and the stamp appears;
    /// ResetFW turns the animator back on.
    /// </summary>
    private IEnumerator ShowCorResult()
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        guidLine.SetActive(false);

        while (true)
        {
            if (kidAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= .5f)
                break;

            yield return wait;
        }

        confettiParticle.SetActive(true);
        confettiParticle.GetComponent<ParticleSystem>().Play();

        eventController.PlayAudio(6);

        kidAni.Rebind();
        kidAni.Play("gm03_ch_end");

        while (true)
        {
            if (kidAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= .8f)
                break;

            yield return wait;
        }
        kidAni.enabled = false;
        ActiveStamp();
    }

}
