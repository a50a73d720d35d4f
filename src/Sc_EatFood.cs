/*
 * Runs a feed-the-baby round. After an intro, the player drags five food pieces into a mouth; each
 * eaten piece shrinks away and the mouth gets dirtier. Once all are eaten, germs appear one by one
 * and are tapped away, then an ending animation plays and the stamp appears. Init builds the
 * object lists once, and ResetFW restores them and starts the intro, whose end sets sceneState to
 * Normal. The touch handlers read sceneState to choose between dragging food (Normal) and tapping
 * germs (AnswerTime). The coroutines share two flags: isAniDrop blocks new touches while a piece
 * slides back or scales, and isAni makes drops bounce while the mouth is still chewing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Sc_EatFood : Sc_BaseFW
{
    /// <summary>
    /// Wait between the ten steps of the slide back in AniCorToggle; each wait lasts at least one
    /// frame.
    /// </summary>
    const float fToggleAniTime = 0.01f;
    /// <summary>
    /// Wait between the steps of AniCorTransScale, which takes about eleven steps from fT 0 to 1.
    /// </summary>
    const float fTransScaleTime = 0.05f;
    const float fSpawnTime = 0.5f;

    const float fEnemyIdleTimeRate = 0.05f;
    const float fEnemyIdleFactor = 0.01f;
    const int nIdleRate = 10;

    /// <summary>
    /// Food pieces by index; the FirstPos and FirstScale lists use the same indexes and hold what
    /// ResetFW restores.
    /// </summary>
    List<GameObject> lstFood;
    List<GameObject> lstEnemy;
    List<Vector3> lstFoodFirstPos;
    List<Vector3> lstFoodFirstScale;
    /// <summary>
    /// Enemies are the children of EnemyGroup, each with its collider on its first child; ResetFW
    /// re-enables those colliders and AniCorDeadEnemy treats the tapped object's parent as the
    /// enemy.
    /// </summary>
    List<Vector3> lstEnemyFirstScale;
    GameObject deadEffect;

    //애니메이션 종류
    GameObject babyObj;
    GameObject mouthObj;
    GameObject transitionObj;

    /// <summary>
    /// Scratch transform holding the pose the dragged piece had when picked up, so a missed or
    /// refused drop can slide it back there.
    /// </summary>
    Transform turnBackTrans;

    /// <summary>
    /// Handle of the running slide back, kept so an accepted drop can stop it before the piece
    /// shrinks.
    /// </summary>
    IEnumerator toggleCor;

    //애니메이터
    Animator dragAni;
    Animator babyAni;
    Animator mouthAni;

    /// <summary>
    /// Pieces left to eat and germs left to tap; each count reaching zero moves the round on.
    /// </summary>
    int nFoodCount;
    int nEnemyCount;

    /// <summary>
    /// isAniDrop is set while a piece slides back or any AniCorTransScale runs, and TouchBeganEvent
    /// ignores touches while it is set; isAni is set while AniCorEnd waits for the mouth animation.
    /// </summary>
    bool isAniDrop;
    bool isAni;

    public override void Init()
    {
        // The lists survive between rounds, so only the first call looks up the scene objects;
        // later calls go straight to ResetFW.
        if (lstFood != null && lstEnemy != null && collisionDetect != null)
        {
        }
        else
        {
            // Passes the middle 80% of the screen to the input manager, e.g. x from 192 to 1728 on
            // a 1920-pixel-wide screen.
            vMinScreenSize = new Vector2(Screen.width * 0.1f, Screen.height * 0.1f);
            vMaxScreenSize = new Vector2(Screen.width * 0.9f, Screen.height * 0.9f);
            Sc_SceneManager.Instance.inputManager.SetScreenSize(vMinScreenSize, vMaxScreenSize);

            turnBackTrans = new GameObject().transform;

            nFoodCount = 5;
            lstFood = new List<GameObject>();
            lstFoodFirstPos = new List<Vector3>();
            lstFoodFirstScale = new List<Vector3>();

            Transform tempTrans = GameObject.Find("FoodSpriteGroup").transform;
            // Expects objects gm06_food_0 to gm06_food_4, and a FoodSpriteGroup with one child per
            // piece, each holding at least two sprite children.
            for (int i = 0; i < nFoodCount; i++)
            {
                var obj = GameObject.Find("gm06_food_" + i);
                lstFood.Add(obj);
                lstFoodFirstPos.Add(obj.transform.position);
                lstFoodFirstScale.Add(obj.transform.localScale);
                // Random.Range with int bounds excludes the upper bound, so each piece gets the
                // sprite of child 0 or child 1 at random.
                lstFood[i].GetComponent<SpriteRenderer>().sprite = tempTrans.GetChild(i).GetChild(Random.Range(0, 2)).GetComponent<SpriteRenderer>().sprite;
            }

            Transform enemySpriteGroup = GameObject.Find("EnemyGroup").transform;
            lstEnemy = new List<GameObject>();
            lstEnemyFirstScale = new List<Vector3>();

            foreach (Transform item in enemySpriteGroup)
            {
                lstEnemy.Add(item.gameObject);
                lstEnemyFirstScale.Add(item.localScale);
            }
            nEnemyCount = lstEnemy.Count;

            babyObj = GameObject.Find("Baby");
            babyAni = babyObj.GetComponent<Animator>();

            mouthObj = GameObject.Find("Mouth");
            // The mouth's collision detector judges every drop; it is given a tag list holding
            // only Piece.
            collisionDetect = mouthObj.GetComponent<Sc_CollisionDetect>();
            mouthAni = mouthObj.GetComponent<Animator>();

            List<string> lstCollisionTag = new List<string>() { "Piece" };
            collisionDetect.SetTagList(lstCollisionTag);

            // Kept inactive as a template; AniCorDeadEnemy clones it for each tapped germ.
            deadEffect = GameObject.Find("DeadEffect");
            deadEffect.SetActive(false);

            transitionObj = GameObject.Find("Transition");
        }

        ResetFW();
    }

    public override void ResetFW()
    {
        // A new round starts with every piece whole in its place and animated, the germs at their
        // first size and hittable, the mouth taking food and the scene's sounds (the stamp moved
        // them to the popup's).
        nFoodCount = lstFood.Count;
        nEnemyCount = lstEnemy.Count;
        for (int i = 0; i < lstFood.Count; i++)
        {
            lstFood[i].transform.position = lstFoodFirstPos[i];
            lstFood[i].transform.localScale = lstFoodFirstScale[i];
            lstFood[i].GetComponent<Animator>().enabled = true;
        }
        for (int i = 0; i < lstEnemy.Count; i++)
        {
            lstEnemy[i].transform.localScale = lstEnemyFirstScale[i];
            lstEnemy[i].transform.GetChild(0).GetComponent<Collider2D>().enabled = true;
        }
        mouthObj.GetComponent<Collider2D>().enabled = true;
        eventController.SetSoundManager(GameObject.Find("SoundManager").GetComponent<Sc_SoundManager>());

        // The intro ends by setting sceneState to Normal, and only then can pieces be dragged.
        StartCoroutine(AniCorFirst());
    }

    public override void TouchBeganEvent()
    {
        if(sceneState == SceneState.StickerTime)
        {
            base.TouchBeganEvent();
            return;
        }
        if(sceneState == SceneState.Ready)
        {
            return;
        }
        // A piece sliding back or scaling blocks new picks, so turnBackTrans and dragObj are not
        // overwritten mid-animation.
        if (isAniDrop)
        {
            return;
        }

        dragObj = Sc_SceneManager.Instance.inputManager.OnClickObj2DByTag("Piece");
        if (!dragObj)
        {
            return;
        }

        switch (sceneState)
        {
            case SceneState.Normal:
                dragState = DragState.Drag;
                // Saves the pick-up pose before the drag moves the piece, as the return target for
                // a bounced drop.
                turnBackTrans.position = dragObj.transform.position;
                turnBackTrans.rotation = dragObj.transform.rotation;
                turnBackTrans.localScale = dragObj.transform.localScale;

                dragAni = dragObj.GetComponent<Animator>();
                // Animator.name is the GameObject's name, so this plays the piece's own <name>_out
                // state.
                dragAni.Play(dragAni.name + "_out");

                eventController.PlayAudio(3);
                break;

            case SceneState.AnswerTime:
                // In AnswerTime the touched object is a germ's collider child, and the coroutine
                // works up to its parent. Clearing dragObj keeps the move and end handlers from
                // treating the tap as a drag, and the last germ starts the result sequence.
                StartCoroutine(AniCorDeadEnemy(dragObj));

                nEnemyCount--;

                dragObj = null;
                if (nEnemyCount == 0)
                {
                    StartCoroutine(AniCorShowResult());
                }
                break;
        }
    }

    public override void TouchMovedEvent()
    {
        if (!dragObj)
        {
            return;
        }

        if (dragState != DragState.Drag)
        {
            return;
        }

        Sc_SceneManager.Instance.inputManager.EventDragMove(ref dragObj);

        // Once the piece has left the mouth, the detector's flags are cleared so a later drop
        // elsewhere is not counted as a hit.
        if (collisionDetect.IsOut())
        {
            collisionDetect.SetStayState(false);
            collisionDetect.SetEnterState(false);
            collisionDetect.SetOutState(false);
        }
    }

    public override void TouchEndedEvent()
    {
        // Cleared first so that a running AniCorToggle can move the piece's position again.
        dragState = DragState.None;
        if (sceneState != SceneState.Normal)
        {
            return;
        }
        if (!dragObj)
        {
            return;
        }

        if (collisionDetect.IsCollision())
        {
            collisionDetect.SetStayState(false);
            collisionDetect.SetEnterState(false);

            // The mouth is still playing its last eat animation (AniCorEnd is running), so the
            // piece is refused and slides back as on a miss.
            if (isAni)
            {
                isAniDrop = false;
                eventController.PlayAudio(0);

                toggleCor = AniCorToggle(turnBackTrans.position, turnBackTrans.rotation, turnBackTrans.localScale);
                StartCoroutine(toggleCor);
                dragAni.Play(dragObj.name + "_idle");
            }
            else
            {
                // Stops a slide back that may still be turning the piece, so it cannot fight the
                // shrink.
                if (toggleCor != null)
                    StopCoroutine(toggleCor);

                isAniDrop = false;
                eventController.PlayAudio(5);

                // A scale factor of 0 shrinks the piece to nothing; in Normal this also disables
                // its Animator, which ResetFW turns back on.
                StartCoroutine(AniCorTransScale(dragObj, 0));
                nFoodCount--;

                dragObj = null;

                eventController.PlayRandomAudio(1, 2);

                mouthAni.Rebind();
                // With five pieces, the mouth plays eat, eat, dirt01, dirt02 and dirt03 as the
                // count drops from 4 to 0.
                switch (nFoodCount)
                {
                    case 3:
                    case 4:
                        mouthAni.Play("gm06_mouth_eat");
                        break;

                    case 2:
                        mouthAni.Play("gm06_mouth_dirt01");
                        break;

                    case 1:
                        mouthAni.Play("gm06_mouth_dirt02");
                        break;

                    case 0:
                        mouthAni.Rebind();
                        mouthAni.Play("gm06_mouth_dirt03");
                        break;
                }

                StartCoroutine(AniCorEnd());

                // With the last piece eaten, the mouth's collider is switched off and taps from
                // now on hit germs.
                if(nFoodCount == 0)
                {
                    mouthObj.GetComponent<Collider2D>().enabled = false;
                    sceneState = SceneState.AnswerTime;
                    StartCoroutine(SpawnCorEnemy());
                }
            }
        }
        else
        {
            isAniDrop = false;
            eventController.PlayAudio(0);

            toggleCor = AniCorToggle(turnBackTrans.position, turnBackTrans.rotation, turnBackTrans.localScale);
            StartCoroutine(toggleCor);
            dragAni.Play(dragObj.name + "_idle");
        }
    }

    public override void TouchCancleEvent()
    {
    }

    public override void TouchStayEvent()
    {
    }

    IEnumerator AniCorFirst()
    {
        // Only the baby shows at first; the mouth appears behind the transition.
        mouthObj.SetActive(false);
        transitionObj.SetActive(false);

        WaitForEndOfFrame wait = new WaitForEndOfFrame();

        while (true)
        {
            // Polls every frame until the baby's current state is 95% played.
            if(babyAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.95f)
            {
                break;
            }

            yield return wait;
        }

        transitionObj.SetActive(true);

        Animator transAni = transitionObj.GetComponent<Animator>();
        transAni.Rebind();
        transAni.Play("gm06_transition");

        while (true)
        {
            // Both checks run every frame: from 37% the baby is swapped for the mouth, repeated
            // each frame until 80%, when the loop ends.
            if (transAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.37f)
            {
                babyObj.SetActive(false);
                mouthObj.SetActive(true);
            }
            if (transAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.8f)
            {
                break;
            }

            yield return wait;
        }

        transitionObj.SetActive(false);

        sceneState = SceneState.Normal;
    }

    IEnumerator AniCorToggle(Vector3 pos, Quaternion rot, Vector3 scale)
    {
        isAniDrop = true;
        float fT = 0f;

        Transform tempTrans = dragObj.transform;

        WaitForSeconds wait = new WaitForSeconds(fToggleAniTime);
        // Ten steps of 0.1. Each Slerp starts from the current pose with a growing fraction, so
        // the piece eases in and reaches the saved pose on the last step; e.g. step 5 covers half
        // of what is left.
        while (fT < 1f)
        {
            fT += 0.1f;

            // Position follows only while no drag is in progress, and it reads dragObj on each
            // step; rotation and scale use the transform captured at the start and always return.
            if (dragState == DragState.None)
            {
                dragObj.transform.position = Vector3.Slerp(dragObj.transform.position, pos, fT);
            }

            tempTrans.rotation = Quaternion.Slerp(tempTrans.rotation, rot, fT);
            tempTrans.localScale = Vector3.Slerp(tempTrans.localScale, scale, fT);

            yield return wait;
        }

        isAniDrop = false;
    }

    IEnumerator AniCorTransScale(GameObject obj, float scaleFactor)
    {
        isAniDrop = true;
        WaitForSeconds wait = new WaitForSeconds(fTransScaleTime);

        // Only food pieces (in Normal) lose their Animator, so it cannot override the shrinking
        // scale; germs in AnswerTime keep theirs.
        if (sceneState == SceneState.Normal)
        {
            Animator tempAni = obj.GetComponent<Animator>();
            tempAni.enabled = false;
        }

        Transform tempTrans = obj.transform;
        // The target is relative to the scale at the start, e.g. a scale of 0.1 with factor 10
        // grows to 1.
        Vector3 targetScale = tempTrans.localScale;

        float fT = 0f;

        while (fT <= 1f)
        {
            tempTrans.localScale = Vector3.Slerp(tempTrans.localScale, targetScale * scaleFactor, fT);

            fT += 0.1f;
            yield return wait;
        }

        isAniDrop = false;
    }

    IEnumerator SpawnCorEnemy()
    {
        WaitForSeconds wait = new WaitForSeconds(fSpawnTime);

        bool isFirstSound = true;

        while (true)
        {
            // Waits until the mouth's current animation is 70% played; yield return true waits one
            // frame.
            if(mouthAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.7f)
            {
                break;
            }
            else
            {
                yield return true;
            }
        }


        // Germs appear 0.5 s apart, each grown to ten times its stored scale, and only the first
        // one plays the language voice.
        foreach (GameObject item in lstEnemy)
        {
            yield return wait;
            item.SetActive(true);

            StartCoroutine(AniCorTransScale(item, 10f));

            if(isFirstSound) eventController.PlayLanguageAudio(1);
            isFirstSound = false;
        }
    }

    IEnumerator AniCorDeadEnemy(GameObject enemy)
    {
        GameObject effect = Instantiate(deadEffect);
        effect.transform.position = enemy.transform.position;
        effect.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        effect.SetActive(true);

        // The collider is disabled at once, so a second tap cannot count this germ twice.
        enemy.GetComponent<Collider2D>().enabled = false;
        // The enemy is the parent of the tapped collider, and its animator plays <parent
        // name>_out.
        enemy = enemy.transform.parent.gameObject;

        Animator enemyAni = enemy.GetComponent<Animator>();
        enemyAni.Rebind();
        enemyAni.Play(enemy.name + "_out");

        eventController.PlayAudio(4);

        WaitForEndOfFrame wait = new WaitForEndOfFrame();


        while (true)
        {
            if(enemyAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
            {
                break;
            }

            yield return wait;
        }

        enemy.SetActive(false);

        // Leaves the effect on screen briefly after the germ is hidden, then removes the clone.
        yield return new WaitForSeconds(0.25f);

        Destroy(effect);
    }

    IEnumerator AniCorShowResult()
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        // Waits a second, then waits for the mouth's animation to finish before the closing
        // transition.
        yield return new WaitForSeconds(1f);

        while (true)
        {
            if(mouthAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
            {
                break;
            }

            yield return wait;
        }

        transitionObj.SetActive(true);
        Animator transAni = transitionObj.GetComponent<Animator>();

        transAni.Rebind();
        transAni.Play("gm06_transition_end");
        bool isFirst = false;
        while (true)
        {
            
            // isFirst makes the swap to the baby and its sound happen once, at 80% of the
            // transition.
            if (transAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.8f && !isFirst)
            {
                isFirst = true;
                mouthObj.SetActive(false);
                babyObj.SetActive(true);
                babyAni.Rebind();
                babyAni.Play("gm06_ch_end");

                eventController.PlayAudio(6);
            }
            if (transAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
            {
                break;
            }

            yield return wait;
        }

        transitionObj.SetActive(false);

        while(true)
        {
            // The stamp appears only after the baby's end animation has fully played.
            if(babyAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
            {
                break;
            }

            yield return wait;
        }

        ActiveStamp();
    }

    IEnumerator AniCorEnd()
    {
        // While this is true, TouchEndedEvent refuses drops into the mouth; it is cleared at 90%
        // of the mouth animation.
        isAni = true;
        WaitForEndOfFrame wait = new WaitForEndOfFrame();

        while (true)
        {
            if (mouthAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.9f)
            {
                break;
            }

            yield return wait;
        }

        isAni = false;
    }
}
