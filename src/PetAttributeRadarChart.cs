/*
 * Draws a closed radar polygon of the Attributes values with a LineRenderer and labels each axis
 * with its localized growth type and growth label. SetPetAttributeRadarChart copies new levels in
 * and redraws, and OnEnable redraws with the current values.
 */
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using UnityEngine.Localization;

public class PetAttributeRadarChart : MonoBehaviour
{
    public LineRenderer AttributeRenderer;
    public float Radius;
    public float BaseValue;
    public TextMeshProUGUI[] AttributeGrowthsText;
    public float[] Attributes = new float[6];
    
    void OnEnable()
    {
        UpdateAttributes();
    }

    public void SetPetAttributeRadarChart(int[] statsGrowthLevels)
    {
        for (int i = 0; i < statsGrowthLevels.Length; i++)
        {
            Attributes[i] = statsGrowthLevels[i];
        }

        UpdateAttributes();
    }

    void UpdateAttributes()
    {
        AttributeRenderer.loop = true;
        AttributeRenderer.positionCount = Attributes.Length;

        // Axes are evenly spaced from angle 0; with 6 values each step is 60 degrees. A value v
        // lies v * Radius + BaseValue out, so level 2 with Radius 10 and BaseValue 5 lands 25
        // units from the center.
        float angleStep = (2 * Mathf.PI) / Attributes.Length;

        for (int i = 0; i < Attributes.Length; i++)
        {
            float attributeValue = Attributes[i] * Radius + BaseValue;

            float x = Mathf.Cos(angleStep * i) * attributeValue;
            float y = Mathf.Sin(angleStep * i) * attributeValue;

            AttributeRenderer.SetPosition(i, new Vector3(x, y, 0));
            string potentialLabel = PetCultivationRules.GetPetStatsGrowthLabel((int)Attributes[i]);
            // The axis index is cast to PetStatsGrowthType to build the label key, so label order
            // follows that enum.
            AttributeGrowthsText[i].text = new LocalizedString("GameInfoTable", ((PetStatsGrowthType)i).ToString() + "_PetAttrGrowthName").GetLocalizedString() + "\n" + potentialLabel;
        }
    }
}
