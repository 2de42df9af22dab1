/// <summary>
/// Which part of the craft panel a slot or change refers to.
/// </summary>
public enum CraftItemType
{
    Item,
    Material,
    Dust,
}
