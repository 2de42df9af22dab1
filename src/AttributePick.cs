/*
 * Popup for picking an attribute on a talent node. It hides when the pointer leaves it. A pick, if
 * the item system allows adjustment, replaces the node's earlier choice by learning the talent
 * with the chosen attribute.
 */
using UnityEngine;
using QFramework;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class AttributePick : MonoBehaviour, IController, IPointerExitHandler
{
    public TalentNodeView Parent;
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        gameObject.SetActive(false);
    }

    public void PickAttribute(int attribute)
    {
        if (!this.GetSystem<ItemManageSystem>().CanAdjust())
        {
            return;
        }
        // The node's previous pick is reset first, so relearning with the new attribute replaces
        // the old one.
        this.GetSystem<TalentTreeSystem>().ResetAttributePick(Parent.TalentID, Parent.talentTreeType);
        this.GetSystem<TalentTreeSystem>().LearnTalent(Parent.TalentID, Parent.talentTreeType, (AttributeType)attribute);
        gameObject.SetActive(false);
    }

}
