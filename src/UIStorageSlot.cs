/*
 * Follows the same pattern for a numbered slot of a UIItemStorage: without storage the slot reads
 * empty, and Replace returns the given item.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Examples/UI Storage Slot")]
public class UIStorageSlot : UIItemSlot
{
    public UIItemStorage storage;
    public int slot = 0;

    override protected InvGameItem observedItem
    {
        get
        {
            return (storage != null) ? storage.GetItem(slot) : null;
        }
    }

    override protected InvGameItem Replace(InvGameItem item)
    {
        return (storage != null) ? storage.Replace(slot, item) : item;
    }
}
