/*
 * A drag-and-tap digestion scene: the player drags the first food into the mouth, then taps four
 * times while the food moves on through the organs, and a popup and stamp close the round. Init
 * builds the shared tables once, and ResetFW starts each round with the guide intro. The scene
 * state moves from Ready to Normal (dragging allowed) to Sub (tapping). Two flags link the touch
 * handlers to the coroutines: isAniDrop blocks grabs while something is moving, and isTap passes
 * each tap to the stage coroutine waiting for it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Sc_DigestionProcess : Sc_BaseFW
{
    /// <summary>
    /// Three food stages, Food0 to Food2, in the order they appear; only one is active at a time.
    /// </summary>
    private List<GameObject> lstFoods;
    private GameObject popObj;
    private GameObject guideObj;

    /// <summary>
    /// Transform of an empty object holding Food0's starting pose; a dropped food slides back here,
    /// and each round starts from it.
    /// </summary>
    private Transform turnBackTrans;
    /// <summary>
    /// Animators keyed by object name. The "Food0" to "Food2" keys are the found objects' names, so
    /// renaming them breaks later lookups.
    /// </summary>
    private Dictionary<string, Animator> diAni;

    /// <summary>
    /// True while the intro's first second or a slide runs. Touches in Ready and Normal are ignored
    /// then.
    /// </summary>
    private bool isAniDrop = false;
    /// <summary>
    /// Tap handshake. Stage coroutines set it false and wait; a Sub-state tap on a WayPoint object
    /// sets it true and releases them. While it is true, further taps are ignored.
    /// </summary>
    private bool isTap = false;

    public Sc_DigestionProcess()
    {}

    public override void Init()
    {
        // diAni is null only before the first setup. Later calls just reset, and rebuilding would
        // throw on the duplicate dictionary keys.
        if (diAni != null)
        {
            ResetFW();
            return;
        }

        List<string> lstTag = new List<string> { "WayPoint" };
        diAni = new Dictionary<string, Animator>();
        lstFoods = new List<GameObject>();

        // Each food is found before it is hidden, because Find skips inactive objects. Food1 and
        // Food2 are hidden right after their lookup.
        for (int i = 0; i < 3; i++)
        {
            lstFoods.Add(GameObject.Find("Food" + i.ToString()));
            diAni.Add(lstFoods[i].name, lstFoods[i].GetComponent<Animator>());

            if (i >= 1)
                lstFoods[i].SetActive(false);
        }

        diAni.Add("Mouth", GameObject.Find("Mouth").GetComponent<Animator>());
        diAni.Add("Eso", GameObject.Find("Eso").GetComponent<Animator>());
        diAni.Add("Liver", GameObject.Find("Liver").GetComponent<Animator>());
        diAni.Add("Sto", GameObject.Find("Sto").GetComponent<Animator>());
        diAni.Add("IntS", GameObject.Find("IntS").GetComponent<Animator>());
        diAni.Add("IntL", GameObject.Find("IntL").GetComponent<Animator>());

        // Only the mouth collider starts enabled. The stage coroutines hand it on to the
        // esophagus, stomach and large intestine, one stage at a time.
        diAni["Mouth"].gameObject.GetComponent<Collider2D>().enabled = true;
        diAni["Eso"].gameObject.GetComponent<Collider2D>().enabled = false;
        diAni["Sto"].gameObject.GetComponent<Collider2D>().enabled = false;
        diAni["IntL"].gameObject.GetComponent<Collider2D>().enabled = false;

        // Collision reporting sits on Food0 and reacts only to WayPoint-tagged objects, such as
        // the mouth target for the drop.
        collisionDetect = lstFoods[0].GetComponent<Sc_CollisionDetect>();
        collisionDetect.SetTagList(lstTag);
        collisionDetect.enabled = false;

        turnBackTrans = new GameObject().transform;
        turnBackTrans.position = lstFoods[0].transform.position;
        turnBackTrans.rotation = lstFoods[0].transform.rotation;
        turnBackTrans.localScale = lstFoods[0].transform.localScale;

        popObj = GameObject.Find("Pop");
        popObj.SetActive(false);

        // Kept, as the guide is hidden at the end of each intro and Find sees active objects only.
        guideObj = GameObject.Find("Guide");

        // Touch input is clamped to the middle 80% of the screen; on 1920x1080 that is (192,108)
        // to (1728,972).
        vMinScreenSize = new Vector2(Screen.width * 0.1f, Screen.height * 0.1f);
        vMaxScreenSize = new Vector2(Screen.width * 0.9f, Screen.height * 0.9f);

        Sc_SceneManager.Instance.inputManager.SetScreenSize(vMinScreenSize, vMaxScreenSize);

        ResetFW();
    }

    public override void ResetFW()
    {
        isTap = false;
        sceneState = SceneState.Ready;

        // A new round has nothing held, the first food back at its start, the last food and the
        // pop hidden, the mouth taking taps and the scene's sounds (the stamp moved them to the
        // popup's).
        dragObj = null;
        lstFoods[0].SetActive(true);
        lstFoods[0].transform.position = turnBackTrans.position;
        lstFoods[2].SetActive(false);
        diAni["Mouth"].gameObject.GetComponent<Collider2D>().enabled = true;
        popObj.SetActive(false);
        eventController.SetSoundManager(GameObject.Find("SoundManager").GetComponent<Sc_SoundManager>());

        // 스프라이트 까지 랜덤으로
        lstFoods[0].transform.Find("gm08_food_sprite").GetComponent<SpriteRenderer>().sprite =
            GameObject.Find("SpriteGroup").transform.GetChild(Random.Range(0, 3)).GetComponent<SpriteRenderer>().sprite;

        StartCoroutine(AniCorFirst());
    }

    public override void TouchBeganEvent()
    {
        switch (sceneState)
        {
            case SceneState.StickerTime:
                base.TouchBeganEvent();
                break;
            // The first accepted touch in Ready only moves the state to Normal. That also cuts the
            // guide loop short, and the drag itself needs a new touch.
            case SceneState.Ready:
                if (isAniDrop)
                    return;

                sceneState = SceneState.Normal;
                break;
            case SceneState.Normal:
                if (isAniDrop)
                    return;

                dragObj = Sc_SceneManager.Instance.inputManager.OnClickObj2DByTag("Player");

                // Stale enter and stay flags are cleared before a new grab, so an old hit can't
                // count as a drop.
                collisionDetect.SetEnterState(false);
                collisionDetect.SetStayState(false);

                if (!dragObj)
                    return;

                eventController.PlayAudio(0);
                diAni["Food0"].Play("gm08_food_stop");
                break;
            // Taps register only while a stage coroutine waits with isTap false; otherwise this
            // case does nothing.
            case SceneState.Sub:
                if (isTap)
                    return;

                dragObj = Sc_SceneManager.Instance.inputManager.OnClickObj2DByTag("WayPoint");
                if (dragObj)
                {
                    isTap = true;
                }
                break;
        }
    }

    public override void TouchMovedEvent()
    {
        switch (sceneState)
        {
            case SceneState.Normal:
                {
                    if (!dragObj)
                        return;

                    Sc_SceneManager.Instance.inputManager.EventDragMove(ref dragObj);

                    // Flags are cleared right away so one hit starts the stage coroutine only
                    // once. Switching to Sub then stops later moves and releases from reaching the
                    // Normal branches.
                    if (collisionDetect.IsCollision())
                    {
                        collisionDetect.SetEnterState(false);
                        collisionDetect.SetStayState(false);

                        StartCoroutine(AniCorToggle(collisionDetect.CollisionObj().transform.position));
                        diAni["Food0"].Play("gm08_food_in");
                        sceneState = SceneState.Sub;
        
                        StartCoroutine(AniCorStage01());
                    }
                }
                break;
        }
    }

    public override void TouchEndedEvent()
    {
        switch (sceneState)
        {
            case SceneState.Normal:
                {
                    if (!dragObj)
                        return;

                    // A release before reaching the mouth slides the food back to its start pose.
                    StartCoroutine(AniCorToggle(turnBackTrans.position));
                    diAni["Food0"].Play("gm08_food_idle");
                }
                break;
        }
    }

    public override void TouchCancleEvent()
    {
    }

    public override void TouchStayEvent()
    {
    }

    #region 코루틴 모음
    private IEnumerator AniCorFirst()
    {
        guideObj.SetActive(true);
        Vector3 firstPos = guideObj.transform.position;
        Vector3 targetPos = diAni["Mouth"].gameObject.transform.position;
        targetPos = new Vector3(targetPos.x + 0.2f, targetPos.y - 0.25f, targetPos.z);
        WaitForEndOfFrame wait = new WaitForEndOfFrame();

        eventController.PlayLanguageAudio(0);
        // For the first second, touches are ignored, so the state can't leave Ready yet.
        isAniDrop = true;
        yield return new WaitForSeconds(1f);
        isAniDrop = false;

        Animator guideAni = guideObj.GetComponent<Animator>();

        // 반복
        bool isExit = false;
        for (int i = 0; i < 4; i++)
        {
            float fT = 0f;
            while (fT <= 1f)
            {
                // Each frame lerps from the current position by a fraction that grows with elapsed
                // time, so the guide eases in and arrives before fT passes 1 (about a second).
                guideObj.transform.position = Vector3.Lerp(guideObj.transform.position, targetPos, fT);
                fT += Time.deltaTime;

                // Any touch that moves the state off Ready ends the sweeps at once, without
                // resetting the guide to its first position.
                if (sceneState != SceneState.Ready)
                {
                    isExit = true;
                    break;
                }

                yield return wait;
            }

            if (isExit)
                break;

            guideObj.transform.position = firstPos;
        }

        guideAni.Rebind();
        guideAni.Play("gm03_guide_out");
        // Waits until 70% of the out animation has played, then hides the guide.
        while (true)
        {
            if (guideAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.7f)
                break;

            yield return wait;
        }
        guideObj.SetActive(false);

        // A guide loop that ran all four sweeps with no touch leaves the state in Ready; it moves
        // on to Normal here. A touch has already moved it on, maybe past Normal.
        if (sceneState == SceneState.Ready)
            sceneState = SceneState.Normal;
    }

    private IEnumerator AniCorToggle(Vector3 pos)
    {
        isAniDrop = true;
        float fT = 0;
        // The transform is captured at the start, so a later change of dragObj doesn't redirect
        // the slide.
        Transform tempTrans = dragObj.transform;
        WaitForSeconds wait = new WaitForSeconds(0.01f);

        // fT grows by 0.1 every 0.01 s, so the slide takes about ten steps. Each step slerps from
        // the current position, and the last step, with fT near 1, lands at or near pos.
        while (fT < 1)
        {
            fT += 0.1f;
            tempTrans.position = Vector3.Slerp(tempTrans.position, pos, fT);
            yield return wait;
        }

        isAniDrop = false;
    }

    private IEnumerator AniCorStage01()
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();

        // isTap starts true so taps are ignored while the mouth animation and the food swap play.
        isTap = true;
        diAni["Mouth"].Rebind();
        diAni["Mouth"].Play("gm08_mouth_on");

        isAniDrop = true;
        yield return new WaitForSeconds(1f);
        lstFoods[0].SetActive(false);
        lstFoods[1].SetActive(true);

        // 애니메이션 완료 시점
        while (true)
        {
            // A normalizedTime of 1 means one full pass of Food1's current state. Rebind before
            // each Play restarts the animator so the count starts again from zero.
            if (diAni["Food1"].GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
                break;

            yield return wait;
        }

        // First tap of the round.
        isTap = false;
        while (!isTap)
            yield return wait;

        // The collider handoff from mouth to esophagus happens before the esophagus animation
        // plays.
        diAni["Mouth"].gameObject.GetComponent<Collider2D>().enabled = false;
        diAni["Eso"].gameObject.GetComponent<Collider2D>().enabled = true;

        diAni["Food1"].Rebind();
        diAni["Food1"].Play("gm08_food01_tap");
        diAni["Eso"].Rebind();
        diAni["Eso"].Play("gm08_eso_on");

        // 애니메이션 완료 시점
        while (true)
        {
            if (diAni["Eso"].GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
                break;

            yield return wait;
        }

        diAni["Food1"].Rebind();
        diAni["Food1"].Play("gm08_food01_move");

        // The liver animation starts once, when the food's move is 30% done. The step ends at 80%
        // and waits for the second tap.
        bool isLiver = false;
        while (true)
        {
            if (!isLiver)
                if (diAni["Food1"].GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.3f)
                {
                    isLiver = true;

                    diAni["Liver"].Rebind();
                    diAni["Liver"].Play("gm08_liver_on");
                }

            if (diAni["Food1"].GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.8f)
                break;

            yield return wait;
        }

        isTap = false;

        while (!isTap)
            yield return wait;

        diAni["Food1"].Rebind();
        diAni["Food1"].Play("gm08_food01_tap02");

        // 애니메이션 완료 시점
        while (true)
        {
            if (diAni["Food1"].GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
                break;

            yield return wait;
        }

        StartCoroutine(AniCorStage02());
    }

    private IEnumerator AniCorStage02()
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();

        // isTap is set true again so taps are ignored until the stomach stage is ready.
        isTap = true;
        diAni["Food1"].Rebind();
        diAni["Food1"].Play("gm08_food01_move02");

        // 애니메이션 완료 시점
        while (true)
        {
            if (diAni["Food1"].GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
                break;

            yield return wait;
        }
        lstFoods[1].SetActive(false);
        lstFoods[2].SetActive(true);

        // Food1 is swapped for Food2, and the tappable collider moves from the esophagus to the
        // stomach.
        diAni["Eso"].gameObject.GetComponent<Collider2D>().enabled = false;
        diAni["Sto"].gameObject.GetComponent<Collider2D>().enabled = true;
        
        diAni["Sto"].Rebind();
        diAni["Sto"].Play("gm08_sto_on");

        // 애니메이션 완료 시점
        while (true)
        {
            if (diAni["Sto"].GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
                break;

            yield return wait;
        }
        diAni["Sto"].Rebind();
        diAni["Sto"].Play("gm08_sto_idle");

        // 애니메이션 완료 시점
        while (true)
        {
            // Values above 1 count repeats, so 3 waits for three passes of the stomach idle.
            if (diAni["Sto"].GetCurrentAnimatorStateInfo(0).normalizedTime >= 3f)
                break;

            yield return wait;
        }

        isTap = false;
        while (!isTap)
            yield return wait;

        diAni["Food2"].Rebind();
        diAni["Food2"].Play("gm08_food02_tap");

        // 애니메이션 완료 시점
        while (true)
        {
            if (diAni["Food2"].GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
                break;

            yield return wait;
        }

        diAni["IntS"].Rebind();
        diAni["IntS"].Play("gm08_intS_on");
        diAni["IntL"].Rebind();
        diAni["IntL"].Play("gm08_intL_on");
        diAni["Food2"].Rebind();
        diAni["Food2"].Play("gm08_food02_move");

        // 애니메이션 완료 시점
        while (true)
        {
            if (diAni["Food2"].GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
                break;

            yield return wait;
        }

        isTap = false;
        diAni["Food2"].Rebind();
        diAni["Food2"].Play("gm08_food02_idle02");

        // The large intestine takes over as the last tappable part for the fourth and final tap.
        diAni["Sto"].gameObject.GetComponent<Collider2D>().enabled = false;
        diAni["IntL"].gameObject.GetComponent<Collider2D>().enabled = true;
        isTap = false;
        while (!isTap)
            yield return wait;

        diAni["IntL"].gameObject.GetComponent<Collider2D>().enabled = false;
        diAni["Food2"].Rebind();
        diAni["Food2"].Play("gm08_food02_tap02");

        // The popup appears as the last tap animation starts; the stamp follows a second after it
        // ends.
        popObj.SetActive(true);

        // 애니메이션 완료 시점
        while (true)
        {
            if (diAni["Food2"].GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
                break;

            yield return wait;
        }

        yield return new WaitForSeconds(1f);

        ActiveStamp();
    }
    #endregion
}
