/*
 * Shows a cooldown fraction as an Image fill, clamping the input to between 0 and 1.
 */
using QFramework;
using UnityEngine;
using UnityEngine.UI;

public class SkillCoolDownDisplay : MonoBehaviour
{
    public Image CooldownDisplay;

    public void SetCooldown(float cooldown)
    {
        cooldown = Mathf.Clamp01(cooldown);
        CooldownDisplay.fillAmount = cooldown;
    }
}
