/*
 * Runs a drag-and-drop round in which band pieces are dragged onto band-line targets and then
 * appear on matching spots of a kid figure. Init caches the scene objects once, and ResetFW starts
 * each round: it hides three random lines, hides all bands and lets AniCorFrist bring them in
 * after the board animation. The touch events grab a band and make it follow the pointer, with the
 * Player-tagged object in tow for collision tests. A close hit hands off to AniCorMatch and the
 * kid animation coroutines. The shared isAniDrop flag blocks grabs while these run, and when no
 * bands are left AniCorEnd calls the base ActiveStamp.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Sc_BandGame : Sc_BaseFW
{
    private const float fToggleAniTime = 0.01f;
    /// <summary>
    /// Used in four roles: the world distance a band must be within its line, the 10% screen margin
    /// for input, the per-step increment of the tween coroutines, and the effect's scale factor.
    /// </summary>
    private const float fMatchDistance = 0.1f;
    /// <summary>
    /// Number of band lines hidden at random each round; ResetFW needs at least this many lines.
    /// </summary>
    private const int nRandomCount = 3;

    private List<GameObject> lstBand;
    private List<GameObject> lstBandShadow;
    private List<GameObject> lstBandTarget;
    /// <summary>
    /// Body spots keyed by object name; a matched line's name is looked up here, so each line must
    /// share its name with a Path-tagged spot.
    /// </summary>
    private Dictionary<string, GameObject> diTarget;
    /// <summary>
    /// Keyed by band name so a band's animator can be switched off while it is dragged and back on
    /// when it returns.
    /// </summary>
    private Dictionary<string, Animator> diBandAnimator;
    private GameObject playerObj;
    private GameObject effectObj;
    /// <summary>
    /// Holds the pose a band had when grabbed, so TouchEndedEvent can tween it back there.
    /// </summary>
    private Transform turnBackTrans;
    /// <summary>
    /// The running grow or return tween, kept so it can be stopped when a drop matches or a new
    /// tween replaces it.
    /// </summary>
    private IEnumerator toggleCor;
    private Animator kidAnimator;
    private int[] randomIndex;

    /// <summary>
    /// Each coroutine sets this while it runs and clears it when it ends; touch handling ignores
    /// grabs and moves while it is set.
    /// </summary>
    private bool isAniDrop;
    /// <summary>
    /// Bands still to place; it starts at the band count, and zero in AniCorDelay ends the round.
    /// </summary>
    private int nBandCount;

    public override void Init()
    {
        // Builds the caches only on the first call; later calls go straight to ResetFW.
        if (lstBand == null || lstBandShadow == null || lstBandTarget == null)
        {
            Transform bandGroup = GameObject.Find("BandGroup").transform;
            lstBand = new List<GameObject>();
            lstBandShadow = new List<GameObject>();
            diBandAnimator = new Dictionary<string, Animator>();
            foreach (Transform child in bandGroup)
            {
                // The board sits among the bands but is animated on its own by AniCorFrist, so it
                // is left out of the band lists.
                if (child.name.Equals("BandBoard"))
                {
                    continue;
                }
                lstBand.Add(child.gameObject);
                // Each band's first child is its shadow, which is hidden while the band is
                // dragged.
                lstBandShadow.Add(child.GetChild(0).gameObject);
                // Band names must be unique, since Dictionary.Add throws on a repeated key.
                diBandAnimator.Add(child.name, child.GetComponent<Animator>());
            }
            
            Transform bandLineGroup = GameObject.Find("BandLineGroup").transform;
            lstBandTarget = new List<GameObject>();
            foreach (Transform child in bandLineGroup)
            {
                lstBandTarget.Add(child.gameObject);
            }

            GameObject[] tagTargetArray = GameObject.FindGameObjectsWithTag("Path");
            diTarget = new Dictionary<string, GameObject>();
            foreach (GameObject obj in tagTargetArray)
            {
                // Skips tagged objects whose scene has build index -1, such as objects in the
                // DontDestroyOnLoad scene, so only this scene's spots are kept.
                if (obj.scene.buildIndex == -1)
                {
                    continue;
                }
                diTarget.Add(obj.name, obj);
            }

            kidAnimator = GameObject.Find("Kid").GetComponent<Animator>();
            // An empty object used only to store a position, rotation and scale.
            turnBackTrans = new GameObject().transform;

            playerObj = GameObject.FindWithTag("Player");
            // The Player-tagged object follows the dragged band, and its collision detector
            // reports only Target-tagged hits.
            collisionDetect = playerObj.GetComponent<Sc_CollisionDetect>();
            List<string> tagList = new List<string>();
            tagList.Add("Target");
            collisionDetect.SetTagList(tagList);

            effectObj = GameObject.Find("Effect");

            sceneState = SceneState.Normal;

            // Passes 10% and 90% of the screen size to the input manager; on 1920x1080 these are
            // (192, 108) and (1728, 972).
            vMinScreenSize = new Vector2(Screen.width * fMatchDistance, Screen.height * fMatchDistance);
            vMaxScreenSize = new Vector2(Screen.width * 0.9f, Screen.height * 0.9f);
            Sc_SceneManager.Instance.inputManager.SetScreenSize(vMinScreenSize, vMaxScreenSize);
        }
        ResetFW();
    }

    public override void ResetFW()
    {
        // Drops any reference left from the previous round before the state and objects are
        // restored.
        dragObj = null;
        // A new round takes bands again, also after the stamp of the last one.
        sceneState = SceneState.Normal;

        foreach (GameObject band in lstBand)
        {
            band.SetActive(true);
        }

        foreach (GameObject bandTarget in lstBandTarget)
        {
            bandTarget.SetActive(true);
        }

        // No band is on the body until one is placed in this round.
        foreach (GameObject spot in diTarget.Values)
        {
            spot.GetComponent<SpriteRenderer>().enabled = false;
        }

        // With fewer lines than nRandomCount the distinct draw below could never finish, so the
        // round stops here with every band and line shown.
        if (lstBandTarget.Count < nRandomCount)
        {
            // Error
            return;
        }


        if (randomIndex == null)
        {
            randomIndex = new int[nRandomCount];
        }
        // Draws nRandomCount distinct indices. A repeat decrements i so the same slot is drawn
        // again: with draws 2, 5, 2, the third slot is redrawn until it differs from 2 and 5.
        for (int i = 0; i < nRandomCount;)
        {
            
            randomIndex[i] = Random.Range(0, lstBandTarget.Count);
            for (int j = 0; j < i; j++)
            {
                if (randomIndex[i] == randomIndex[j])
                {
                    --i;
                }
            }
            ++i;
        }

        for (int i = 0; i < nRandomCount; i++)
        {
            // Hidden lines can't be matched, because TouchMovedEvent ignores collisions with
            // inactive objects.
            lstBandTarget[randomIndex[i]].SetActive(false);
        } 

        nBandCount = lstBand.Count;
        // All bands start hidden; AniCorFrist shows them one by one.
        for (int i = 0; i < nBandCount; i++)
        {
            lstBand[i].SetActive(false);
        }

        StartCoroutine(AniCorFrist());
        
    }

    public override void TouchBeganEvent()
    {
        // Once the stamp sequence has started, the base class handles sticker picking instead of
        // bands.
        if (sceneState == SceneState.StickerTime)
        {
            base.TouchBeganEvent();
        }
        else
        {
            // 잡기
            // FirstClick
            if (sceneState != SceneState.Normal)
            {
                return;
            }

            // No grab is allowed while a coroutine runs or a band is already held.
            if (isAniDrop || dragState != DragState.None)
            {
                return;
            }
            dragObj = Sc_SceneManager.Instance.inputManager.OnClickObj2DByTag("Piece");
            if (!dragObj)
            {
                return;
            }
        
            dragObj.GetComponent<Sc_AnimationEventController>().PlayAudioSelf(2);

            // The animator is switched off so its clips don't override the position, rotation and
            // scale set by the drag and the tweens.
            diBandAnimator[dragObj.name].enabled = false;
            dragState = DragState.Drag;
            dragObj.transform.GetChild(0).gameObject.SetActive(false);
            // Saves the pose before anything changes, so a release returns the band to where it
            // was picked up.
            turnBackTrans.position = dragObj.transform.position;
            turnBackTrans.rotation = dragObj.transform.rotation;
            turnBackTrans.localScale = dragObj.transform.localScale;
            // Grows the band to 1.5 times its scale and levels its rotation; the position argument
            // is not applied, because the tween moves position only when dragState is None.
            toggleCor = AniCorToggle(transform.position, Quaternion.identity, dragObj.transform.localScale * 1.5f);
            StartCoroutine(toggleCor);
        }
    }

    public override void TouchMovedEvent()
    {
        if (!dragObj || isAniDrop)
        {
            return;
        }
        if (dragState != DragState.Drag)
        {
            return;
        }
        Sc_SceneManager.Instance.inputManager.EventDragMove(ref dragObj);

        // The Player object carries the collider tested by collisionDetect, so it is moved onto
        // the band at each step.
        playerObj.transform.position = dragObj.transform.position;

        if (collisionDetect.IsCollision())
        {
            // Clearing both states stops the same contact from being reported again on the next
            // move.
            collisionDetect.SetEnterState(false);
            collisionDetect.SetStayState(false);
            GameObject obj = collisionDetect.CollisionObj();
            if (!obj.activeInHierarchy)
            {
                return;
            }
            // A hit counts only when the band is within 0.1 world units of the line's centre.
            if (Vector2.Distance(dragObj.transform.position, obj.transform.position) > fMatchDistance)
            {
                return;
            }

            dragObj.GetComponent<Sc_AnimationEventController>().PlayAudio(3);
            obj.SetActive(false);

            // From here obj is the body spot with the line's name, not the line itself.
            obj = diTarget[obj.name];
            StartCoroutine(AniCorMatch(obj));
            --nBandCount;

            int nLanguageIndex = 0;
            // Chooses the spoken body-part clip; a name that isn't listed keeps index 0.
            switch (obj.name)
            {
                case "shdlR":
                    {
                        nLanguageIndex = 0;
                        break;
                    }
                case "belly":
                    {
                        nLanguageIndex = 1;
                        break;
                    }
                case "legL":
                    {
                        nLanguageIndex = 2;
                        break;
                    }
                case "handL":
                    {
                        nLanguageIndex = 3;
                        break;
                    }
                case "legR":
                    {
                        nLanguageIndex = 4;
                        break;
                    }
                case "head":
                    {
                        nLanguageIndex = 5;
                        break;
                    }
                case "armL":
                    {
                        nLanguageIndex = 6;
                        break;
                    }
                case "armR":
                    {
                        nLanguageIndex = 7;
                        break;
                    }
            }
            kidAnimator.transform.GetComponent<Sc_AnimationEventController>().PlayLanguageAudioSelf(nLanguageIndex);

            kidAnimator.Rebind();
            kidAnimator.Play("gm01_ch_drop");

            StartCoroutine(AniCorDelay());

            // The band is hidden, but dragObj still refers to it; the release tween later restores
            // its pose and clears the reference.
            dragObj.SetActive(false);

            // Ends the grow tween so it stops writing to the hidden band's rotation and scale.
            StopCoroutine(toggleCor);
        }
    }

    public override void TouchEndedEvent()
    {
        // Set first so the return tween also moves position and, at its end, restores the shadow
        // and animator and clears dragObj.
        dragState = DragState.None;
        if (!dragObj)
        {
            return;
        }
        StopCoroutine(toggleCor);
        toggleCor = AniCorToggle(turnBackTrans.position, turnBackTrans.rotation, turnBackTrans.localScale);
        StartCoroutine(toggleCor);
    }

    public override void TouchCancleEvent()
    {

    }

    public override void TouchStayEvent()
    {

    }

    /// <summary>
    /// Moves the body spot, now showing the band's sprite, from the band's drop pose to its own
    /// saved pose, then starts the sparkle effect.
    /// </summary>
    private IEnumerator AniCorMatch(GameObject obj)
    {
        isAniDrop = true;
        float fT = 0f;
        Transform tempTrans = dragObj.transform;
        Transform targetTrans = obj.transform;
        Vector3 pos = targetTrans.position;
        Vector3 scale = targetTrans.localScale;
        Quaternion rot = targetTrans.rotation;

        WaitForSeconds wait = new WaitForSeconds(fToggleAniTime);
        
        // The spot copies the dragged band's sprite, so the placed band appears on the body.
        obj.GetComponent<SpriteRenderer>().sprite = dragObj.GetComponent<SpriteRenderer>().sprite;
        obj.GetComponent<SpriteRenderer>().enabled = true;

        // A clone of the effect is put on the spot at a tenth of its scale and kept hidden until
        // the tween ends.
        GameObject effect = Instantiate(effectObj);
        effect.transform.position = obj.transform.position;
        effect.transform.localScale *= fMatchDistance;
        
        effect.SetActive(false);

        // fT grows by 0.1 per step, so the tween takes about ten steps of at least 0.01 s each.
        while (fT < 1f)
        {
            fT += fMatchDistance;
            targetTrans.position = Vector3.Slerp(dragObj.transform.position, pos, fT);
            targetTrans.rotation = Quaternion.Slerp(tempTrans.rotation, rot, fT);
            targetTrans.localScale = Vector3.Slerp(tempTrans.localScale, scale, fT);
            yield return wait;
        }
        StartCoroutine(AniCorEffect(effect));

        // The drag state is released only after the tween, so a new grab waits for the placement
        // to finish.
        dragState = DragState.None;
        isAniDrop = false;
    }

    private IEnumerator AniCorEffect(GameObject effect)
    {
        effect.SetActive(true);
        Animator effectAni = effect.transform.GetChild(0).GetComponent<Animator>();
        effectAni.Rebind();

        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        while (true)
        {
            // Destroys the clone once its child's animation passes 80% of its length.
            if (effectAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.8f)
            {
                break;
            }
            yield return wait;
        }

        Destroy(effect);
    }

    /// <summary>
    /// Tweens the held band's rotation and scale toward the given values, and also its position
    /// once the touch has ended and dragState is None.
    /// </summary>
    private IEnumerator AniCorToggle(Vector3 pos, Quaternion rot, Vector3 scale)
    {
        isAniDrop = true;
        float fT = 0f;
        Transform tempTrans = dragObj.transform;
        WaitForSeconds wait = new WaitForSeconds(fToggleAniTime);
        
        // The release sound plays only for a band that is still visible, not for one just matched
        // and hidden.
        if (dragState == DragState.None)
        {
            if (dragObj.activeSelf)
            {
                dragObj.GetComponent<Sc_AnimationEventController>().PlayAudioSelf(4);
            }
        }

        while (fT < 1f)
        {
            fT += fMatchDistance;
            if (dragState == DragState.None)
            {
                // Each step interpolates from the current value, so the band closes in quickly and
                // lands on the target when fT reaches 1.
                dragObj.transform.position = Vector3.Slerp(dragObj.transform.position, pos, fT);
            }
            tempTrans.rotation = Quaternion.Slerp(tempTrans.rotation, rot, fT);
            tempTrans.localScale = Vector3.Slerp(tempTrans.localScale, scale, fT);
            yield return wait;
        }

        // After a release the band gets its shadow and animator back and stops being the held
        // object.
        if (dragState == DragState.None)
        {
            dragObj.transform.GetChild(0).gameObject.SetActive(true);
            diBandAnimator[dragObj.name].enabled = true;
            dragObj = null;
        }
        isAniDrop = false;
    }

    private IEnumerator AniCorFrist()
    {
        isAniDrop = true;
        Animator boardAnimator = GameObject.Find("BandBoard").GetComponent<Animator>();

        while (true)
        {
            // Waits for one full play of the board's first layer before any band appears.
            if (boardAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
            {
                break;
            }
            yield return true;
        }

        for (int i = 0; i < nBandCount; i++)
        {
            // Clip names follow band order, so i = 2 gives gm01_band03_in; bands enter 0.1 s
            // apart.
            string aniName = "gm01_band0" + (i + 1).ToString() + "_in";

            lstBand[i].SetActive(true);
            diBandAnimator[lstBand[i].name].Play(aniName);
            
            yield return new WaitForSeconds(0.1f);
        }
        isAniDrop = false;
    }

    private IEnumerator AniCorDelay()
    {
        isAniDrop = true;

        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        while (true)
        {
            // Waits until the kid's drop clip is half played, then picks the ending clip or the
            // idle clip.
            if (kidAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.5f)
            {
                break;
            }
            yield return wait;
        }
        if (nBandCount <= 0)
        {
            kidAnimator.Rebind();

            kidAnimator.Play("gm01_ch_end");
            StartCoroutine(AniCorEnd());
        }
        else
        {
            kidAnimator.Play("gm01_ch_idle");
        }

        isAniDrop = false;
    }

    private IEnumerator AniCorEnd()
    {
        isAniDrop = true;

        WaitForEndOfFrame wait = new WaitForEndOfFrame();

        kidAnimator.Rebind();
        kidAnimator.Play("gm01_ch_end");
        while (true)
        {
            // Plays the ending clip to its end, then the stop clip, and then hands over to
            // ActiveStamp in the base class.
            if (kidAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
            {
                break;
            }
            yield return wait;
        }
        kidAnimator.Play("gm01_ch_stop");

        ActiveStamp();
        isAniDrop = false;
    }
}
