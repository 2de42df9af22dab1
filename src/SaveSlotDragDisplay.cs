/*
 * Keeps one scene-wide drag preview that shows a save slot's character image, name, spec, level
 * and season mark. The first instance registers itself as the static instance and starts hidden,
 * and the static methods fill and show it or hide it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SaveSlotDragDisplay : MonoBehaviour
{
    public RawImage CharacterDisplay;
    public TextMeshProUGUI PlayerNameText;
    public TextMeshProUGUI PlayerSpecText;
    public TextMeshProUGUI PlayerLevelText;
    public GameObject SeasonMark;
    public int MouseOverSaveSlotIdx;
    public static SaveSlotDragDisplay instance;

    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        // Starts at -1, which is outside any valid slot index.
        MouseOverSaveSlotIdx = -1;
        gameObject.SetActive(false);
    }

    public static void ShowDragDisplay(Texture displayTexture, string playerName, string playerSpec, string playerLevel, bool isSeason)
    {
        // Does nothing when no instance has registered yet.
        if (instance == null)
            return;
        instance.CharacterDisplay.texture = displayTexture;
        instance.PlayerNameText.text = playerName;
        instance.PlayerSpecText.text = playerSpec;
        instance.PlayerLevelText.text = playerLevel;
        instance.SeasonMark.SetActive(isSeason);
        instance.gameObject.SetActive(true);
    }

    public static void HideDisplay()
    {
        instance.gameObject.SetActive(false);
    }
}
