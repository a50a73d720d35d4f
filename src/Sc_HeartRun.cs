/*
 * Runs a tap-to-run scene. Tapping the baby builds up a speed value that scrolls the road scenery
 * faster and swaps the walking baby for a runner with ever more excited faces; when taps stop, the
 * speed drains away slowly. Init collects the scenery once and starts the guide hand, and ResetFW
 * starts two coroutines that run side by side: MapCorTree moves the scenery and adds up distance,
 * and IdleCor drains fTouchFactor. TouchBeganEvent raises fTouchFactor, which both coroutines
 * read. When the distance reaches fMaxRunDistance, MapCorTree switches to AnswerTime, and
 * AniCorFinish slows the run to a stop, shows the goal and confetti and calls ActiveStamp.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Sc_HeartRun : Sc_BaseFW
{
    const float fFinishTime = 200f;
    const float fMoveDistance = 0.1f;
    /// <summary>
    /// The run ends at this distance. fCurrentDistance grows by 0.005 plus fTouchFactor per scroll
    /// step, so it takes 4000 steps (at least 200 s) without taps, or about 129 steps at full
    /// speed.
    /// </summary>
    const float fMaxRunDistance = 20f;

    /// <summary>
    /// Upper clamp of fTouchFactor, reached after 20 taps of 0.0075.
    /// </summary>
    const float fMaxSpeed = 0.15f;
    /// <summary>
    /// Runner animation speed added per tap in the higher bands and removed per quiet idle round.
    /// </summary>
    const float fAniSpeedFactor = 0.01f;

    /// <summary>
    /// Wait between the scroll steps of MapCorTree.
    /// </summary>
    const float fTreeMapTime = 0.05f;
    const float fTransScaleTime = 0.005f;
    /// <summary>
    /// Each idle round waits five of these (0.5 s) for a tap, then one more (0.1 s).
    /// </summary>
    const float fIdleTime = 0.1f;

    //애니메이션
    Animator walkerAni;
    Animator runnerAni;
    Animator heartAni;
    /// <summary>
    /// The runner's children, used as faces 0 to 3 for rising speed bands.
    /// </summary>
    List<GameObject> lstFaceObj;
    GameObject goalObj;

    GameObject guidPointer;
    GameObject confettiParticle;

    List<GameObject> lstTreeL;
    List<GameObject> lstTreeR;
    /// <summary>
    /// Slots for the side scenery, read from the left trees and grass. Right-side objects use the
    /// same slots with x negated, so every side group needs at least as many children as the left
    /// tree group.
    /// </summary>
    List<Vector3> lstTreeTargetPos;
    List<Vector3> lstTreeTargetScale;

    //풀
    List<GameObject> lstGrassL;
    List<GameObject> lstGrassR;
    List<Vector3> lstGrassTargetPos;
    List<Vector3> lstGrassTargetScale;

    List<GameObject> lstFloor;
    /// <summary>
    /// One target object per floor piece; during a scroll segment each floor piece slides from its
    /// first pose to its target's pose, then snaps back.
    /// </summary>
    List<GameObject> lstFloorTarget;
    List<Vector3> lstFloorFirstPos;
    List<Vector3> lstFloorFirstScale;

    IEnumerator cor;
    IEnumerator idleCor;

    /// <summary>
    /// Tap speed, from 0 to fMaxSpeed, added both to the scroll step and to the distance step.
    /// </summary>
    float fTouchFactor;
    float fCurrentDistance;
    /// <summary>
    /// Set by a tap and cleared by IdleCor, which tells IdleCor whether a tap came during its wait.
    /// </summary>
    bool isTap;
    bool isAni;
    /// <summary>
    /// isAni blocks taps during a tap pulse and after the finish; isEnd makes the finish start only
    /// once.
    /// </summary>
    bool isEnd;

    public override void Init()
    {
        // Only the first call builds the lists and starts the guide hand; later calls only reset.
        if(lstTreeL != null && lstTreeR != null)
        {
        }
        else
        {
            lstTreeL = new List<GameObject>();
            lstTreeR = new List<GameObject>();
            lstTreeTargetPos = new List<Vector3>();
            lstTreeTargetScale = new List<Vector3>();

            lstGrassL = new List<GameObject>();
            lstGrassR = new List<GameObject>();
            lstGrassTargetPos = new List<Vector3>();
            lstGrassTargetScale = new List<Vector3>();

            lstFloor = new List<GameObject>();
            lstFloorTarget = new List<GameObject>();
            lstFloorFirstPos = new List<Vector3>();
            lstFloorFirstScale = new List<Vector3>();

            foreach (Transform item in GameObject.Find("TreeLGroup").transform)
            {
                lstTreeL.Add(item.gameObject);
                lstTreeTargetPos.Add(item.position);
                lstTreeTargetScale.Add(item.localScale);
            }

            foreach (Transform item in GameObject.Find("TreeRGroup").transform)
            {
                lstTreeR.Add(item.gameObject);
            }

            foreach (Transform item in GameObject.Find("GrassLGroup").transform)
            {
                lstGrassL.Add(item.gameObject);
                lstGrassTargetPos.Add(item.position);
                lstGrassTargetScale.Add(item.localScale);
            }

            foreach (Transform item in GameObject.Find("GrassRGroup").transform)
            {
                lstGrassR.Add(item.gameObject);
            }

            foreach (Transform item in GameObject.Find("FloorGroup").transform)
            {
                lstFloor.Add(item.gameObject);
                lstFloorFirstPos.Add(item.position);
                lstFloorFirstScale.Add(item.localScale);
            }

            foreach (Transform item in GameObject.Find("FloorTargetGroup").transform)
            {
                lstFloorTarget.Add(item.gameObject);
            }

            heartAni = GameObject.Find("Heart").GetComponent<Animator>();
            walkerAni = GameObject.Find("BabyWalk").GetComponent<Animator>();
            runnerAni = GameObject.Find("BabyRun").GetComponent<Animator>();
            
            goalObj = GameObject.Find("Goal");
            guidPointer = GameObject.Find("GuideHand");

            lstFaceObj = new List<GameObject>();
            // Faces are taken in child order, so the runner needs at least four children.
            foreach (Transform item in runnerAni.transform)
            {
                lstFaceObj.Add(item.gameObject);
            }
            // The runner stays hidden until a tap raises the speed.
            runnerAni.gameObject.SetActive(false);

            StartCoroutine(AniCorFrist());
            confettiParticle = GameObject.Find("ConfettiParticleSystem");

            vMinScreenSize = new Vector2(Screen.width * 0.1f, Screen.height * 0.1f);
            vMaxScreenSize = new Vector2(Screen.width * 0.9f, Screen.height * 0.9f);
            Sc_SceneManager.Instance.inputManager.SetScreenSize(vMinScreenSize, vMaxScreenSize);
        }

        ResetFW();
    }

    public override void ResetFW()
    {
        // A new run starts at the start line with no speed, takes taps again (also after the
        // finish and its stamp) and plays the scene's sounds (the stamp moved them to the popup's).
        sceneState = SceneState.Ready;
        isEnd = false;
        isAni = false;
        fCurrentDistance = 0f;
        fTouchFactor = 0f;
        eventController.SetSoundManager(GameObject.Find("SoundManager").GetComponent<Sc_SoundManager>());
        goalObj.SetActive(false);

        // The handles are kept so AniCorFinish can stop the scrolling and a reset during a run
        // stops the old scrolling and idle loop.
        if (cor != null)
            StopCoroutine(cor);
        cor = MapCorTree();
        StartCoroutine(cor);

        if (idleCor != null)
            StopCoroutine(idleCor);
        idleCor = IdleCor();
        StartCoroutine(idleCor);
    }

    public override void TouchBeganEvent()
    {
        switch (sceneState)
        {
            case SceneState.StickerTime:
                base.TouchBeganEvent();
                return;

            // The first tap only leaves Ready, which also lets AniCorFrist hide the guide; it adds
            // no speed.
            case SceneState.Ready:
                sceneState = SceneState.Normal;
                break;

            case SceneState.Normal:
                // Taps during the 1.1x pulse are dropped, so at most one tap counts per pulse.
                if (isAni)
                {
                    return;
                }

                dragObj = Sc_SceneManager.Instance.inputManager.OnClickObj2DByTag("Player");
                if (!dragObj)
                {
                    return;
                }

                eventController.PlayAudio(0);

                StartCoroutine(AniCorTransScale(dragObj, 1.1f));

                // Each tap adds 0.0075, less than any band's width, so a tap moves at most one
                // band up and only the previous face needs turning off. For example, the 1st
                // counted tap (0.0075) starts running, about the 6th reaches 0.045 (face 1), the
                // 12th 0.09 (face 2), the 16th 0.12 (face 3), and the 20th the 0.15 cap.
                fTouchFactor += 0.0075000003f;
                isTap = true;

                if (fTouchFactor >= 0.003f && fTouchFactor < 0.045f)
                {
                    // The switch to the runner happens only when the runner is not yet shown, and
                    // the heart changes to its run beat.
                    if (!runnerAni.gameObject.activeSelf)
                    {
                        walkerAni.gameObject.SetActive(false);
                        runnerAni.gameObject.SetActive(true);
                        lstFaceObj[0].SetActive(true);

                        runnerAni.Rebind();

                        heartAni.Rebind();
                        heartAni.Play("gm07_heartBeat_run");
                    }
                }
                else
                {
                    if (fTouchFactor >= 0.045f && fTouchFactor < 0.09f)
                    {
                        if (!lstFaceObj[1].activeSelf)
                        {
                            lstFaceObj[1].SetActive(true);
                            lstFaceObj[0].SetActive(false);
                        }
                    }
                    else if (fTouchFactor >= 0.09f && fTouchFactor < 0.120000005f)
                    {
                        if (!lstFaceObj[2].activeSelf)
                        {
                            lstFaceObj[2].SetActive(true);
                            lstFaceObj[1].SetActive(false);
                        }
                    }
                    else if (fTouchFactor >= 0.120000005f && fTouchFactor < fMaxSpeed)
                    {
                        if (!lstFaceObj[3].activeSelf)
                        {
                            lstFaceObj[3].SetActive(true);
                            lstFaceObj[2].SetActive(false);
                        }
                    }
                    // Runs for every tap at 0.045 or more, including past the cap before the
                    // clamp, so the runner keeps speeding up while fTouchFactor is held at
                    // fMaxSpeed.
                    runnerAni.speed += fAniSpeedFactor;
                }
                fTouchFactor = Mathf.Clamp(fTouchFactor, 0, fMaxSpeed);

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

    IEnumerator IdleCor()
    {
        WaitForSeconds delay = new WaitForSeconds(fIdleTime * 5);
        WaitForSeconds wait = new WaitForSeconds(fIdleTime);
        // The state is checked only between rounds, so after the finish this loop stops after its
        // next round without a tap.
        while (sceneState != SceneState.AnswerTime)
        {
            while (true)
            {
                // A tap during the 0.5 s wait restarts it, so speed drains only after half a
                // second without taps.
                isTap = false;
                yield return delay;

                if (isTap)
                    continue;

                isTap = false;
                // Each quiet round removes 0.0015, a fifth of a tap; dropping from the 0.15 cap to
                // the 0.003 walk threshold takes 98 quiet rounds, at least about 59 s.
                fTouchFactor -= 0.0015f;
                fTouchFactor = Mathf.Clamp(fTouchFactor, 0, fMaxSpeed);

                // At 0.003 or less the baby goes back to walking and the runner's and the heart's
                // animation speeds reset to 1.
                if (fTouchFactor <= 0.003f)
                {
                    if (!walkerAni.gameObject.activeSelf)
                    {
                        walkerAni.gameObject.SetActive(true);
                        lstFaceObj[0].SetActive(false);
                        runnerAni.gameObject.SetActive(false);

                        runnerAni.speed = 1f;
                        heartAni.Rebind();
                        heartAni.Play("gm07_heartBeat_walk");
                        heartAni.speed = 1f;
                    }
                }
                else
                {
                    // The falling bands mirror those in TouchBeganEvent with the bounds on the
                    // other side, and each round drops at most one band, so only the next face up
                    // needs turning off.
                    if (fTouchFactor > 0.003f && fTouchFactor <= 0.045f)
                    {
                        if (lstFaceObj[1].activeSelf)
                        {
                            lstFaceObj[0].SetActive(true);
                            lstFaceObj[1].SetActive(false);
                        }
                    }
                    else if (fTouchFactor > 0.045f && fTouchFactor <= 0.09f)
                    {
                        if (lstFaceObj[2].activeSelf)
                        {
                            lstFaceObj[1].SetActive(true);
                            lstFaceObj[2].SetActive(false);
                        }
                    }
                    else if (fTouchFactor > 0.09f && fTouchFactor <= 0.120000005f)
                    {
                        if (lstFaceObj[3].activeSelf)
                        {
                            lstFaceObj[2].SetActive(true);
                            lstFaceObj[3].SetActive(false);
                        }
                    }
                    // Slows the runner on each idle round above the walk threshold, never below
                    // the walk's 1, and makes the heartbeat match.
                    runnerAni.speed = Mathf.Max(runnerAni.speed - fAniSpeedFactor, 1f);
                    heartAni.speed = runnerAni.speed;
                }

                // If a tap came during the short wait, the round restarts at the 0.5 s wait;
                // otherwise the outer loop checks the state and starts a new round.
                yield return wait;

                if (isTap)
                    continue;

                break;
            }
        }
    }

    /// <summary>
    /// Scrolls the roadside in segments: each segment runs fT from 0 to 1 and moves every side
    /// object one slot along, while the floor pieces slide toward their targets.
    /// </summary>
    IEnumerator MapCorTree()
    {
        float fT = 0f;
        // Base fT step per scroll step; with no taps a segment takes about 67 steps, and at the
        // cap (0.165 per step) about 7.
        float fBaseFactor = 0.015000001f;

        int nextIndex = 0;

        int nSideCount = lstTreeTargetPos.Count;
        int nCenterCount = lstFloor.Count;

        while (true)
        {
            while (fT < 1f)
            {
                for (int i = 0; i < nSideCount; i++)
                {
                    // Object i moves from slot prev to slot next. For example, with 4 slots and
                    // nextIndex 0, objects 0 to 2 go from slots 0 to 2 into slots 1 to 3, and
                    // object 3 gets next 0 and prev 3.
                    int next = (nextIndex + i + 1) % nSideCount;
                    int prev = (next == 0) ? nSideCount - 1 : next - 1;

                    lstTreeL[i].transform.position = Vector3.Lerp(lstTreeTargetPos[prev], lstTreeTargetPos[next], fT);
                    lstTreeL[i].transform.localScale = Vector3.Lerp(lstTreeTargetScale[prev], lstTreeTargetScale[next], fT);

                    Vector3 treePrev = new Vector3(-lstTreeTargetPos[prev].x, lstTreeTargetPos[prev].y, lstTreeTargetPos[prev].z);
                    Vector3 treeNext = new Vector3(-lstTreeTargetPos[next].x, lstTreeTargetPos[next].y, lstTreeTargetPos[next].z);
                    lstTreeR[i].transform.position = Vector3.Lerp(treePrev, treeNext, fT);
                    lstTreeR[i].transform.localScale = Vector3.Lerp(lstTreeTargetScale[prev], lstTreeTargetScale[next], fT);

                    lstGrassL[i].transform.position = Vector3.Lerp(lstGrassTargetPos[prev], lstGrassTargetPos[next], fT);
                    lstGrassL[i].transform.localScale = Vector3.Lerp(lstGrassTargetScale[prev], lstGrassTargetScale[next], fT);

                    Vector3 grassPrev = new Vector3(-lstGrassTargetPos[prev].x, lstGrassTargetPos[prev].y, lstGrassTargetPos[prev].z);
                    Vector3 grassNext = new Vector3(-lstGrassTargetPos[next].x, lstGrassTargetPos[next].y, lstGrassTargetPos[next].z);
                    lstGrassR[i].transform.position = Vector3.Lerp(grassPrev, grassNext, fT);
                    lstGrassR[i].transform.localScale = Vector3.Lerp(lstGrassTargetScale[prev], lstGrassTargetScale[next], fT);
                }

                for (int i = 0; i < nCenterCount; i++)
                {
                    Transform tempTrans = lstFloor[i].transform;
                    tempTrans.position = Vector3.Lerp(lstFloorFirstPos[i], lstFloorTarget[i].transform.position, fT);
                    tempTrans.localScale = Vector3.Lerp(lstFloorFirstScale[i], lstFloorTarget[i].transform.localScale, fT);
                }

                fT += fBaseFactor + fTouchFactor;

                // The object whose next slot wrapped to 0 (index n-1-nextIndex, object 3 in the
                // example) is put straight at slot 0 on every step instead of sliding back across
                // the road.
                lstTreeL[nSideCount - 1 - nextIndex].transform.position = lstTreeTargetPos[0];
                lstTreeL[nSideCount - 1 - nextIndex].transform.localScale = lstTreeTargetScale[0];

                Vector3 treePosFirst = new Vector3(-lstTreeTargetPos[0].x, lstTreeTargetPos[0].y, lstTreeTargetPos[0].z);
                lstTreeR[nSideCount - 1 - nextIndex].transform.position = treePosFirst;
                lstTreeR[nSideCount - 1 - nextIndex].transform.localScale = lstTreeTargetScale[0];

                lstGrassL[nSideCount - 1 - nextIndex].transform.position = lstGrassTargetPos[0];
                lstGrassL[nSideCount - 1 - nextIndex].transform.localScale = lstGrassTargetScale[0];

                Vector3 grassPosFirst = new Vector3(-lstGrassTargetPos[0].x, lstGrassTargetPos[0].y, lstGrassTargetPos[0].z);
                lstGrassR[nSideCount - 1 - nextIndex].transform.position = grassPosFirst;
                lstGrassR[nSideCount - 1 - nextIndex].transform.localScale = lstGrassTargetScale[0];

                // Distance grows on every step from ResetFW on, even before the first tap, by
                // 0.005 plus the tap speed.
                fCurrentDistance += 0.0050000004f + fTouchFactor;

                yield return new WaitForSeconds(fTreeMapTime);
            }

            fT = 0f;
            // The next segment shifts every object's slot by one.
            nextIndex = (nextIndex + 1) % nSideCount;

            // Floor pieces jump back to their first pose so the next segment repeats the same
            // slide.
            for (int i = 0; i < nCenterCount; i++)
            {
                lstFloor[i].transform.position = lstFloorFirstPos[i];
                lstFloor[i].transform.localScale = lstFloorFirstScale[i];
            }

            // Checked only at the end of a segment; isEnd keeps AniCorFinish from starting twice
            // while the loop keeps scrolling, and AnswerTime stops taps from counting.
            if(!isEnd && fCurrentDistance >= fMaxRunDistance)
            {
                isEnd = true;
                sceneState = SceneState.AnswerTime;
                StartCoroutine(AniCorFinish());
            }
        }
    }

    /// <summary>
    /// Shows the guide hand until the first tap leaves Ready, then plays its out animation and
    /// hides it.
    /// </summary>
    IEnumerator AniCorFrist()
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();

        guidPointer.SetActive(true);

        while (sceneState == SceneState.Ready)
        {
            yield return wait;
        }

        Animator guideAni = guidPointer.GetComponent<Animator>();
        guideAni.Rebind();
        guideAni.Play("gm03_guide_out");

        while (true)
        {
            if (guideAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
            {
                break;
            }

            yield return wait;
        }

        guidPointer.SetActive(false);
    }

    IEnumerator AniCorFinish()
    {
        // Left set until the next reset, so no more taps are accepted after the finish.
        isAni = true;
        WaitForSeconds wait = new WaitForSeconds(0.5f);

        while (true)
        {
            // Removes 0.03 every 0.5 s while the scrolling continues, so from the 0.15 cap the run
            // slows over about five rounds.
            fTouchFactor -= 0.03f;

            if (fTouchFactor <= 0)
            {
                if (cor != null)
                    StopCoroutine(cor);
                // The scrolling stops for good here; only ResetFW starts it again.
                cor = null;

                runnerAni.gameObject.SetActive(false);
                walkerAni.gameObject.SetActive(true);

                walkerAni.speed = 1f;
                walkerAni.Rebind();
                walkerAni.Play("gm07_fin");

                heartAni.Rebind();
                heartAni.Play("gm07_heartBeat_walk");
                heartAni.speed = 1f;

                goalObj.SetActive(true);
                break;
            }

            yield return wait;
        }


        // The sound index is 1 plus the language value from the scene manager.
        eventController.PlayAudio(1 + Sc_SceneManager.Instance.GetLanguage());
        confettiParticle.SetActive(true);
        confettiParticle.GetComponent<ParticleSystem>().Play();
        // The stamp follows the confetti after three seconds.
        yield return new WaitForSeconds(3f);
        ActiveStamp();
    }

    IEnumerator AniCorTransScale(GameObject obj, float scaleFactor)
    {
        // Held for the whole pulse, so TouchBeganEvent ignores taps until the piece is back at its
        // starting scale.
        isAni = true;

        WaitForSeconds wait = new WaitForSeconds(fTransScaleTime);

        Transform tempTrans = obj.transform;
        // The starting scale is captured once and both halves aim at multiples of it, first 1.1x
        // and then 1x, so the pulse ends where it began; each half takes about 11 steps of at
        // least one frame each.
        Vector3 targetScale = tempTrans.localScale;

        float fT = 0f;

        while (fT <= 1f)
        {
            tempTrans.localScale = Vector3.Slerp(tempTrans.localScale, targetScale * scaleFactor, fT);

            fT += 0.1f;
            yield return wait;
        }

        fT = 0f;
        scaleFactor = 1f;

        while (fT <= 1f)
        {
            tempTrans.localScale = Vector3.Slerp(tempTrans.localScale, targetScale * scaleFactor, fT);

            fT += 0.1f;
            yield return wait;
        }

        isAni = false;
    }
}
