/*
 * Holds two plain data types for item descriptions. ItemInstruction pairs an item with the
 * inventory type it came from, defaulting to Inventory. RequirementInfo groups the roots and text
 * fields that display attribute and level requirements.
 */
using DG.Tweening;
using QFramework;
using System;
using Random = UnityEngine.Random;
using TMPro;
using UnityEngine;
using MoreMountains.Tools;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using UnityEngine.Localization.Tables;

public struct ItemInstruction
{
	public Item Item;
	public InventoryType InventoryType;
	public ItemInstruction(Item item, InventoryType inventoryType = InventoryType.Inventory)
	{
		Item = item;
		InventoryType = inventoryType;
	}
}

/// <summary>
/// Serializable so its fields can be assigned in the Unity inspector as part of a component.
/// </summary>
[Serializable]
public struct RequirementInfo
{
	public GameObject AttrRequirementRoot;
	public GameObject LevelRequirementRoot;
	public TextMeshProUGUI AttributeRequireText;
	public TextMeshProUGUI LevelRequireText;
	public RequirementInfo(GameObject attributeRequirementRoot, GameObject levelRequirementRoot, TextMeshProUGUI attributeRequireText, TextMeshProUGUI levelRequireText)
	{
		AttrRequirementRoot = attributeRequirementRoot;
		LevelRequirementRoot = levelRequirementRoot;
		AttributeRequireText = attributeRequireText;
		LevelRequireText = levelRequireText;
	}
}
