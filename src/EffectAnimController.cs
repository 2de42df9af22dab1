/*
 * Receives animation events to tell the parent skill effect it finished, or to remove the root
 * object.
 */
using QFramework;
using UnityEngine;

public class EffectAnimController : MonoBehaviour
{
    public SkillEffectView Parent;
    public GameObject RootObject;
    public void EffectEndAction()
    {
        Parent.EffectFinished(); 
    }

    public void DestorySelf()
    {
        RootObject.DestroySelfGracefully();
    }
}
