/*
 * Serializable bundle of support gem UI images, plus the sprites for locked and unlocked gems.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public struct SupportGemInformation
{
    // Support Gems
    public Image[] SupportGemIcons;
    public Image[] SupportGemBorderIcons;
    public Sprite LockedSupportGemIcon;
    public Sprite UnlockedSupportGemIcon;
}
