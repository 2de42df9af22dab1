/// <summary>
/// Picks whether the target is enemies, 0, or allies, 1.
/// </summary>
public enum TargetType 
{ 
    Enemy = 0, 
    Ally = 1,
}
