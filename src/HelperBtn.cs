/*
 * Starts the TutorialType tutorial through SystemManager's tutorial manager when ShouTut runs.
 */
using UnityEngine;

public class HelperBtn : MonoBehaviour
{
	public TutorialType TutorialType;

	public void ShouTut()
	{
		SystemManager.instance.TutotialManager.InitTutorial(TutorialType);
	}
}
