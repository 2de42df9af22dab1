/// <summary>
/// Sent when the effects-visibility setting changes; listeners read Settings.IsBlockVFX.
/// </summary>
public struct VFXChangeEvent
{
}
