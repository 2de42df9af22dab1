using System;
using UnityEngine;

// A simple buyback entry: stores the item and the amount sold.
[Serializable]
public class BuybackEntry
{
    /// <summary>
    /// Marked [Serializable] so Unity saves this entry with its owner.
    /// </summary>
    public Item Item;
    public int Amount;
    public int Gold;
}
