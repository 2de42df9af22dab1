/*
 * Keeps the vertical scrollbar's handle size at zero by resetting it after the base ScrollRect's
 * LateUpdate and Rebuild recompute it.
 */
using UnityEngine;
using UnityEngine.UI;

public class FixScrollRect : ScrollRect
{
	protected override void LateUpdate()
	{
		base.LateUpdate();
		if (verticalScrollbar)
		{
			verticalScrollbar.size = 0; 
		}
	}
    //强行隐藏滚动条
    public override void Rebuild(CanvasUpdate executing)
	{
		base.Rebuild(executing);
		if (verticalScrollbar)
		{
			verticalScrollbar.size = 0; // 虚拟强制隐藏滚动条
		}
	}
}
