// Stand-in for NGUI's inventory example classes (items, item database, equipment, item slots),
// written from what the project's inventory scripts call.
using System.Collections.Generic;
using UnityEngine;

public class InvBaseItem
{
    public enum Slot
    {
        None,
        Weapon,
        Shield,
        Body,
    }

    public int minItemLevel = 1;
    public int maxItemLevel = 50;
}

public class InvGameItem
{
    public enum Quality
    {
        Broken,
    }

    public Quality quality;
    public int itemLevel;

    public InvGameItem(int id, InvBaseItem bi) { }
}

public class InvDatabase : MonoBehaviour
{
    public static InvDatabase[] list { get { return new InvDatabase[0]; } }

    public List<InvBaseItem> items = new List<InvBaseItem>();

    public static InvBaseItem FindByID(int id32) { return null; }
}

public class InvEquipment : MonoBehaviour
{
    public InvGameItem GetItem(InvBaseItem.Slot slot) { return null; }
    public InvGameItem Replace(InvBaseItem.Slot slot, InvGameItem item) { return null; }
    public InvGameItem Equip(InvGameItem item) { return null; }
}

public abstract class UIItemSlot : MonoBehaviour
{
    protected abstract InvGameItem observedItem { get; }
    protected abstract InvGameItem Replace(InvGameItem item);
}

public class UIItemStorage : MonoBehaviour
{
    public InvGameItem GetItem(int slot) { return null; }
    public InvGameItem Replace(int slot, InvGameItem item) { return null; }
}
