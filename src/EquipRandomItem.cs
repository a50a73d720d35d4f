using UnityEngine;

[AddComponentMenu("NGUI/Examples/Equip Random Item")]
public class EquipRandomItem : MonoBehaviour
{
    public InvEquipment equipment;

    /// <summary>
    /// Picks from database 0 only; with no equipment or an empty list nothing happens. The list
    /// position is used as the item ID.
    /// </summary>
    private void OnClick ()
    {
        if (equipment == null) return;

        // Get the inventory database, which should contain your random item
        var list = InvDatabase.list[0].items;

        // Make sure the list of items is not empty
        if (list.Count == 0)
        {
            return;
        }

        int maxQuality = 12;
        // Pick a random item
        int random = Random.Range(0, list.Count);
        InvBaseItem bi = list[random];
        // Create the item
        InvGameItem item = new InvGameItem(random, bi);
        // Modify its parameters, just for the sake of an example
        item.quality = (InvGameItem.Quality)Random.Range(0, maxQuality);
        item.itemLevel = NGUITools.RandomRange(bi.minItemLevel, bi.maxItemLevel);

        // Time to put it to action
        equipment.Equip(item);
    }
}
