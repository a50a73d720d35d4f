/*
 * Keeps flags for whether objects with one of a given set of tags touch this object, fed by every
 * 2D and 3D trigger and collision callback. Enter, stay and exit events each go to one matching
 * routine, which sets its own flag and remembers the object when the tag matches, and clears the
 * flag when it does not. Until SetTagList supplies a list, all events are ignored and the flags
 * keep their values. Nothing here clears the flags on its own; callers read them with IsEnter,
 * IsStay, IsOut or IsCollision and reset them through the Set methods.
 */
using System.Collections.Generic;
using UnityEngine;
using TheNextFlow.UnityPlugins;

public class Sc_CollisionDetect : MonoBehaviour
{
    /// <summary>
    /// Held by reference from SetTagList, so later changes to the caller's list change what
    /// matches.
    /// </summary>
    List<string> lstCollisonTag = null;
    GameObject collObj = null;
    GameObject outObj = null;
    bool isEnter = false;
    bool isStay = false;
    bool isOut = false;
    // Use this for initialization
    void Start()
    {

    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        DectedEnterTrriger(collision.gameObject);
    }

    private void OnTriggerStay2D(Collider2D collision) 
    {
        DectedStayTrriger(collision.gameObject);
    }
    private void OnTriggerExit2D(Collider2D collision)
    {
        DectedExitTrriger(collision.gameObject);
    }

    private void OnTriggerEnter(Collider other)
    {
        DectedEnterTrriger(other.gameObject);

    }

    private void OnTriggerStay(Collider other)
    {
        DectedStayTrriger(other.gameObject);
    }

    private void OnTriggerExit(Collider other)
    {
        DectedExitTrriger(other.gameObject);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        DectedEnterTrriger(collision.gameObject);
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        DectedStayTrriger(collision.gameObject);
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        DectedExitTrriger(collision.gameObject);
    }

    private void OnCollisionEnter(Collision collision)
    {
        DectedEnterTrriger(collision.gameObject);
    }

    private void OnCollisionStay(Collision collision)
    {
        DectedStayTrriger(collision.gameObject);
    }

    private void OnCollisionExit(Collision collision)
    {
        DectedExitTrriger(collision.gameObject);
    }

    /// <summary>
    /// Tags are compared exactly with string.Equals. Each event decides the flag alone, so a later
    /// enter from an untagged object sets isEnter back to false even while a tagged one is still
    /// inside.
    /// </summary>
    private void DectedEnterTrriger(GameObject other)
    {
        if (lstCollisonTag == null)
            return;

        foreach (string tag in lstCollisonTag)
        {
            if (other.tag.Equals(tag))
            {
                isEnter = true;
                collObj = other;
                return;
            }
        }
        isEnter = false;
    }

    private void DectedStayTrriger(GameObject other)
    {
        if (lstCollisonTag == null)
            return;

        foreach (string tag in lstCollisonTag)
        {
            if (other.tag.Equals(tag))
            {
                isStay = true;
                collObj = other;
                return;
            }
        }
        isStay = false;
    }

    /// <summary>
    /// Exit writes only isOut and outObj; isEnter, isStay and collObj keep their values after a
    /// tagged object leaves.
    /// </summary>
    private void DectedExitTrriger(GameObject other)
    {
        if (lstCollisonTag == null)
            return;

        foreach (string tag in lstCollisonTag)
        {
            if (other.tag.Equals(tag))
            {
                isOut = true;
                outObj = other;
                return;
            }
        }
        isOut = false;
    }

    public void SetTagList(List<string> lst)
    {
        lstCollisonTag = lst;
    }

    public void SetEnterState(bool state)
    {
        isEnter = state;
    }

    public void SetStayState(bool state)
    {
        isStay = state;
    }

    public void SetOutState(bool state)
    {
        isOut = state;
    }

    public bool IsEnter()
    {
        return isEnter;
    }

    public bool IsStay()
    {
        return isStay;
    }

    public bool IsOut()
    {
        return isOut;
    }

    /// <summary>
    /// True when the last enter or the last stay event came from a tagged object.
    /// </summary>
    public bool IsCollision()
    {
        if (isEnter == true || isStay == true)
            return true;
        else
            return false;
    }

    public GameObject CollisionObj()
    {
        return collObj;
    }

    public GameObject OutObj()
    {
        return outObj;
    }
}
