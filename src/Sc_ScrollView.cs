using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The skeleton puzzle's vertical tray: the finger drags the slot group up and down within its
/// bounds, a fast release glides on, a glide past an end springs back, and the active slots close
/// the gap a placed piece leaves.
/// </summary>
public class Sc_ScrollView : MonoBehaviour
{
    #region Variable
    private const int nFpsRate = 60;
    private const float fSpringTime = 0.2f;

    // The tray's slots (its children, top to bottom), moved as one group.
    public Transform slotGroup;
    // Slots the tray shows at once: the group scrolls up until the last active slot shows.
    public int nShowCount = 4;

    private List<Vector3> lstSlotOffset = new List<Vector3>();
    private Vector3 vBasePos;
    private IEnumerator scrollCor;
    private bool isSpring;
    #endregion

    #region Custom_Function
    public bool IsSpring()
    {
        return isSpring;
    }

    /// <summary>
    /// The start position of the group; the slots' places are taken from here for Reposition.
    /// </summary>
    public void SetSlotGroupPos(Vector3 pos)
    {
        slotGroup.position = pos;
        vBasePos = pos;

        lstSlotOffset.Clear();
        foreach (Transform slot in slotGroup)
        {
            lstSlotOffset.Add(slot.position - pos);
        }
    }

    /// <summary>
    /// Moves the group by this frame's vertical finger move, kept within the bounds; a running
    /// glide stops, as the finger has caught the tray.
    /// </summary>
    public void DragScroller()
    {
        if (scrollCor != null)
        {
            StopCoroutine(scrollCor);
            isSpring = false;
            scrollCor = null;
        }

        SetGroupY(Mathf.Clamp(slotGroup.position.y + GetTouchDeltaY(), GetMinY(), GetMaxY()));
    }

    public void ScrollVelocity()
    {
        if (scrollCor != null)
        {
            StopCoroutine(scrollCor);
            isSpring = false;
        }

        scrollCor = ScrollCorVelocity(GetTouchDeltaY());
        StartCoroutine(scrollCor);
    }

    /// <summary>
    /// Active slots take the slots' places in order, closing the gap of a hidden one; a group left
    /// past the shorter bounds springs back.
    /// </summary>
    public void Reposition()
    {
        int nIndex = 0;
        foreach (Transform slot in slotGroup)
        {
            if (slot.gameObject.activeSelf == false)
                continue;

            slot.position = slotGroup.position + lstSlotOffset[nIndex++];
        }

        SpringBack();
    }

    /// <summary>
    /// The finger's move of this frame in world units, so the group follows the finger.
    /// </summary>
    private float GetTouchDeltaY()
    {
        Vector2 vLast, vCurr, vDelta;
        Sc_SceneManager.Instance.GetTouchPos(out vLast, out vCurr, out vDelta);

        return Camera.main.ScreenToWorldPoint(vCurr).y - Camera.main.ScreenToWorldPoint(vLast).y;
    }

    private float GetMinY()
    {
        return vBasePos.y;
    }

    private float GetMaxY()
    {
        int nActive = 0;
        foreach (Transform slot in slotGroup)
        {
            if (slot.gameObject.activeSelf)
                nActive++;
        }

        return vBasePos.y + lstSlotOffset[0].y - lstSlotOffset[nActive > nShowCount ? nActive - nShowCount : 0].y;
    }

    private void SetGroupY(float fY)
    {
        Vector3 vPos = slotGroup.position;
        vPos.y = fY;
        slotGroup.position = vPos;
    }

    private void SpringBack()
    {
        if (scrollCor != null)
        {
            StopCoroutine(scrollCor);
            isSpring = false;
            scrollCor = null;
        }

        float fY = slotGroup.position.y;
        float fInY = Mathf.Clamp(fY, GetMinY(), GetMaxY());

        if (fY == fInY)
            return;

        scrollCor = ScrollCorSpring(fY, fInY);
        StartCoroutine(scrollCor);
    }
    #endregion

    #region COROUTINE
    IEnumerator ScrollCorVelocity(float fVelocity)
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        float fT = 0f;

        // The release speed eases to a stop over at most a second, one step a frame; the first
        // step past an end ends the glide.
        for (int i = 0; i < nFpsRate; i++)
        {
            fT += 1.0f / nFpsRate;
            yield return wait;

            SetGroupY(slotGroup.position.y + Mathf.Lerp(fVelocity, 0f, fT));

            if (slotGroup.position.y < GetMinY() || slotGroup.position.y > GetMaxY())
                break;
        }

        scrollCor = null;
        SpringBack();
    }

    IEnumerator ScrollCorSpring(float fFrom, float fTo)
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        float fT = 0f;

        isSpring = true;

        while (fT < 1.0f)
        {
            fT = Mathf.Clamp01(fT + Time.deltaTime / fSpringTime);
            SetGroupY(Mathf.Lerp(fFrom, fTo, fT));

            yield return wait;
        }

        isSpring = false;
        scrollCor = null;
    }
    #endregion
}
