/*
 * Drives the level picker for the saved mode. On enable it themes the bar and side images by mode,
 * opens the buttons up to the unlocked index and locks the rest, then plays a bounce on all of
 * them. Choosing a level saves its index within the mode and loads the game scene asynchronously,
 * where GameManager combines it with the mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LevelSelection : MonoBehaviour
{

	public GameObject vehicleSelectionPanel;

	public GameObject loadingPanel;

	public Button[] levelButtons;

	public Sprite levelLockSprite;
	public Image barImg;
	public Image sideImg;

	public Sprite[] barSprites;
	public Sprite[] sideImgSprites;
	public Sprite[] buttonSprites;

	WaitForSeconds wait = new WaitForSeconds(0.01f);

	void OnEnable()
	{
		int mode = PlayerPrefs.GetInt("Mode");
		// The highest unlocked level index in this mode: buttons 0 to levelsUnlocked are playable;
		// with no saved value that is 0, leaving only the first level open.
		int levelsUnlocked = PlayerPrefs.GetInt("Mode" + mode + "LevelsUnlocked");

		// barSprites, sideImgSprites and buttonSprites are indexed by mode, so each needs an entry
		// for every mode.
		barImg.sprite = barSprites[mode];
		sideImg.sprite = sideImgSprites[mode];


		for (int i = 0; i < levelButtons.Length; i++)
		{
			// With levelsUnlocked 3, buttons 0 to 3 get the mode's sprite and show their first
			// child, while the rest get the lock sprite and hide it.
			if (i <= levelsUnlocked)
			{
				levelButtons[i].interactable = true;
				levelButtons[i].transform.GetChild(0).gameObject.SetActive(true);
				levelButtons[i].GetComponent<Image>().sprite = buttonSprites[mode];
			}
			else
			{
				levelButtons[i].interactable = false;
				levelButtons[i].transform.GetChild(0).gameObject.SetActive(false);
				levelButtons[i].GetComponent<Image>().sprite = levelLockSprite;
			}
		}

		StartCoroutine(ButtonsAnim());
	}


	/// <summary>
	/// Scale rises 0 to 1.1 over 12 steps, goes 1.2 down to 0.9 over 4, and 0.8 back up to 1.0 over
	/// 3, giving an overshoot bounce.
	/// </summary>
	IEnumerator ButtonsAnim()
	{
		Vector3 scale = new Vector3(0, 0, 0);
		Vector3 scaleInc = new Vector3(0.1f, 0.1f, 0.1f);
		for (int j = 0; j < 12; j++)
		{
			// Each of the 19 steps waits 0.01 scaled seconds but always at least one frame. At 60
			// frames per second the bounce takes about 19 frames, roughly a third of a second.
			yield return wait;

			for (int i = 0; i < levelButtons.Length; i++)
			{
				levelButtons[i].transform.localScale = scale;
			}

			scale += scaleInc;
		}

		for (int j = 0; j < 4; j++)
		{
			yield return wait;

			for (int i = 0; i < levelButtons.Length; i++)
			{
				levelButtons[i].transform.localScale = scale;
			}

			scale -= scaleInc;
		}

		for (int j = 0; j < 3; j++)
		{
			yield return wait;

			for (int i = 0; i < levelButtons.Length; i++)
			{
				levelButtons[i].transform.localScale = scale;
			}

			scale += scaleInc;
		}
	}


	public void Back()
	{
		vehicleSelectionPanel.SetActive(true);
		gameObject.SetActive(false);

		SoundManager.instance.PlayOneShotClip(SoundManager.instance.buttonClickClip);
	}


	public void SelectLevel(int i)
	{
		loadingPanel.SetActive(true);
		// i is the index within the current mode, not the global level number.
		PlayerPrefs.SetInt("CurrentLevel", i);
		SceneManager.LoadSceneAsync("game");

		SoundManager.instance.PlayOneShotClip(SoundManager.instance.buttonClickClip);
	}
}
