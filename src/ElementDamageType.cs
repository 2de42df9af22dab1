/// <summary>
/// Numbered from 1 as GetElementDmpMultplier's note reads them: 1 fire, 2 ice, 3 thunder, 4 dark.
/// </summary>
public enum ElementDamageType
{
    Fire = 1,
    Ice,
    Thunder,
    Dark,
    Chaos,
}
