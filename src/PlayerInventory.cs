/*
 * Keeps the player's items in a flat list and in three per-type lists ordered by tier, indexed by
 * the ItemType value, and tracks the selected item. Navigation goes through ChangeSelection, which
 * finds the next non-empty type and hands off to Select for clamping. AddItem merges stacks by
 * name, and Remove moves the selection before deleting. The selectedChanged, selectedUsed and
 * selectedRunout flags are set here or by Item.Use and cleared by PlayerHUD.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerInventory
{
    //When rotated, item types are browsed vertically and items within a type horizontally.
    public static bool rotatedInventory = true;

    public Item selected;
    public bool selectedChanged;
    public bool selectedUsed;
    public bool selectedRunout;

    public Vector2 lastChangeDirection;

    //All Items
    public List<Item> items;
    //Items sorted by type
    public List<Item>[] itemsSorted;

    /// <summary>
    /// Reused by every GetPosibleChanges call, so the returned array is overwritten by the next
    /// call.
    /// </summary>
    private bool[] dirs = new bool[4];

    public PlayerInventory()
    {
        items = new List<Item>();
        itemsSorted = new List<Item>[3];
        for (int i = 0; i < itemsSorted.Length; i++)
        {
            itemsSorted[i] = new List<Item>();
        }
    }

    /// <summary>
    /// In rotated mode, 1 and 3 mean the next and previous item of the same type, and 0 and 2 the
    /// next and previous non-empty type; unrotated swaps the pairs. Rotated example: the first of
    /// two items, with later types empty and an earlier one filled, gives [false, true, true,
    /// false].
    /// </summary>
    public bool[] GetPosibleChanges()
    {
        dirs[0] = false;
        dirs[1] = false;
        dirs[2] = false;
        dirs[3] = false;
        if (selected == null)
        {
            return dirs;//Return no possible changes.
        }
        int typeI = (int)selected.type; //important
        List<Item> itemL = itemsSorted[typeI];
        int itemIndex = itemL.IndexOf(selected);

        if (rotatedInventory)
        {
            dirs[1] = itemIndex < itemL.Count - 1;
            dirs[3] = itemIndex > 0;
            dirs[0] = CanChangeSideways(typeI, 1);
            dirs[2] = CanChangeSideways(typeI, -1);
        }
        else
        {
            dirs[0] = itemIndex < itemL.Count - 1;
            dirs[2] = itemIndex > 0;
            dirs[1] = CanChangeSideways(typeI, 1);
            dirs[3] = CanChangeSideways(typeI, -1);
        }
        return dirs;
    }

    private bool CanChangeSideways(int index, int direction)
    {
        if (direction > 0)
        {
            for (int i = index + 1; i < itemsSorted.Length; i++)
            {
                if (itemsSorted[i].Count > 0)
                {
                    return true;
                }
            }
        }
        else
        {
            for (int i = index - 1; i >= 0; i--)
            {
                if (itemsSorted[i].Count > 0)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public List<Item> GetSortedItems()
    {
        // Returns null rather than an empty list when there are no items; otherwise the items
        // grouped by type, then by tier.
        if (this.items.Count < 1)
        {
            return null;
        }

        List<Item> items = new List<Item>();
        foreach (var typeList in itemsSorted)
        {
            items.AddRange(typeList);
        }

        return items;
    }

    //Overall change 
    public Item ChangeSelection(int typeDelta, int indexDelta)
    {
        if (selected != null)
        {
            lastChangeDirection = new Vector2(typeDelta, indexDelta);
            // Rotated, the first argument moves within the type and the second across types;
            // lastChangeDirection keeps them unswapped.
            if (rotatedInventory)
            {
                var itemp = indexDelta;
                indexDelta = typeDelta;
                typeDelta = itemp;
            }

            int typeI = (int)selected.type; //important
            List<Item> itemL = itemsSorted[typeI];
            int itemIndex = itemL.IndexOf(selected);

            // Steps from the neighbouring type in typeDelta's direction to the first non-empty
            // one; if there is none, the type stays. With typeDelta 0 it stops at once on the
            // current type, which holds the selection.
            for (int i = typeI + typeDelta; i < itemsSorted.Length && i >= 0; i += typeDelta)
            {
                if (itemsSorted[i].Count > 0)
                {
                    typeI = i;
                    break;
                }
            }

            // The old index carries over and Select clamps it, so index 3 moving into a type of
            // two items picks index 1, and a move past either end returns the same item.
            return Select((ItemType)typeI, itemIndex + indexDelta);
        }
        return null;
    }

    public Vector2Int GetSelectedIndex()
    {
        if (selected != null)
        {
            int typeI = (int)selected.type;
            return new Vector2Int(typeI, itemsSorted[typeI].IndexOf(selected));
        }
        else
        {
            return Vector2Int.one * -1;
        }
    }

    //Directly selection
    public Item Select(ItemType type, int index)
    {
        int typeI = (int)type;
        int maxIndex = itemsSorted.Length;
        // The type is clamped to the three lists; an empty list clears the selection and still
        // flags a change.
        typeI = Mathf.Clamp(typeI, 0, maxIndex - 1);
        List<Item> itemL = itemsSorted[typeI];

        if (itemL.Count < 1)
        {
            selectedChanged = true;
            selected = null;
            return null;
        }

        index = Mathf.Clamp(index, 0, itemL.Count - 1);

        var item = itemL[index];
        if (item != selected)
        {
            selectedChanged = true;
            selected = item;
        }
        return selected;
    }

    public int GetQuantity(string name)
    {
        for (int i = 0; i < items.Count; i++)
        {
            Item item = items[i];
            if (item.name == name)
            {
                return item.Quantity;
            }
        }
        return 0;
    }

    public void AddItem(Item item)
    {
        //Try add to existing
        for (int i = 0; i < items.Count; i++)
        {
            Item current = items[i];
            // Stacks merge by name alone; the incoming object is not kept, and the summed count
            // goes through the clamp, so anything past maxObjects is dropped.
            if (current.name == item.name)
            {
                current.Quantity += item.Quantity;
                selectedChanged = true;
                lastChangeDirection = Vector2.zero;
                selected = current;
                return;
            }
        }
        //Add new item
        item.Quantity = item.Quantity;
        items.Add(item);
        AddSorted(item);
        selectedChanged = true;
        lastChangeDirection = Vector2.zero;
        selected = item;
    }

    private void AddSorted(Item item)
    {
        List<Item> itemL = itemsSorted[(int)item.type];
        for (int i = 0; i < itemL.Count; i++)
        {
            Item current = itemL[i];
            // Inserts before the first higher tier, so equal tiers stay in arrival order: adding
            // tier 2 to [1, 2, 3] gives [1, 2, 2, 3] with the new one third.
            if (current.tier > item.tier)
            {
                itemL.Insert(i, item);
                return;
            }
        }
        //Add last, biggest alpha tier
        itemL.Add(item);
    }

    public void Remove(Item item)
    {
        int typeI = (int)item.type;
        // The index is taken before the selection moves; moving the selection doesn't change the
        // lists, so it stays valid for RemoveAt.
        int itemIndex = itemsSorted[typeI].IndexOf(item);
        if (selected == item)
        {
            selectedRunout = true;
            if (items.Count == 1)//Counting stating that this item is already in the list...
            {
                selected = null;
                selectedChanged = true;
            }
            else if (rotatedInventory)
            {
                // Both branches try the previous item, the next item, the next type and then the
                // previous type, and stop at the first move that lands on another item; the last
                // move tried is left in lastChangeDirection for the HUD.
                if (ChangeSelection(-1, 0) == item
                    &&
                    ChangeSelection(1, 0) == item
                    &&
                    ChangeSelection(0, 1) == item
                    &&
                    ChangeSelection(0, -1) == item)
                {
                    //If it isn't able to change, means there are no other items than the one to remove.
                    selected = null;
                }
            }
            else if (ChangeSelection(0, -1) == item
                     &&
                     ChangeSelection(0, 1) == item
                     &&
                     ChangeSelection(1, 0) == item
                     &&
                     ChangeSelection(-1, 0) == item)
            {
                //If it isn't able to change, means there are no other items than the one to remove.
                selected = null;
            }
        }
        items.Remove(item);
        itemsSorted[typeI].RemoveAt(itemIndex);
    }
}
