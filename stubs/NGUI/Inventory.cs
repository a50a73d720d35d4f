// Stand-in for NGUI's inventory example classes (items, item databases, equipment, storage, item
// slots), written from what the project's inventory scripts call: an item database lists base
// items by id; equipment keeps one item per slot and puts the item's model on the attachment
// points of that slot; a storage keeps items by slot number; an item slot shows its item's icon
// and, on click, swaps it with the item held by the player.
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

    public int id;
    public Slot slot;
    public string iconName;
    /// <summary>The model put on the equipment's attachment points of this slot.</summary>
    public GameObject attachment;
    public int minItemLevel = 1;
    public int maxItemLevel = 50;
}

public class InvGameItem
{
    /// <summary>Twelve grades, 0 to 11; the scripts cast a number to it.</summary>
    public enum Quality
    {
        Broken,
    }

    public Quality quality;
    public int itemLevel;
    public int id;
    public InvBaseItem baseItem;

    public InvGameItem(int id, InvBaseItem bi)
    {
        this.id = id;
        baseItem = bi;
    }
}

public class InvDatabase : MonoBehaviour
{
    private static List<InvDatabase> enabledDatabases = new List<InvDatabase>();

    /// <summary>The enabled databases, in the order they were enabled.</summary>
    public static InvDatabase[] list { get { return enabledDatabases.ToArray(); } }

    public List<InvBaseItem> items = new List<InvBaseItem>();

    private void OnEnable() { enabledDatabases.Add(this); }
    private void OnDisable() { enabledDatabases.Remove(this); }

    /// <summary>The first item with this id in the enabled databases; null when none has it.</summary>
    public static InvBaseItem FindByID(int id32)
    {
        foreach (InvDatabase db in enabledDatabases)
        {
            foreach (InvBaseItem item in db.items)
            {
                if (item.id == id32)
                {
                    return item;
                }
            }
        }
        return null;
    }
}

public class InvEquipment : MonoBehaviour
{
    private Dictionary<InvBaseItem.Slot, InvGameItem> equipped = new Dictionary<InvBaseItem.Slot, InvGameItem>();

    public InvGameItem GetItem(InvBaseItem.Slot slot)
    {
        return equipped.TryGetValue(slot, out InvGameItem item) ? item : null;
    }

    /// <summary>
    /// Puts the item (or nothing) in the slot and returns what was there. An item made for another
    /// slot is refused: it is handed back and the slot stays as it was.
    /// </summary>
    public InvGameItem Replace(InvBaseItem.Slot slot, InvGameItem item)
    {
        if (slot == InvBaseItem.Slot.None || (item != null && item.baseItem.slot != slot))
        {
            return item;
        }
        InvGameItem previous = GetItem(slot);
        equipped[slot] = item;
        Attach(transform, slot, item != null ? item.baseItem.attachment : null);
        return previous;
    }

    /// <summary>Puts the item in its own slot; returns the item it took off.</summary>
    public InvGameItem Equip(InvGameItem item)
    {
        return Replace(item.baseItem.slot, item);
    }

    /// <summary>
    /// Hands the model to the attachment points of the slot below this object: the project's
    /// InvAttachmentPoint scripts, reached by name as Unity reaches a script's message.
    /// </summary>
    private static void Attach(Transform t, InvBaseItem.Slot slot, GameObject model)
    {
        foreach (Component c in t.GetComponents<Component>())
        {
            if (c.GetType().Name == "InvAttachmentPoint" && (InvBaseItem.Slot)c.GetType().GetField("slot").GetValue(c) == slot)
            {
                Engine.Call(c, "Attach", model);
            }
        }
        foreach (Transform child in t)
        {
            Attach(child, slot, model);
        }
    }
}

public class UIItemStorage : MonoBehaviour
{
    private List<InvGameItem> items = new List<InvGameItem>();

    public InvGameItem GetItem(int slot)
    {
        return slot >= 0 && slot < items.Count ? items[slot] : null;
    }

    /// <summary>Puts the item in the slot and returns what was there.</summary>
    public InvGameItem Replace(int slot, InvGameItem item)
    {
        while (items.Count <= slot)
        {
            items.Add(null);
        }
        InvGameItem previous = items[slot];
        items[slot] = item;
        return previous;
    }
}

public abstract class UIItemSlot : MonoBehaviour
{
    /// <summary>The item the player has picked up and carries to another slot.</summary>
    private static InvGameItem held;

    public UISprite icon;

    protected abstract InvGameItem observedItem { get; }
    protected abstract InvGameItem Replace(InvGameItem item);

    private void Update()
    {
        if (icon != null)
        {
            InvGameItem item = observedItem;
            icon.spriteName = item != null ? item.baseItem.iconName : null;
        }
    }

    private void OnClick()
    {
        held = Replace(held);
    }
}
