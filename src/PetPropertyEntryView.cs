/*
 * One pet property entry: SetPetProperty stores the property and shows its localized name, and
 * hovering shows its localized description, looked up from the same stored property.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;

/// <summary>
/// 宠物的属性项
/// 用于在收集到宠物词条是，显示
/// </summary>
public class PetPropertyEntryView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public PetProperty Property;
    public TextMeshProUGUI PropertyNameText;

    /// <summary>
    /// The description key is the property's enum name plus "_PetPropDesc" in GameInfoTable.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        // 用于在显示属性时，显示对应tooltip
        CommonToolTip<string>.ShowToolTip(new LocalizedString("GameInfoTable", $"{Property.ToString()}_PetPropDesc").GetLocalizedString());
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CommonToolTip<string>.HideToolTip();
    }

    /// <summary>
    /// 用于设置词缀
    /// </summary>
    /// <param name="petProperty"></param>
    public void SetPetProperty(PetProperty petProperty, int count = 1)
    {
        Property = petProperty;
        // The name key uses "_PetPropName"; a count above 1 appends a suffix, e.g. 3 gives " ×3",
        // while 1 or less adds nothing.
        PropertyNameText.text = new LocalizedString("GameInfoTable", $"{Property.ToString()}_PetPropName").GetLocalizedString() + (count > 1 ? $" ×{count}" : "");
    }
}
