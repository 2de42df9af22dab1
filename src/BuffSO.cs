/*
 * Base asset for buff definitions, pairing an icon sprite with the shared BuffConfig settings.
 */
using UnityEngine;

public class BuffSO : ScriptableObject
{
    public Sprite Icon;
    public BuffConfig Config=new BuffConfig();
}
