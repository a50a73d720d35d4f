/*
 * Runs a drag-and-drop puzzle: pieces sit in a scrolling tray, a picked piece is copied onto a
 * single floating object that follows the finger, and dropping it on the matching outline fills
 * that outline in. TouchBeganEvent either lifts a piece or starts a tray drag, TouchMovedEvent
 * moves the piece and tests for a match or else drives the scroll, and TouchEndedEvent flings the
 * tray or sends an unplaced piece back. isAniDrop and dragState keep a new touch from starting
 * while a move animation or another drag is running. When every outline is filled, ShowCorResult
 * plays the result and gives the stamp.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Sc_SkeltonPuzzle : Sc_BaseFW
{
    /// <summary>
    /// Largest 2D distance, in world units, between the dragged piece and its outline for a drop to
    /// count.
    /// </summary>
    const float fMatchDistance = 0.2f;
    /// <summary>
    /// Wait between the steps of AniCorToggle.
    /// </summary>
    const float fToggleAniTime = 0.01f;

    GameObject puzzleTarget;
    List<GameObject> lstPuzzleTarget;

    /// <summary>
    /// The lift or return animation that is running, kept so that a match or a release can stop it.
    /// </summary>
    IEnumerator toggleCor;
    /// <summary>
    /// Holds where the lifted piece came from and the floating object's scale before the lift, for
    /// the return animation.
    /// </summary>
    Transform turnBackTrans;
    Sc_ScrollView scroll;

    /// <summary>
    /// Single floating object that shows the sprite of whichever piece is lifted.
    /// </summary>
    GameObject pickObj;
    GameObject resultObj;
    GameObject boneBg;

    bool isDragScroll;
    /// <summary>
    /// True while the intro or a lift or return animation runs; new touches are ignored during that
    /// time.
    /// </summary>
    bool isAniDrop;

    /// <summary>
    /// Outlines still to fill; the round ends at 0.
    /// </summary>
    int nPuzzleCount;

    public override void Init()
    {
        if (lstPuzzleTarget != null)
        {
            // A replay puts every piece back in the tray, each slot in its place from the first
            // round's start.
            foreach (Transform slot in scroll.slotGroup)
            {
                slot.gameObject.SetActive(true);
                slot.GetChild(0).gameObject.SetActive(true);
            }
            // Reposition lays the tray out again after the slots are shown.
            scroll.Reposition();
            ResetFW();
            return;
        }

        puzzleTarget = GameObject.Find("PuzzleTargetGroup");
        lstPuzzleTarget = new List<GameObject>();

        foreach (Transform trans in puzzleTarget.transform)
            lstPuzzleTarget.Add(trans.gameObject);

        // Empty object used only to store a pose for the return animation.
        GameObject turnBackObj = new GameObject();
        turnBackTrans = turnBackObj.transform;

        scroll = GameObject.Find("ScrollView").GetComponent<Sc_ScrollView>();

        pickObj = GameObject.Find("PickedPiece");
        resultObj = GameObject.Find("Result");
        boneBg = GameObject.Find("gm05_boneBg");

        collisionDetect = pickObj.GetComponent<Sc_CollisionDetect>();
        // Only objects tagged Target count as collisions for the floating piece.
        collisionDetect.SetTagList(new List<string>() { "Target" } );


        vMinScreenSize = new Vector2(Screen.width * 0.1f, Screen.height * 0.1f);
        vMaxScreenSize = new Vector2(Screen.width * 0.9f, Screen.height * 0.9f);

        Sc_SceneManager.Instance.inputManager.SetScreenSize(vMinScreenSize, vMaxScreenSize);
        ResetFW();
    }

    /// <summary>
    /// Hides every outline's sprite and turns its collider back on so it can take a piece again,
    /// stops any running animation, and sets the count to the number of outlines.
    /// </summary>
    public override void ResetFW()
    {
        foreach(GameObject obj in lstPuzzleTarget)
        {
            obj.transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = false;
            obj.transform.GetChild(0).GetComponent<BoxCollider2D>().enabled = true;
        }

        StopAllCoroutines();

        dragObj = null;
        isDragScroll = false;
        isAniDrop = false;

        nPuzzleCount = lstPuzzleTarget.Count;

        pickObj.SetActive(false);
        resultObj.SetActive(false);
        // The result hid the outlines and the background and the stamp took the touches and the
        // scene's sounds; a new round has them all back.
        puzzleTarget.SetActive(true);
        boneBg.SetActive(true);
        sceneState = SceneState.Ready;
        eventController.SetSoundManager(GameObject.Find("SoundManager").GetComponent<Sc_SoundManager>());

        StartCoroutine(AniCorFrist());
    }

    public override void TouchBeganEvent()
    {
        if (sceneState == SceneState.StickerTime)
        {
            base.TouchBeganEvent();
            return;
        }

        // One drag at a time: any touch sets dragState to Drag until TouchEndedEvent, even when
        // nothing is hit.
        if (isAniDrop == true || dragState != DragState.None)
            return;

        // Touches are ignored while the tray is springing back.
        if (scroll.IsSpring() == true)
            return;

        dragState = DragState.Drag;

        // Pieces are found by the Piece tag on the ScrollObj layer.
        dragObj = Sc_SceneManager.Instance.inputManager.OnClickLayerObj2D("Piece", LayerMask.NameToLayer("ScrollObj"));

        if (dragObj != null)
        {
            Transform tempTrans = pickObj.transform;

            SpriteRenderer tempRenderer = pickObj.GetComponent<SpriteRenderer>();
            SpriteRenderer objRenderer = dragObj.GetComponent<SpriteRenderer>();

            eventController.PlayAudio(5);

            turnBackTrans.position = dragObj.transform.position;
            turnBackTrans.rotation = dragObj.transform.rotation;
            // Stored before the next line sets the scale to 100, so the return ends at the earlier
            // scale.
            turnBackTrans.localScale = pickObj.transform.localScale;

            pickObj.transform.localScale = new Vector3(100f, 100f, 1f);
            tempTrans.position = dragObj.transform.position;
            tempRenderer.sprite = objRenderer.sprite;


            pickObj.SetActive(true);
            // The slot that holds the piece is hidden while its copy floats.
            dragObj.transform.parent.gameObject.SetActive(false);

            // Grows the copy to 1.5 times its new scale, that is 150, and turns it upright; its
            // position is left to the finger, because AniCorToggle moves it only when dragState is
            // None.
            toggleCor = AniCorToggle(transform.position, Quaternion.identity, pickObj.transform.localScale*1.5f);
            StartCoroutine(toggleCor);
        }
        else
        {
            dragObj = Sc_SceneManager.Instance.inputManager.OnClickObj2DByTag("Scroll");

            if (dragObj != null)
            {
                // With no piece under the finger, a hit on the Scroll tag starts a tray drag
                // instead.
                isDragScroll = true;

                dragState = DragState.Drag;
                Sc_SceneManager.Instance.inputManager.OnTouchScreen();

                dragObj = null;
            }
        }

    }

    public override void TouchMovedEvent()
    {
        if (dragState != DragState.Drag)
            return;

        if (pickObj.activeSelf == true)
        {
            Sc_SceneManager.Instance.inputManager.EventDragMove(ref pickObj);

            if (collisionDetect.IsCollision() == true)
            {
				collisionDetect.SetEnterState (false);
				collisionDetect.SetStayState (false);

                GameObject obj = collisionDetect.CollisionObj();

                // Only the outline with the piece's own name accepts it, and only within
                // fMatchDistance: 0.15 units away counts, while 0.25 does not.
                if (obj.name.Equals(dragObj.name) == false)
                    return;

                if (Vector2.Distance((Vector2)pickObj.transform.position, (Vector2)obj.transform.position) > fMatchDistance)
                    return;


                isAniDrop = false;
                eventController.PlayAudio(6);

                // Stops the lift animation so it no longer changes the floating object once it is
                // hidden.
                StopCoroutine(toggleCor);

                obj.GetComponent<SpriteRenderer>().enabled = true;
                // Turning the collider off keeps a filled outline from matching again.
                obj.GetComponent<BoxCollider2D>().enabled = false;

                pickObj.SetActive(false);
                // The piece is hidden along with its slot; Init turns both back on for a replay.
                dragObj.SetActive(false);
                dragObj = null;


                Animator tempAni = obj.transform.parent.GetComponent<Animator>();

                tempAni.Rebind();
                tempAni.Play(obj.transform.parent.name + "_on");

                --nPuzzleCount;

                scroll.Reposition();

                if(nPuzzleCount == 0)
                {
                    StartCoroutine(ShowCorResult());

                }

                return;
            }
        }

        // With no piece lifted, moves scroll the tray only if the touch began on it.
        if (isDragScroll == false)
            return;

        Sc_SceneManager.Instance.inputManager.OnTouchScreen();
        scroll.DragScroller();
    }

    public override void TouchEndedEvent()
    {

        if (isDragScroll == true)
        {
            Sc_SceneManager.Instance.inputManager.OnTouchScreen();

            // A release that moved more than 5 in y on the last step keeps the tray moving.
            if (Mathf.Abs(Sc_SceneManager.Instance.inputManager.GetDeltaPosPre().y) > 5f)
                scroll.ScrollVelocity();
        }

        isDragScroll = false;
        dragState = DragState.None;

        // After a match dragObj is null, so only an unplaced piece goes back.
        if (!dragObj)
            return;

        eventController.PlayAudio(7);

        StopCoroutine(toggleCor);
        // Sends the copy back to the slot's position and rotation and to the earlier scale;
        // AniCorToggle then hides it and shows the slot.
        toggleCor = AniCorToggle(turnBackTrans.position, turnBackTrans.rotation, turnBackTrans.localScale);
        StartCoroutine(toggleCor);
    }

    public override void TouchCancleEvent()
    {

    }

    public override void TouchStayEvent()
    {

    }

    #region COROUTINE

    /// <summary>
    /// Blocks touches until the tray's intro animation has played once, then turns that animator
    /// off and passes the group's resting position to the scroll view.
    /// </summary>
    IEnumerator AniCorFrist()
    {
        isAniDrop = true;

        WaitForEndOfFrame eofWait = new WaitForEndOfFrame();
        GameObject scrollObjGroup = GameObject.Find("gm05_bones_in");

        Animator firstAni = scrollObjGroup.GetComponent<Animator>();

        while (true)
        {
            if (firstAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
                break;

            yield return eofWait;
        }

        firstAni.enabled = false;

        scroll.SetSlotGroupPos(scrollObjGroup.transform.position);
        isAniDrop = false;
    }


    /// <summary>
    /// Waits a second after the last piece, plays clip 8, hides the background and the outlines,
    /// and plays the result animation; at 20% it plays the clip indexed by the language, and when
    /// the animation is done it gives the stamp.
    /// </summary>
    IEnumerator ShowCorResult()
    {
        WaitForEndOfFrame eofWait = new WaitForEndOfFrame();

        bool isFirst = false;

        yield return new WaitForSeconds(1f);

        eventController.PlayAudio(8);

        GameObject.Find("gm05_boneBg").SetActive(false);


        puzzleTarget.SetActive(false);
        resultObj.SetActive(true);

        Animator resultAni = resultObj.GetComponent<Animator>();

        while (true)
        {
            if(resultAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.2f && isFirst == false)
            {
                isFirst = true;

                eventController.PlayAudio(Sc_SceneManager.Instance.GetLanguage());
            }

            if (resultAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
                break;
            
            yield return eofWait;
        }

        ActiveStamp();
    }

    /// <summary>
    /// Moves the floating object toward the given pose in steps of 0.1, each a Slerp from where it
    /// is now, so it eases in and ends on the target. Position follows only after the release; if
    /// the touch has ended when the loop finishes, the copy is hidden and the slot is shown again.
    /// </summary>
    IEnumerator AniCorToggle(Vector3 pos, Quaternion rot, Vector3 scale)
    {
        isAniDrop = true;

        float fT = 0;
        Transform tempTrans = pickObj.transform;
        WaitForSeconds wait = new WaitForSeconds(fToggleAniTime);

        while (fT < 1.0f)
        {
            fT += 0.1f;

            if (dragState == DragState.None)
                tempTrans.position = Vector3.Slerp(tempTrans.position, pos, fT);

            tempTrans.rotation = Quaternion.Slerp(tempTrans.rotation, rot, fT);
            tempTrans.localScale = Vector3.Slerp(tempTrans.localScale, scale, fT);


            yield return wait;
        }

        if (dragState == DragState.None)
        {
            pickObj.SetActive(false);
            dragObj.transform.parent.gameObject.SetActive(true);
        }


        isAniDrop = false;

    }
    #endregion
}
