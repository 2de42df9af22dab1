/// <summary>
/// The three core attributes a talent pick or a requirement names. The values 1..3 index a talent
/// node's attribute modifiers and fit in TalentTreeSerializer's two bits, so keep the order.
/// </summary>
public enum AttributeType
{
    None,
    Strength,
    Dexterity,
    Intelligence,
}
