/// <summary>
/// Sent when the buyback list gains or loses an entry.
/// </summary>
public struct BuybackChangedEvent
{
}
