using UnityEngine;

/// <summary>
/// Plays the one-shot sounds of its scene; the menu and the race scene each hold one.
/// </summary>
public class SoundManager : MonoBehaviour
{
	public static SoundManager instance;

	public AudioClip bipClip;
	public AudioClip beepClip;
	public AudioClip buttonClickClip;
	public AudioClip coinPickClip;

	AudioSource audioSource;

	void Awake()
	{
		instance = this;
		audioSource = GetComponent<AudioSource>();
	}

	public void PlayOneShotClip(AudioClip clip)
	{
		audioSource.PlayOneShot(clip);
	}
}
