using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Sc_BrainMaze : Sc_BaseFW
{
    private Sc_DrawPoint line;

    private List<GameObject> lstMapPath;
    private GameObject playerObj;
    private GameObject mapGroup;
    private GameObject startPosObj;
    private GameObject lastPointObj;

    private Animator goalAni;

    private IEnumerator delCor;

    private int nLastPointCount = -1;
    private int nWayPointCount = 0;
    private int nMaxStageCount = 0;
    private int nStageIndex;
    private int nMaxPathCount = 0;

    private const float fTurnBackTime = 0.01f;

    private bool isDraw = false;
    private bool isAni = false;

    public Sc_BrainMaze()
    {}

    public override void Init()
    {
        if (line != null && collisionDetect != null && lstMapPath != null)
        {
            ResetFW();
            return;
        }

        line = GameObject.Find("LineRender").GetComponent<Sc_DrawPoint>();
        line.SetScaleFactor(100f);

        playerObj = GameObject.FindGameObjectWithTag("Player");
        dragObj = playerObj;
        collisionDetect = dragObj.transform.GetChild(0).GetComponent<Sc_CollisionDetect>();

        List<string> lstTag = new List<string> { "Path", "WayPoint", "Outline", "Target"};
        collisionDetect.SetTagList(lstTag);

        mapGroup = GameObject.Find("MapGroup");
        goalAni = GameObject.Find("gm04_bulb").GetComponent<Animator>();

        nMaxStageCount = mapGroup.transform.childCount;

        vMinScreenSize = new Vector2(Screen.width * 0.1f, Screen.height * 0.1f);
        vMaxScreenSize = new Vector2(Screen.width * 0.9f, Screen.height * 0.9f);

        Sc_SceneManager.Instance.inputManager.SetScreenSize(vMinScreenSize, vMaxScreenSize);

        ResetFW();
    }

    public override void ResetFW()
    {
        nStageIndex = Random.Range(0, nMaxStageCount);
        InitMap(nStageIndex);
        collisionDetect.SetEnterState(false);
        collisionDetect.SetStayState(false);
        collisionDetect.SetOutState(false);
    }

    public override void TouchBeganEvent()
    {
        switch (sceneState)
        {
            case SceneState.StickerTime:
                {
                    base.TouchBeganEvent();
                }
                break;
            default:
                {
                    if (isAni || sceneState == SceneState.AnswerTime)
                        return;

                    if (startPosObj.activeInHierarchy)
                    {
                        playerObj.SetActive(true);
                        startPosObj.SetActive(false);
                    }

                    dragObj = Sc_SceneManager.Instance.inputManager.OnClickObj2DByTagInList("Player");
                    if (!dragObj)
                        return;

                    if (!dragObj.CompareTag("Player"))
                        return;

                    playerObj.transform.localScale = new Vector3(2f, 2f, 2f);

                    Sc_SceneManager.Instance.inputManager.EventDragMove(ref dragObj);

                    AddPoint();
                    isDraw = true;
                }
                break;
        }
    }

    public override void TouchMovedEvent()
    {
        if (isDraw == false || sceneState == SceneState.AnswerTime)
            return;

        if (dragObj)
        {
            Sc_SceneManager.Instance.inputManager.EventDragMove(ref dragObj);

            AddPoint();
        }

        if (collisionDetect.IsCollision())
        {
            // 1회성으로만 하기 위함
            collisionDetect.SetEnterState(false);
            collisionDetect.SetStayState(false);

            switch (collisionDetect.CollisionObj().tag)
            {
                case "Outline":
                    if (delCor != null)
                        StopCoroutine(delCor);
                    delCor = null;
                    StartCoroutine(AniCorReturn());
                    break;
                case "WayPoint":
                    nLastPointCount = line.GetPointCount() - 1;
                    nWayPointCount--;
                    lastPointObj = line.GetPointInfo(nLastPointCount - 1).Value.obj;

                    collisionDetect.CollisionObj().tag = "Path";
                    break;
                case "Path":
                    if (delCor != null)
                    {
                        isAni = false;
                        StopCoroutine(delCor);
                        delCor = null;
                    }
                    break;
                case "Target":
                    {
                        if (nWayPointCount > 0)
                            break;

                        GameObject effect = GameObject.Find("Effect");
                        Animator effectAni = effect.transform.GetChild(0).GetComponent<Animator>();

                        effect.transform.position = goalAni.gameObject.transform.position;
                        effect.SetActive(true);
                        effectAni.Rebind();
                        effectAni.Play("gm05_effect");

                        goalAni.Rebind();
                        goalAni.Play("gm04_bulb_on");

                        sceneState = SceneState.AnswerTime;

                        StartCoroutine(ShowResult());
                        if (delCor != null)
                            StopCoroutine(delCor);
                    }
                    break;
            }
        }
        else if (collisionDetect.IsOut())
        {
            collisionDetect.SetOutState(false);

            if (delCor != null)
                StopCoroutine(delCor);

            delCor = DelCor();
            StartCoroutine(delCor);
        }
        
    }

    public override void TouchEndedEvent()
    {
        playerObj.transform.localScale = Vector3.one;

        dragObj = null;
        isDraw = false;
    }

    public override void TouchCancleEvent()
    {
    }

    public override void TouchStayEvent()
    {
    }

    #region 맵 관련
    private void InitMap(int index)
    {
        if (index < 0 || index >= nMaxStageCount)
            return;

        GameObject mapObj = mapGroup.transform.GetChild(nStageIndex).gameObject;
        nStageIndex = index;
        mapObj.SetActive(true);
        lstMapPath = new List<GameObject>();

        Transform tempTrans = mapObj.transform.Find("PathGroup");
        foreach (Transform child in tempTrans)
        {
            if (child.CompareTag("WayPoint"))
                nWayPointCount++;

            lstMapPath.Add(child.gameObject);
        }
        nMaxPathCount = lstMapPath.Count;

        startPosObj = mapObj.transform.Find("Start").gameObject;
        startPosObj.SetActive(false);
        playerObj.transform.position = startPosObj.transform.position;
        StartCoroutine(AniCorFirst());
    }
    #endregion

    #region 그림 그릴 때
    private void AddPoint()
    {
        Vector3 vTouchPosition = Vector3.zero;
        
        // 비율로 따짐 - ... 비율이 이상해서 영역을 등록함
        #if UNITY_EDITOR
            vTouchPosition = Input.mousePosition;
        #elif UNITY_ANDROID || UNITY_IOS
            vTouchPosition = Input.GetTouch(0).position;
        #endif

        vTouchPosition = new Vector2(
														Mathf.Clamp(vTouchPosition.x, vMinScreenSize.x, vMaxScreenSize.x), 
														Mathf.Clamp(vTouchPosition.y, vMinScreenSize.y, vMaxScreenSize.y)
														);
        Vector3 vPosition = Camera.main.ScreenToWorldPoint(vTouchPosition);
        vPosition.z = -1f;
        line.AddPoint(vPosition);
    }

    private void ReturnPoint()
    {
        for (int i = line.GetPointCount(); i > nLastPointCount; i--)
            line.RemovePointByIndex(i);

        isDraw = false;
    }
    #endregion
    #region 코루틴
    private IEnumerator AniCorFirst()
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();

        isAni = true;
        playerObj.SetActive(false);
        startPosObj.SetActive(true);
        eventController.PlayAudio(Sc_SceneManager.Instance.GetLanguage());
        while (true)
        {
            if (goalAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
                break;

            yield return wait;
        }

        playerObj.SetActive(true);
        startPosObj.SetActive(false);
        isAni = false;
    }

    private IEnumerator DelCor()
    {
        yield return new WaitForSeconds(0.5f);
        StartCoroutine(AniCorReturn());
    }

    private IEnumerator AniCorReturn()
    {
        WaitForSeconds wait = new WaitForSeconds(0.05f);
        isDraw = false;
        isAni = true;
        eventController.PlayAudio(6);
        if (line.GetPointCount() > 0)
        {
            playerObj.transform.localScale = Vector3.one;
            for (int i = line.GetPointCount() - 1; i > nLastPointCount; i--)
            {
                GameObject point = line.GetPointInfo(i).Value.obj;
                if (point)
                    playerObj.transform.position = point.transform.position;

                line.RemovePointByIndex(i);
                yield return wait;
            }
        }

        if (lastPointObj)
            playerObj.transform.position = lastPointObj.transform.position;

        isAni = false;
    }

    private IEnumerator ShowResult()
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();

        dragObj.SetActive(false);
        bool isFirst = false;
        while (true)
        {
            if (!isFirst)
                if (goalAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.2f)
                {
                    isFirst = true;
                    eventController.PlayAudio(7 + Sc_SceneManager.Instance.GetLanguage());
                }

            if (goalAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.8f)
                break;

            yield return wait;
        }

        yield return new WaitForSeconds(0.5f);
        
        ActiveStamp();
    }
    #endregion
}
