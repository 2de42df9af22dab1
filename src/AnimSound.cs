/*
 * Plays AnimSoundClip through SoundManager when PlayerAnimSound is called, skipping an unset clip.
 */
using UnityEngine;

public class AnimSound : MonoBehaviour
{
    public AudioClip AnimSoundClip;
    public void PlayerAnimSound()
	{
        if (AnimSoundClip != null)
        {	
            SoundManager.Instance.PlayEffect(AnimSoundClip);
        }
	}
}
