/// <summary>
/// Item built from a config with a fixed price of 1 and its own amount field.
/// </summary>
[System.Serializable]
public class Litter : Item
{
    public int Amount;

    public Litter(ItemConfigSO itemConfig, int amount)
    {
        ItemID = itemConfig.ItemID;
        ItemName = itemConfig.ItemName;
        Price = 1;
        Amount = amount;
    }
}
