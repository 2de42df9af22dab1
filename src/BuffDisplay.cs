/*
 * Writes a buff layer count as text, and does nothing while no text component is assigned.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// 完成层数显示的功能
/// </summary>
public class BuffDisplay : MonoBehaviour
{
    public TextMeshProUGUI BuffLayerText;

    public void SetBuffLayerText(int layer)
    {
        if (BuffLayerText == null)
        {
            return;
        }

        BuffLayerText.text = layer.ToString();
    }
}
