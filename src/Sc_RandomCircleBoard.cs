/*
 * Runs a spin-the-wheel round: a tap on the wheel picks a sector and spins it, then two answer
 * pictures appear, one of them matching the sector, and a correct tap plays an effect and a result
 * animation before the next round starts. The state moves from Ready to Normal (spinning), then
 * AnswerActiveTime (tray sliding in), then AnswerTime (answers tappable), then Normal and back to
 * Ready, and TouchBeganEvent acts only in Ready and AnswerTime. Coroutines chain the steps:
 * AniCorRotateBoard calls ActiveAnswer and starts AniCorBar, and AniCorCorrect starts
 * ShowCorResult, which calls ResetFW. The sector index links the wheel angle, the left and right
 * answer lists, the result list and the audio clips, so the children of each group have to be
 * ordered by sector.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Sc_RandomCircleBoard : Sc_BaseFW
{
    /// <summary>
    /// Number of wheel sectors; each covers 360 / 5 = 72 degrees, and targets are drawn from 0 to
    /// 4.
    /// </summary>
    const int nBoardAreaCount = 5;

    const int nRotateRate = 12;
    /// <summary>
    /// Full turns the wheel makes before it lands on its sector.
    /// </summary>
    const int nRotateCount = 8;
    const float fRotateAniTimeRate = 0.02f;
    const float fShowResultTimeRate = 3.0f;
    const float fVelocityRotate = 0.0f;

    /// <summary>
    /// Answer pictures for the left and right side of the tray, both indexed by sector;
    /// ActiveAnswer shows one from each list per round.
    /// </summary>
    List<GameObject> lstAnswerObjsL;
    List<GameObject> lstAnswerObjsR;
    /// <summary>
    /// Result animations indexed by sector, shown after a correct answer.
    /// </summary>
    List<GameObject> lstAnswerResults;
    /// <summary>
    /// Sectors already used this session; a new spin draws again until it finds one that is not in
    /// this list.
    /// </summary>
    List<int> lstBeforeTargetIndex;
    /// <summary>
    /// Maps each sector to the sectors that may be shown as the wrong answer beside it; no entry
    /// contains its own key, and 1 and 4 are never paired.
    /// </summary>
    Dictionary<int, int[]> diAnswerIndex;


    /// <summary>
    /// Sector of the current spin; ResetFW sets it to -1 between rounds.
    /// </summary>
    int nTargetBoardIndex = -1;
    int nNonTargetBoardIndex = -1;
    GameObject circleBoard;
    GameObject answerBar;
    GameObject effectCorrect;
    GameObject guidPointer;

    Animator answerAni;
    Animator barAni;
    Animator effectAni;
    Animator arrowAni;


    /// <summary>
    /// Correct answers still needed before the stamp is given.
    /// </summary>
    int nGameStage = 3;

    public override void Init()
    {
        // A second Init starts a new session: the used parts, the round counter and the scene's
        // sounds (the stamp moved them to the popup's) start over; the scene lookups and lists from
        // the first call are kept.
        if (lstAnswerResults != null && diAnswerIndex != null)
        {
            lstBeforeTargetIndex.Clear();
            nGameStage = 3;
            eventController.SetSoundManager(GameObject.Find("SoundManager").GetComponent<Sc_SoundManager>());
            ResetFW();
            return;
        }

        // Children are read in hierarchy order, and that order fixes the sector index of each
        // answer object.
        GameObject objGroup = GameObject.Find("ItemLGroup");
        lstAnswerObjsL = new List<GameObject>();

        foreach (Transform trans in objGroup.transform)
            lstAnswerObjsL.Add(trans.gameObject);

        objGroup = GameObject.Find("ItemRGroup");
        lstAnswerObjsR = new List<GameObject>();

        foreach (Transform trans in objGroup.transform)
            lstAnswerObjsR.Add(trans.gameObject);

        Transform transAnswerResults = GameObject.Find("AnswerResultGroup").transform;
        lstAnswerResults = new List<GameObject>();

        foreach (Transform trans in transAnswerResults)
            lstAnswerResults.Add(trans.gameObject);

        diAnswerIndex = new Dictionary<int, int[]>()
        {
            { 0, new int[]{ 1, 2, 3, 4} },
            { 1, new int[]{ 0, 2, 3 } },
            { 2, new int[]{ 0, 1, 3, 4 } },
            { 3, new int[]{ 0, 1, 2, 4 } },
            { 4, new int[]{ 0, 2, 3 } },
        };

        lstBeforeTargetIndex = new List<int>();

        circleBoard = GameObject.Find("CircleBoard");
        answerBar = GameObject.Find("Bar");
        barAni = answerBar.GetComponent<Animator>();

        effectCorrect = GameObject.Find("Effect");
        // The effect's animator sits on its first child; the effect stays hidden until a correct
        // answer places it.
        effectAni = effectCorrect.transform.GetChild(0).GetComponent<Animator>();
        effectCorrect.SetActive(false);

        arrowAni = GameObject.Find("TargetBar").GetComponent<Animator>();
        guidPointer = GameObject.Find("GuideHand");

        // Touch input is limited to the middle 80% of the screen; on 1920x1080 that is from
        // (192,108) to (1728,972).
        vMinScreenSize = new Vector2(Screen.width * 0.1f, Screen.height * 0.1f);
        vMaxScreenSize = new Vector2(Screen.width * 0.9f, Screen.height * 0.9f);

        Sc_SceneManager.Instance.inputManager.SetScreenSize(vMinScreenSize, vMaxScreenSize);
        ResetFW();
    }

    /// <summary>
    /// Returns the scene to Ready with all answers, results and the tray hidden, and restarts the
    /// guide hand, which waits for the next tap on the wheel. Init calls it, and so does the end of
    /// each result.
    /// </summary>
    public override void ResetFW()
    {
        sceneState = SceneState.Ready;
        nTargetBoardIndex = -1;
        nNonTargetBoardIndex = -1;

        // The wheel is set upright here and before each spin.
        circleBoard.transform.rotation = Quaternion.identity;

        for (int i = 0; i < lstAnswerObjsL.Count; i++)
        {
            lstAnswerObjsL[i].SetActive(false);
            lstAnswerObjsR[i].SetActive(false);
        }

        foreach (GameObject obj in lstAnswerResults)
        {
            obj.SetActive(false);
        }

        answerBar.SetActive(false);

        StartCoroutine(AniCorFrist());
    }

    /// <summary>
    /// Only taps are handled; the move, end, cancel and stay events do nothing here. In StickerTime
    /// the base class takes the touch, and while the scene manager reports a free user, no game
    /// input is taken.
    /// </summary>
    public override void TouchBeganEvent()
    {
        if (sceneState == SceneState.StickerTime)
        {
            base.TouchBeganEvent();
            return;
        }

        if (Sc_SceneManager.Instance.GetFreeUserCheck() == true)
            return;

        switch (sceneState)
        {
            case SceneState.Ready:
                {
                    // Only a tap on an object tagged RotationObj starts a spin.
                    GameObject obj = Sc_SceneManager.Instance.inputManager.OnClickObj2DByTag("RotationObj");

                    if (!obj)
                        return;

					// Leaving Ready at once blocks a second spin and lets AniCorFrist hide the
					// guide hand.
					sceneState = SceneState.Normal;
                    circleBoard.transform.rotation = Quaternion.identity;

                    bool isSame = true;

                    // Draws until the sector is not among this session's earlier targets; for
                    // example, with 2 and 0 used, a draw of 2 goes round again and a draw of 3
                    // ends the loop.
                    do
                    {
                        isSame = false;
                        nTargetBoardIndex = Random.Range(0, nBoardAreaCount);

                        for (int i = 0; i < lstBeforeTargetIndex.Count; i++)
                        {
                            if (nTargetBoardIndex.Equals(lstBeforeTargetIndex[i]))
                            {
                                isSame = true;
                                break;
                            }
                        }
                    }
                    while (isSame == true);

                    lstBeforeTargetIndex.Add(nTargetBoardIndex);
                    StartCoroutine(AniCorRotateBoard());
                }
                break;

            // Taps during the spin, the tray animation or the result are ignored.
            case SceneState.AnswerActiveTime:
            case SceneState.Normal:
                break;


            case SceneState.AnswerTime:
                {
                    GameObject obj = Sc_SceneManager.Instance.inputManager.OnClickObj2DByTag("Target");

                    if (!obj)
                        return;


                    // A right answer plays the picture's _o clip and starts the effect; a wrong
                    // one only plays its _x clip and leaves the state in AnswerTime, so another
                    // try is possible.
                    if (CheckAnswer(obj.name) == true)
                    {
                        eventController.PlayAudio(3);
                        obj.GetComponent<Animator>().Play(obj.name + "_o");
                        StartCoroutine(AniCorCorrect(obj));
                    }
                    else
                    {
                        eventController.PlayAudio(4);
                        obj.GetComponent<Animator>().Play(obj.name + "_x");
                    }


                }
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
    /// Picks a wrong sector from diAnswerIndex, starts the idle clip of the object named for the
    /// target, slides the tray in and puts the right and wrong pictures on random sides. For
    /// example, target 2 may draw wrong sector 0, 1, 3 or 4; with wrong sector 4 and nRandValue 1,
    /// the left shows sector 4's picture and the right shows sector 2's.
    /// </summary>
    void ActiveAnswer()
    {
        nNonTargetBoardIndex = diAnswerIndex[nTargetBoardIndex][Random.Range(0, diAnswerIndex[nTargetBoardIndex].Length)];

        string objName = string.Empty;

        switch (nTargetBoardIndex)
        {
            case 0: objName = string.Copy("gm02_hands"); break;
            case 1: objName = string.Copy("gm02_nose"); break;
            case 2: objName = string.Copy("gm02_eyes"); break;
            case 3: objName = string.Copy("gm02_ears"); break;
            case 4: objName = string.Copy("gm02_mouth"); break;
        }

        answerAni = GameObject.Find(objName).GetComponent<Animator>();
        answerAni.Play(objName + "_idle");

        answerBar.SetActive(true);
        // Rebind resets the tray animator so the in-clip starts from its first frame every round.
        barAni.Rebind();

        eventController.PlayAudio(10);
        barAni.Play("gm02_tray_in");

        int nRandValue = Random.Range(0, 2);

        switch (nRandValue)
        {
            case 0:
                lstAnswerObjsL[nTargetBoardIndex].SetActive(true);
                lstAnswerObjsR[nNonTargetBoardIndex].SetActive(true);
                break;

            case 1:
                lstAnswerObjsL[nNonTargetBoardIndex].SetActive(true);
                lstAnswerObjsR[nTargetBoardIndex].SetActive(true);
                break;

        }
    }

    /// <summary>
    /// Compares the tapped name with both the left and the right picture of the target sector,
    /// because either side may hold it.
    /// </summary>
    bool CheckAnswer(string cmpName)
    {
        if (lstAnswerObjsL[nTargetBoardIndex].name.Equals(cmpName))
            return true;

        if (lstAnswerObjsR[nTargetBoardIndex].name.Equals(cmpName))
            return true;

        return false;
    }


    #region Coroutine

    /// <summary>
    /// Shows the guide hand for as long as the scene stays Ready, then plays its out clip once and
    /// hides it when the clip's normalized time reaches 1.
    /// </summary>
    IEnumerator AniCorFrist()
    {
        WaitForEndOfFrame eofWait = new WaitForEndOfFrame();

        guidPointer.SetActive(true);

        while (sceneState == SceneState.Ready)
        {
            yield return eofWait;
        }

        Animator guideAni = guidPointer.GetComponent<Animator>();

        guideAni.Rebind();
        guideAni.Play("gm03_guide_out");

        while (true)
        {
            if (guideAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
                break;

            yield return eofWait;
        }

        guidPointer.SetActive(false);
    }

    /// <summary>
    /// Eases the wheel to fTargetAngle: each frame it moves by the remaining angle times deltaTime,
    /// so it starts fast and slows down. For sector 2 the target is 360 * 8 + 72 * 2 = 3024
    /// degrees; at 60 frames per second the first step is 3024 / 60 = 50.4 degrees, and the loop
    /// snaps to the target once it is within 0.5 degrees.
    /// </summary>
    IEnumerator AniCorRotateBoard()
    {
        WaitForEndOfFrame eofWait = new WaitForEndOfFrame();

        Transform circle = circleBoard.transform;
        float fTargetAngle = 360.0f * nRotateCount + 360.0f / nBoardAreaCount * nTargetBoardIndex;

        float fCurrentAngle = 0.0f;

        float fCurrentVelocity = 0.0f;

        bool isDec = false;
        bool isFirst = false;


        eventController.PlayAudio(0);
        eventController.PlayAudio(1);

        arrowAni.Rebind();
        arrowAni.Play("gm02_wheel_arrow_rotate");

        while (fCurrentAngle < fTargetAngle)
        {
            // fCurrentVelocity holds the remaining angle; it sets the step size and triggers the
            // two cues below.
            fCurrentVelocity = fTargetAngle - fCurrentAngle;
            fCurrentAngle += fCurrentVelocity * Time.deltaTime;

            if (fCurrentAngle >= fTargetAngle - 0.5f)
            {
                fCurrentAngle = fTargetAngle;
                // Rotation is about the negative Z axis and measured from upright, because the
                // wheel was reset to identity on the tap.
                circle.rotation = Quaternion.AngleAxis(fCurrentAngle, new Vector3(0.0f, 0.0f, -1.0f));
                break;
            }

            circle.rotation = Quaternion.AngleAxis(fCurrentAngle, new Vector3(0.0f, 0.0f, -1.0f));

            // Once fewer than 200 degrees remain, the arrow animator switches to state 1, a single
            // time.
            if (fCurrentVelocity < 200.0f && isDec == false)
            {
                isDec = true;
                arrowAni.SetInteger("state", 1);
            }

            // Once fewer than 2 degrees remain, the target sector's spoken clip plays a single
            // time, just before the wheel stops.
            if (fCurrentVelocity < 2.0f && isFirst == false)
            {
                isFirst = true;

                nTargetBoardIndex = nTargetBoardIndex >= nBoardAreaCount ? 0 : nTargetBoardIndex;
                eventController.PlayLanguageAudio(nTargetBoardIndex);
            }

            yield return eofWait;
        }

        // The answers are not tappable yet; AniCorBar moves to AnswerTime when the tray clip ends.
        sceneState = SceneState.AnswerActiveTime;

        arrowAni.Rebind();
        arrowAni.Play("gm02_wheel_arrow_stop");

        ActiveAnswer();

        StartCoroutine(AniCorBar());

    }

    /// <summary>
    /// Sets the state to Normal so no further answer taps count, plays the effect at the tapped
    /// picture, and waits until the effect's normalized time reaches 1.2 before showing the result.
    /// </summary>
    IEnumerator AniCorCorrect(GameObject obj)
    {
        WaitForEndOfFrame eofWait = new WaitForEndOfFrame();

        sceneState = SceneState.Normal;
        effectCorrect.transform.position = obj.transform.position;
        effectCorrect.SetActive(true);

        effectAni.Rebind();
        effectAni.Play("comm_effect_01");

        while (true)
        {
            if (effectAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.2f)
                break;

            yield return eofWait;
        }

        effectCorrect.SetActive(false);

        StartCoroutine(ShowCorResult());
    }

    /// <summary>
    /// Waits for the tray's in-clip to finish before the answers accept taps.
    /// </summary>
    IEnumerator AniCorBar()
    {
        WaitForEndOfFrame eofWait = new WaitForEndOfFrame();

        while (true)
        {
            if (barAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
                break;

            yield return eofWait;
        }

        sceneState = SceneState.AnswerTime;
    }

    /// <summary>
    /// After 2 seconds, hides the wheel's parent and plays the target's result animation. Sectors 1
    /// to 4 play clip 5 + sector (6 to 9) at once, while sector 0 plays clip 5 when the animation
    /// is 70% through. At 110% it restores the wheel, hides the result and starts the next round
    /// through ResetFW.
    /// </summary>
    IEnumerator ShowCorResult()
    {
        yield return new WaitForSeconds(2.0f);
        circleBoard.transform.parent.gameObject.SetActive(false);
        lstAnswerResults[nTargetBoardIndex].SetActive(true);

        WaitForEndOfFrame eofWait = new WaitForEndOfFrame();
        Animator resultAni = lstAnswerResults[nTargetBoardIndex].GetComponent<Animator>();

        if (nTargetBoardIndex != 0)
            eventController.PlayAudio(5 + nTargetBoardIndex);

        bool isFirst = false;

        while (true)
        {
            if (isFirst == false)
            {
                if (resultAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.7f)
                {
                    isFirst = true;

                    if (nTargetBoardIndex == 0)
                        eventController.PlayAudio(5);
                }
            }


            if (resultAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.1f)
                break;

            yield return eofWait;
        }

        // Rebind returns the result animator to its start so the next showing plays from the first
        // frame.
        resultAni.Rebind();

        circleBoard.transform.parent.gameObject.SetActive(true);
        lstAnswerResults[nTargetBoardIndex].SetActive(false);

        sceneState = SceneState.Ready;

        ResetFW();

        // The stamp is given after the third correct answer; the counter starts again only at a new
        // session's Init.
        if (--nGameStage == 0)
        {
            ActiveStamp();
        }

    }
    #endregion
}
