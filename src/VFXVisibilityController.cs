/*
 * Hides or shows the layers in vfxLayerMask on the target camera according to the saved IsBlockVFX
 * setting. This is applied at Start and again on every VFXChangeEvent.
 */
using UnityEngine;
using QFramework;
/// <summary>
/// 控制特效的可见性
/// </summary>
public class VFXVisibilityController : MonoBehaviour,IController
{
    public Camera targetCamera;
    public LayerMask vfxLayerMask;
    void Start()
    {
        if (targetCamera == null) targetCamera = Camera.main;
        ChangeVFXVisibility();
		this.RegisterEvent<VFXChangeEvent>(e =>
		{
			ChangeVFXVisibility();
		}).UnRegisterWhenGameObjectDestroyed(gameObject);
	}
    public void HideVFX()
    {
        // Only the VFX bits change: a culling mask of 0b1111 with a vfx mask of 0b0100 becomes
        // 0b1011, and ShowVFX sets those bits back.
        targetCamera.cullingMask &= ~vfxLayerMask;
    }
    public void ShowVFX()
    {
        targetCamera.cullingMask |= vfxLayerMask;
    }

    public void ChangeVFXVisibility()
    {
        if (this.GetModel<GameCoreModel>().GameSaveData.Settings.IsBlockVFX)
        {
            HideVFX();
        }
        else
        {
            ShowVFX();
        }
    }

	public IArchitecture GetArchitecture()
	{
		return GameCore.Interface;
	}
}
