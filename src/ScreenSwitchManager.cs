/*
 * Singleton that handles screen fades and scene loading. On start it plays the fade-from-black
 * timeline, optionally waiting for the game database to load first. StartFadeToBlack remembers the
 * target scene and plays the fade-to-black timeline. FadeToBlackFinished then passes that scene to
 * fadeToBlackFinishedEvent, whose listeners can call LoadGameScene. The two Finished methods are
 * not called here, so the timeline side must call them.
 */
using System.Collections;
using QFramework;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class ScreenSwitchManager : MonoBehaviour, IController
{
    [Header("Sequences")]
    public CutSceneTimeLine fadeFromBlackTimeline;
    public CutSceneTimeLine fadeToBlackTimeline;

    [Header("Automatic Fade")]
    public bool autoStartSceneWithFadeFromBlack = true;

    [Header("Events")]
    public UnityEvent fadeFromBlackFinishedEvent;
    public UnityEvent<SceneType> fadeToBlackFinishedEvent;
    public bool IsNeedDBLoad = false;
    public static ScreenSwitchManager Instance { get; private set; }

    private SceneType sceneToLoad;

    private void Awake()
    {
        // The first instance wins, and any later duplicate destroys its own GameObject.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }
 

    private void Start()
    {
        if (autoStartSceneWithFadeFromBlack)
        {
            // IsNeedDBLoad delays the fade-in until the database task has finished.
            if (IsNeedDBLoad)
            {
                StartCoroutine(WaitForDBAndFade());
            }
            else
            {
                StartFadeFromBlack();
            }
        }
    }


    private IEnumerator WaitForDBAndFade()
    {
        // 等待数据库加载完成
        GameDBModel dbModel = this.GetModel<GameDBModel>();
        // The condition is checked once per frame. IsCompleted is also true for a faulted or
        // cancelled task, so the fade-in still runs in those cases.
        yield return new WaitUntil(() => dbModel.LoadDBTask.IsCompleted);

        // 数据库加载完成后开始淡入动画
        StartFadeFromBlack();
    }
    public void StartFadeFromBlack()
    {
        fadeFromBlackTimeline.StartTimeline();
    }

    public void StartFadeToBlack(SceneType sceneToLoad)
    {
        // The target scene is stored until FadeToBlackFinished hands it on.
        this.sceneToLoad = sceneToLoad;
        fadeToBlackTimeline.StartTimeline();
    }
  


    public void FadeFromBlackFinished()
    {
        fadeFromBlackFinishedEvent.Invoke();
    }

    public void FadeToBlackFinished()
    {
        fadeToBlackFinishedEvent.Invoke(sceneToLoad);
    }

    public void LoadGameScene(SceneType sceneType)
    {
        switch (sceneType)
        {
            case SceneType.StartScene:
                // Scenes are loaded by name, so these names must match scenes in the build. The
                // start and main scenes stop the battle music, while the battle scene leaves it
                // running.
                SceneManager.LoadScene("StartScene");
                SoundManager.Instance.StopBattleMusic();
                break;
            case SceneType.BattleScene:
                SceneManager.LoadScene("BattleScene");
                break;
            case SceneType.MainScene:
                SceneManager.LoadScene("MainScene");
                SoundManager.Instance.StopBattleMusic();
                break;
            // Any other SceneType does nothing.
            default:
                break;
        }
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
