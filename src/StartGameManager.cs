/*
 * Start-screen controller. It shows the application version, sets the game state to StartScreen,
 * and offers buttons that fade to the main scene, open settings or quit.
 */
using UnityEngine;
using QFramework;
using UnityEngine.UI;
using UnityEngine.Video;
using TMPro;

public class StartGameManager : MonoBehaviour, IController
{
    public TextMeshProUGUI VersionText;
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void Start()
    {
        VersionText.text = "Version " + Application.version;
        GameCore.GameState.Value = GameStates.StartScreen;
    }

    public void Update()
    {
        // Keys are ignored while a text field has focus, so pressing Escape there does not skip
        // the movie.
        if (UIInputFocusUtils.IsTextInputFocused())
        {
            return;
        }
        // Escape skips the start movie, going straight to the fade into the main scene.
        if (GameCore.GameState.Value == GameStates.StartMovie && Input.GetKeyDown(KeyCode.Escape))
        {
            LoadMainScene();
        }
    }
    public void LoadMainScene()
    {
        ScreenSwitchManager.Instance.StartFadeToBlack(SceneType.MainScene);
    }

    public void SettingBtnOnClick()
    {
        SystemManager.instance.ShowSettingPanel();
    }

    public void QuitBtnOnClick()
    {
        SystemManager.instance.QuitGame();
    }
}
