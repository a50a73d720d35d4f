/*
 * Equips a GameObject once at start: each ID in itemIDs is looked up in InvDatabase, built into an
 * item with a random quality and level, and passed to the InvEquipment, which is added when
 * missing; then the component removes itself.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Examples/Equip Items")]
public class EquipItems : MonoBehaviour
{
    public int[] itemIDs;

    private void Start ()
    {
        if (itemIDs != null && itemIDs.Length > 0)
        {
            InvEquipment eq = GetComponent<InvEquipment>();
            if (eq == null) eq = gameObject.AddComponent<InvEquipment>();

            int maxQuality = 12;

            for (int i = 0, imax = itemIDs.Length; i < imax; ++i)
            {
                int itemID = itemIDs[i];
                InvBaseItem bi = InvDatabase.FindByID(itemID);

                if (bi != null)
                {
                    InvGameItem item = new InvGameItem(itemID, bi);
                    // Random.Range with int arguments excludes the upper bound, so quality is 0 to
                    // 11.
                    item.quality = (InvGameItem.Quality)Random.Range(0, maxQuality);
                    item.itemLevel = NGUITools.RandomRange(bi.minItemLevel, bi.maxItemLevel);
                    eq.Equip(item);
                }
                else Debug.LogWarning("Can't resolve the item ID of " + itemID);
            }
        }
        Destroy(this);
    }
}
