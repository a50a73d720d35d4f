/*
 * Keeps one instance of a prefab as a child of this transform: Attach rebuilds that child only
 * when a different prefab arrives, and passing null removes it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[AddComponentMenu("NGUI/Examples/Item Attachment Point")]
public class InvAttachmentPoint : MonoBehaviour
{
    public InvBaseItem.Slot slot;
    GameObject mPrefab;
    GameObject mChild;

    public GameObject Attach(GameObject prefab)
    {
        // Passing the current prefab again returns the existing child without rebuilding it.
        if (mPrefab != prefab)
        {
            mPrefab = prefab;

            if(mChild != null)
                Destroy(mChild);

            if (mPrefab != null)
            {
                Transform trans = transform;
                mChild = Instantiate(mPrefab, trans.position, trans.rotation);
                Transform ct = mChild.transform;
                ct.parent = trans;
                ct.localPosition = Vector3.zero;
                ct.localRotation = Quaternion.identity;
                ct.localScale = Vector3.one;
            }
        }
        return mChild;
    }
}
