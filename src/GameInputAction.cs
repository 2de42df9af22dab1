using System;
using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions. The ItemToolTip map holds DetailInfo (Alt shows the item's details)
/// and CompareInfo (Shift shows the comparison with the equipped item); its actions raise events
/// only while enabled.
/// </summary>
public class GameInputAction : IDisposable
{
    private readonly InputAction _ItemToolTipDetailInfo;
    private readonly InputAction _ItemToolTipCompareInfo;

    public GameInputAction()
    {
        _ItemToolTipDetailInfo = new InputAction("DetailInfo", InputActionType.Button, "<Keyboard>/alt");
        _ItemToolTipCompareInfo = new InputAction("CompareInfo", InputActionType.Button, "<Keyboard>/shift");
    }

    public ItemToolTipActions ItemToolTip => new ItemToolTipActions(this);

    public void Enable()
    {
        _ItemToolTipDetailInfo.Enable();
        _ItemToolTipCompareInfo.Enable();
    }

    public void Disable()
    {
        _ItemToolTipDetailInfo.Disable();
        _ItemToolTipCompareInfo.Disable();
    }

    public void Dispose()
    {
        _ItemToolTipDetailInfo.Dispose();
        _ItemToolTipCompareInfo.Dispose();
    }

    public struct ItemToolTipActions
    {
        private readonly GameInputAction _Wrapper;

        public ItemToolTipActions(GameInputAction wrapper)
        {
            _Wrapper = wrapper;
        }

        public InputAction DetailInfo => _Wrapper._ItemToolTipDetailInfo;
        public InputAction CompareInfo => _Wrapper._ItemToolTipCompareInfo;
    }
}
