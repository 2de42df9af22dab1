/*
 * A serializable bundle of Unity UI references for an equipment information display: one fill
 * image, three TextMeshPro labels and one hint object.
 */
using System;
using UnityEngine.UI;
using UnityEngine;
using TMPro;


[Serializable]
public struct EquipmentInformation
{
    public Image PotionFill;
    public TextMeshProUGUI EquipmentBaseInfoText;
    public TextMeshProUGUI EquipmentBaseAttributeText;
    public TextMeshProUGUI EquipmentRequireHint;
    public GameObject TrinketHint;
}
