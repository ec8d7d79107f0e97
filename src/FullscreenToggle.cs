/*
 * Switches the game between windowed and fullscreen and keeps a pair of enter and exit buttons
 * matching the mode. The mode lives in a static flag shared by every instance. Awake records the
 * current mode and then toggles it once. Setup shows the button for the other mode and wires it to
 * toggle again. It reruns after a change to scene build index 1 or 2.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class FullscreenToggle : MonoBehaviour
{
	#region Params
	[SerializeField]
	GameObject go_fullscreenEnter;
	[SerializeField]
	GameObject go_fullscreenExit;
	#endregion



	#region Properties
	private static bool b_isFullscreen;
	#endregion



	#region Methods
	void Awake()
	{
		SceneManager.activeSceneChanged += SceneManager_activeSceneChanged;
		b_isFullscreen = Screen.fullScreen;
		FullScreenToggle();
	}

	private void OnDestroy()
	{
		SceneManager.activeSceneChanged -= SceneManager_activeSceneChanged;
	}


	public void FullScreenToggle()
	{
		if (b_isFullscreen)
		{
			Screen.fullScreen = false;
			b_isFullscreen = false;
		}
		else
		{
			Resolution[] resolutions = Screen.resolutions;
			// After reversing, index 0 is the entry that was last in Screen.resolutions, and that
			// size is used for fullscreen.
			System.Array.Reverse(resolutions);
			Screen.SetResolution(resolutions[0].width, resolutions[0].height, true);
			b_isFullscreen = true;
		}

		Setup();
	}

	private void SceneManager_activeSceneChanged(Scene arg0, Scene arg1)
	{
		if (arg1.buildIndex.Equals(2) || arg1.buildIndex.Equals(1))
			Setup();
	}

	private void Setup()
	{
		// Unity's null check also fails for destroyed objects, so references lost with a scene are
		// found again by the 'Enter' and 'Exit' tags.
		if (!go_fullscreenEnter)
			go_fullscreenEnter = GameObject.FindGameObjectWithTag("Enter");

		if (!go_fullscreenExit)
			go_fullscreenExit = GameObject.FindGameObjectWithTag("Exit");

		if (b_isFullscreen)
		{
			go_fullscreenEnter.SetActive(false);
			go_fullscreenExit.SetActive(true);
			Button temp = go_fullscreenExit.GetComponent<Button>();
			// Clearing first keeps repeated Setup calls from stacking toggle listeners, which
			// would flip the mode several times per click.
			temp.onClick.RemoveAllListeners();
			temp.onClick.AddListener(() =>
			{
				FullScreenToggle();
			});
		}
		else
		{
			go_fullscreenExit.SetActive(false);
			go_fullscreenEnter.SetActive(true);
			Button temp = go_fullscreenEnter.GetComponent<Button>();
			temp.onClick.RemoveAllListeners();
			temp.onClick.AddListener(() =>
			{
				FullScreenToggle();
			});
		}
	}
	#endregion
}
