/*
 * Runs a drag game in which the player holds the white cell, drags it into germs and knocks each
 * one out. Init finds the scene objects once, and ResetFW lays out a round: the first eight germs
 * under the enemy group go to the position anchors and the rest wait hidden as a reserve. A touch
 * on the cell swaps in the punch sprite and pulses its size. Dragging it into a germ hides that
 * germ, plays an effect and later grows the next reserve germ in its place. When as many knockouts
 * as listed germs have happened, the cell plays its end animation and the stamp appears.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class Sc_ImmuneSystem : Sc_BaseFW
{
    private const float fToggleTimeRate = .02f;
    private const float fEnemyIdleTimeRate = .05f;
    private const float fEnemySpawnTime = .5f;
    private const float fToggleScaleFactor = 1.1f;
    private const float fEnemyIdleFactor = .01f;
    private const float fHeroPunchStay = .5f;
    private const float fEnemyScaleMin = .7f;
    private const float fEnemyScaleMax = 1f;

    /// <summary>
    /// nFirstEnemyCount germs start on the field, and list entries from that index on are the
    /// reserve, brought in one per knockout in list order; nIdleRate sets how many sway ticks pass
    /// before the sway reverses.
    /// </summary>
    private const int nFirstEnemyCount = 8;
    private const int nIdleRate = 10;

    /// <summary>
    /// Pairs a germ with its sway direction, which is (0, 1) or (0, -1): Random.Range(0, 2) on ints
    /// returns 0 or 1, and -1 raised to that gives 1 or -1.
    /// </summary>
    public struct EnemyInfo
    {
        public GameObject obj;
        public Vector2 vHangOverAway;

        public EnemyInfo(GameObject o, Vector2 away)
        {
            obj = o;
            vHangOverAway = away;
        }
    }

    /// <summary>
    /// lstEnemy holds every child of EnemyGroup in hierarchy order, and lstEnemyTrans holds the
    /// anchors under EnemyPosGroup. diEnemyScale keeps each germ's scale as found in the scene, so
    /// each reset sizes from it and random sizes don't compound across rounds.
    /// </summary>
    private List<EnemyInfo> lstEnemy;
    private List<Transform> lstEnemyTrans;
    private Dictionary<GameObject, Vector3> diEnemyScale;

    private GameObject player;
    private GameObject playerAttack;
    private GameObject deadEffect;
    private GameObject guideObj;
    private Animator playerAni;

    /// <summary>
    /// turnBackTrans belongs to a new empty object, so its scale is (1, 1, 1), the rest size the
    /// cell returns to; the IEnumerator fields keep running coroutines so they can be stopped.
    /// </summary>
    private Transform turnBackTrans;
    private IEnumerator toggleCor;
    private IEnumerator punchCor;
    private IEnumerator idleCor;
    /// <summary>
    /// isAniDrop drops touches in the intro's first second, isPunch blocks another hit until
    /// AniCorPunch ends, and isEndGame keeps the end sequence from starting twice.
    /// </summary>
    private bool isAniDrop = false;
    private bool isPunch = false;
    private bool isEndGame = false;
    //삭제 된 게임 오브젝트 수
    private int nDelEnemyCount = 0;

    /// <summary>
    /// The lookups run on the first call only; later calls find the fields set and go straight to
    /// ResetFW.
    /// </summary>
    public override void Init()
    {
        if (turnBackTrans != null && lstEnemy != null && lstEnemyTrans != null)
        {
        }
        else
        {
            turnBackTrans = new GameObject().transform;
            Transform enemies = GameObject.Find("EnemyGroup").transform;

            lstEnemy = new List<EnemyInfo>();
            foreach (Transform child in enemies)
                lstEnemy.Add(new EnemyInfo(child.gameObject, new Vector2(0, Mathf.Pow(-1,Random.Range(0,2)))));

            diEnemyScale = new Dictionary<GameObject, Vector3>();
            foreach (Transform child in enemies)
                diEnemyScale.Add(child.gameObject, child.localScale);

            Transform posGroup = GameObject.Find("EnemyPosGroup").transform;
            lstEnemyTrans = new List<Transform>();
            foreach (Transform child in posGroup)
                lstEnemyTrans.Add(child);

            // The object tagged Player carries the collision detector and both cell sprites, and
            // the detector reports only objects tagged Target.
            GameObject heroObj = GameObject.FindWithTag("Player");
            collisionDetect = heroObj.GetComponent<Sc_CollisionDetect>();

            player = heroObj.transform.Find("gm09_wbc").gameObject;
            playerAni = player.GetComponent<Animator>();
            playerAttack = heroObj.transform.Find("gm09_wbc_punch").gameObject;
            playerAttack.SetActive(false);
            collisionDetect.SetTagList(new List<string>() { "Target" });

            deadEffect = GameObject.Find("DeadEffect");
            deadEffect.SetActive(false);

            // Kept, as the guide is hidden at the end of each intro and Find sees active objects
            // only.
            guideObj = GameObject.Find("Guide");

            // The input area is the middle 70% of the screen, for example x from 288 to 1632 on a
            // 1920-pixel width.
            vMinScreenSize = new Vector2(Screen.width * 0.15f, Screen.height * 0.15f);
            vMaxScreenSize = new Vector2(Screen.width * 0.85f, Screen.height * 0.85f);
            Sc_SceneManager.Instance.inputManager.SetScreenSize(vMinScreenSize, vMaxScreenSize);
        }

        ResetFW();
    }

    public override void ResetFW()
    {
        int i = 0;
        // The first nFirstEnemyCount germs go to the anchors of the same index, so the anchor
        // group needs at least that many children when there are that many germs; all later germs
        // are hidden.
        foreach (EnemyInfo enemy in lstEnemy)
        {
            EnemyInfo temp = new EnemyInfo(enemy.obj, new Vector2(0, Mathf.Pow(-1, Random.Range(0, 2))));
            // Every germ starts the round from its size in the scene.
            temp.obj.transform.localScale = diEnemyScale[temp.obj];

            if (i < nFirstEnemyCount)
            {
                Transform tran = temp.obj.transform;
                temp.obj.SetActive(true);
                // A germ hit in an earlier round has its collider off.
                temp.obj.GetComponent<Collider2D>().enabled = true;
                tran.position = lstEnemyTrans[i].position;
                tran.rotation = lstEnemyTrans[i].rotation;
                // Each reset sizes the germ at 0.7 to 1 times its size in the scene.
                tran.localScale = tran.localScale * Random.Range(fEnemyScaleMin, fEnemyScaleMax);

                i++;
            }
            else
            {
                temp.obj.SetActive(false);
            }
        }

        // The end of a round took the touches, the cell's collider and the scene's sounds (the
        // stamp moved them to the popup's); a new round has them back and can end again.
        sceneState = SceneState.Ready;
        isEndGame = false;
        collisionDetect.GetComponent<Collider2D>().enabled = true;
        eventController.SetSoundManager(GameObject.Find("SoundManager").GetComponent<Sc_SoundManager>());
        eventController.PlayAudio(Sc_SceneManager.Instance.GetLanguage());

        nDelEnemyCount = 0;
        StartCoroutine(AniCorFirst());
        // One sway runs at a time; a new round stops the last round's.
        if (idleCor != null)
            StopCoroutine(idleCor);
        StartCoroutine(idleCor = AniCorEnemyIdle());
    }

    /// <summary>
    /// Outside sticker time and after the intro's first second, a touch on the cell starts a drag,
    /// swaps the idle sprite for the punch sprite and restarts the pulse.
    /// </summary>
    public override void TouchBeganEvent()
    {
        if (sceneState == SceneState.StickerTime)
        {
            base.TouchBeganEvent();
            return;
        }

        if (isAniDrop)
            return;
            
        dragObj = Sc_SceneManager.Instance.inputManager.OnClickObj2DByTag("Player");

        if (dragObj == false)
            return;

        eventController.PlayAudio(5);

        player.SetActive(false);
        playerAttack.SetActive(true);
        if (toggleCor != null)
            StopCoroutine(toggleCor);
        // The pulse scales around turnBackTrans's size, not the cell's current one, so a restarted
        // pulse does not grow from an enlarged size.
        StartCoroutine(toggleCor = AniCorToggle(turnBackTrans.localScale));
    }

    public override void TouchMovedEvent()
    {
        if (dragObj == false)
            return;

        Sc_SceneManager.Instance.inputManager.EventDragMove(ref dragObj);

        if (collisionDetect.IsCollision() && !isPunch)
        {
            // Clearing the detector's flags keeps the same contact from being reported again on
            // the next move.
            collisionDetect.SetEnterState(false);
            collisionDetect.SetStayState(false);

            eventController.PlayAudio(6);

            // The lock lasts 0.75 seconds, and contacts during it are skipped.
            punchCor = AniCorPunch();
            StartCoroutine(punchCor);

            GameObject enemy = collisionDetect.CollisionObj();
            StartCoroutine(SpawnCorEnemy(enemy));
        }
    }

    /// <summary>
    /// Stopping the coroutines leaves isPunch and the scale where they were, so both are restored
    /// here before the idle sprite returns.
    /// </summary>
    public override void TouchEndedEvent()
    {
        if (dragObj == false)
            return;

        if (toggleCor != null)
            StopCoroutine(toggleCor);

        if (punchCor != null)
            StopCoroutine(punchCor);

        dragObj.transform.localScale = turnBackTrans.localScale;

        isPunch = false;
        player.SetActive(true);
        playerAni.Rebind();
        playerAni.Play("gm09_wbc_idle");
        playerAttack.SetActive(false);
        dragObj = null;
    }

    public override void TouchCancleEvent()
    {
    }

    public override void TouchStayEvent()
    {
    }

    /// <summary>
    /// Moves the guide hand toward a random anchor, offset 0.2 right and 0.25 down, for up to four
    /// passes. Each pass adds frame time to fT until it passes 1, about a second. Each frame lerps
    /// from the hand's current spot by fT, so the hand eases in, then jumps back. A drag ends the
    /// passes early, and the hand hides at 70% of its out animation.
    /// </summary>
    private IEnumerator AniCorFirst()
    {
        guideObj.SetActive(true);
        Vector3 firstPos = guideObj.transform.position;
        Vector3 targetPos = lstEnemyTrans[Random.Range(0, lstEnemyTrans.Count)].position;
        targetPos = new Vector3(targetPos.x + .2f, targetPos.y - .25f, targetPos.z);

        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        isAniDrop = true;

        yield return new WaitForSeconds(1f);
        isAniDrop = false;


        Animator guideAni = guideObj.GetComponent<Animator>();

        bool isStop = false;
        for (int i = 0; i < 4; ++i)
        {
            float fT = 0;
            while (fT <= 1)
            {
                guideObj.transform.position = Vector3.Lerp(guideObj.transform.position, targetPos, fT);
                fT += Time.deltaTime;

                if (dragObj)
                {
                    isStop = true;
                    break;
                }

                yield return wait;
            }

            if (isStop)
                break;

            guideObj.transform.position = firstPos;            
        }

        guideAni.Rebind();
        guideAni.Play("gm03_guide_out");
        while (true)
        {

            if (guideAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= .7f)
                break;

            yield return wait;
        }
        guideObj.SetActive(false);
    }

    /// <summary>
    /// Pulses the dragged cell without end between 1.1 times targetScale and targetScale. Each half
    /// adds 0.1 to fT every 0.02 seconds and slerps from the current scale, so a half takes about
    /// ten steps and eases toward its goal. Only the touch end or the end sequence stops it.
    /// </summary>
    private IEnumerator AniCorToggle(Vector3 targetScale)
    {
        Transform dragTrans = dragObj.transform;
        float fT = 0;
        WaitForSeconds wait = new WaitForSeconds(fToggleTimeRate);

        while (true)
        {
            while (fT < 1)
            {
                fT += .1f;
                dragTrans.localScale = Vector3.Slerp(dragTrans.localScale, targetScale * fToggleScaleFactor, fT);
                yield return wait;
            }

            fT = 0;

            while (fT < 1)
            {
                fT += .1f;
                dragTrans.localScale = Vector3.Slerp(dragTrans.localScale, targetScale, fT);
                yield return wait;
            }

            fT = 0;
        }
    }

    /// <summary>
    /// Sways every listed germ, hidden ones included. Each 0.05-second tick moves a germ by its
    /// direction times factor (0.01 at first) and turns it toward a tilt whose sign follows both.
    /// rate starts at 10 and the check passes at 0, so factor flips after 11 ticks: with direction
    /// (0, 1) a germ rises 0.11 over 0.55 seconds, then falls back the same.
    /// </summary>
    private IEnumerator AniCorEnemyIdle()
    {
        int rate = nIdleRate;
        float factor = fEnemyIdleFactor;
        float fT = 0;
        WaitForSeconds wait = new WaitForSeconds(fEnemyIdleTimeRate);

        while (true)
        {
            for (int i=0; i<lstEnemy.Count; i++)
            {
                
                Vector2 orgPos = lstEnemy[i].obj.transform.position;
                Transform tran = lstEnemy[i].obj.transform;

                tran.position = orgPos + (lstEnemy[i].vHangOverAway * factor); 
                tran.rotation = Quaternion.Slerp(
                    tran.rotation,
                    new Quaternion(0, 0, 10 * factor * lstEnemy[i].vHangOverAway.y, 1),
                    fT
                );
            }
            //자연스럽게 넘어가기 위한 보간 구하기
            fT = fT > 1 ? 0 : fT + .1f;
            //바뀌는 주기 혹은 바뀌는 값에 대하여 보정 진행
            if (rate-- <= 0)
            {
                rate = nIdleRate ;
                factor = -factor;
            }
            
            yield return wait;
        }
    }

    /// <summary>
    /// Holds the hit lock for fHeroPunchStay * 0.5 plus fHeroPunchStay, which is 0.25 + 0.5 = 0.75
    /// seconds.
    /// </summary>
    private IEnumerator AniCorPunch()
    {
        isPunch = true;

        yield return new WaitForSeconds(fHeroPunchStay *0.5f);
        yield return new WaitForSeconds(fHeroPunchStay);

        isPunch = false;
    }

    /// <summary>
    /// The germ's collider goes off at once, so it can't be hit again while it fades. A copy of the
    /// hidden death effect plays at its spot, and the first child's animator plays the germ's name
    /// plus "_grn_out". At 80% of that the germ hides, and 0.5 seconds later a reserve germ grows
    /// in its place.
    /// </summary>
    private IEnumerator SpawnCorEnemy(GameObject enemy)
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        enemy.GetComponent<Collider2D>().enabled = false;

        GameObject effect = Instantiate(deadEffect);
        effect.transform.position = enemy.transform.position;
        effect.transform.localScale = new Vector3(.1f, .1f, .1f);
        effect.SetActive(true);
        StartCoroutine(AniCorEffect(effect));

        Animator enemyAni = enemy.transform.GetChild(0).GetComponent<Animator>();
        enemyAni.Rebind();
        enemyAni.Play(enemy.name + "_grn_out");
        //다음 인덱스의 값을 넣도록 구해줌
        int nIndex = nFirstEnemyCount + nDelEnemyCount >= lstEnemy.Count ? -1 : nFirstEnemyCount + nDelEnemyCount;
        nDelEnemyCount++;

        if (nDelEnemyCount == lstEnemy.Count && !isEndGame)
        {
            isEndGame = true;
            StartCoroutine(AniCorEndGame());
        }

        while (true)
        {
            if (enemyAni.GetCurrentAnimatorStateInfo(0).normalizedTime >=.8f)
                break;
            yield return wait;
        }
        enemy.SetActive(false);

        yield return new WaitForSeconds(fEnemySpawnTime);

        if(nIndex != -1)
            StartCoroutine(ShowCorEnemy(enemy, nIndex));
    }

    /// <summary>
    /// Turns off the cell's collider so no more hits register, clears the drag the way
    /// TouchEndedEvent does, plays the end animation and the clip at 8 plus the language value, and
    /// shows the stamp when the animation completes.
    /// </summary>
    private IEnumerator AniCorEndGame()
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        GameObject.FindWithTag("Player").GetComponent<Collider2D>().enabled = false;
        StopCoroutine(toggleCor);
        dragObj.transform.localScale = turnBackTrans.localScale;
        dragObj = null;
        isPunch = false;

        player.SetActive(true);
        playerAttack.SetActive(false);

        playerAni.Rebind();
        playerAni.Play("gm09_wbc_end");
        eventController.PlayAudio(8 + Sc_SceneManager.Instance.GetLanguage());

        while (true)
        {
            if (playerAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                break;

            yield return wait;
        }
        ActiveStamp();
    }

    /// <summary>
    /// Plays sound 7 and destroys the effect copy at 80% of its animation; deadEffect stays hidden
    /// as the template.
    /// </summary>
    private IEnumerator AniCorEffect(GameObject effect)
    {
        Animator effectAni = effect.GetComponent<Animator>();
        effectAni.Rebind();
        eventController.PlayAudio(7);

        WaitForEndOfFrame wait = new WaitForEndOfFrame();

        while (true)
        {
            if (effectAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= .8f)
                break;

            yield return wait;
        }
        Destroy(effect);
    }
    //Enemy 오브젝트 생성
    private IEnumerator ShowCorEnemy(GameObject enemy,int index)
    {
        // The reserve germ takes the knocked-out germ's position and rotation and starts at zero
        // scale with its collider off. After one second it grows toward its reset scale times 0.7
        // to 1, adding 0.1 to fT every 0.05 seconds, and only then can be hit.
        WaitForSeconds wait = new WaitForSeconds(fEnemyIdleTimeRate);
        Transform tempTrans = lstEnemy[index].obj.transform;
        Vector3 targetScale = tempTrans.localScale;
        float fT = 0;
        //위치 및 사이즈 동기화
        tempTrans.position = enemy.transform.position;
        tempTrans.rotation = enemy.transform.rotation;
        tempTrans.localScale = Vector3.zero;
        targetScale = targetScale * Random.Range(fEnemyScaleMin, fEnemyScaleMax);
        //무적시간
        lstEnemy[index].obj.gameObject.GetComponent<BoxCollider2D>().enabled = false;
        lstEnemy[index].obj.SetActive(true);

        yield return new WaitForSeconds(1);

        while (fT <= 1)
        {
            tempTrans.localScale = Vector3.Slerp(tempTrans.localScale, targetScale, fT);
            fT += .1f;
            yield return wait;
        }

        lstEnemy[index].obj.gameObject.GetComponent<BoxCollider2D>().enabled = true;
    }
}
