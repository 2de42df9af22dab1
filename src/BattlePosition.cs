using System;

/// <summary>
/// A slot on the battlefield: its display group and its index in that group. Compared by value,
/// so a display's stored position matches the position of the unit standing there.
/// </summary>
[Serializable]
public struct BattlePosition : IEquatable<BattlePosition>
{
    public BattleUnitDisplayType DisplayType;
    public int Position;

    public BattlePosition(BattleUnitDisplayType displayType, int position)
    {
        DisplayType = displayType;
        Position = position;
    }

    public bool Equals(BattlePosition other)
    {
        return DisplayType == other.DisplayType && Position == other.Position;
    }

    public override bool Equals(object obj)
    {
        return obj is BattlePosition other && Equals(other);
    }

    public override int GetHashCode()
    {
        return ((int)DisplayType * 397) ^ Position;
    }

    public static bool operator ==(BattlePosition left, BattlePosition right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(BattlePosition left, BattlePosition right)
    {
        return !left.Equals(right);
    }
}
