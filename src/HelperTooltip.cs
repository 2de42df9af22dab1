/*
 * Tooltip for plain strings that writes the content into DisplayText.
 */
using UnityEngine;
using TMPro;

public class HelperTooltip: CommonToolTip<string> {
    
    public TextMeshProUGUI DisplayText;

    public override void SetContent(string content) {
        DisplayText.text=content;
    }

   
}
