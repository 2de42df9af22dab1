/// <summary>
/// Carries only the ResourceType that was modified, set through its constructor.
/// </summary>
public struct PlayerResourceModifyEvent
{
    public ResourceType ResourceType;
    public PlayerResourceModifyEvent(ResourceType resourceType)
    {
        ResourceType = resourceType;
    }
}
