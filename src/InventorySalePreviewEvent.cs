/// <summary>
/// Sent when the batch-sale selection changes, so the bag redraws its sale highlights.
/// </summary>
public struct InventorySalePreviewEvent
{
}
