/*
 * Shows one difficulty button's state: a picked marker, and a lock overlay that is visible while
 * the level is not unlocked.
 */
using QFramework;

using UnityEngine;

public class DifficultEntry : MonoBehaviour
{
    public GameObject PickedImage;
    public GameObject LockImg;

    public void SetSelectStatus(bool isSelected)
    {
        PickedImage.SetActive(isSelected);
    }

    public void SetLockStatus(bool isUnlocked)
    {
        LockImg.SetActive(!isUnlocked);
    }
}
