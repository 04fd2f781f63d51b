/*
 * Shows a loading screen, preloads data and switches to the scene named in LoadScene.m_nextScene.
 * Awake fixes the frame rate and the resolution and gathers the loading tips. Start picks a random
 * image and tip, then loads tower, fighter and stage data before a "play" scene. It then asks
 * BundleManager for the scene, waits at least m_minDelay and until the bundle reports loaded, and
 * then drives the async scene activation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

public class SceneLoading : MonoBehaviour
{
	public string[] m_imagePaths;

	public RawImage m_loadingImage;
	public TextMeshProUGUI m_text;
	public LoadingGauge m_loadingGauge;

	public float m_minDelay = 1.0f;

    void Awake()
    {
		Application.targetFrameRate = Globals.instance().APP_FPS;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
		// The width is fixed at 1280 and the height keeps the screen's aspect ratio using integer
		// division. For a 1920×1080 screen this gives 720, and the orthographic size becomes 360.
		m_newHeight = 1280 * Screen.height / Screen.width;

		Screen.SetResolution(1280, m_newHeight, true);
		int orthoSize = m_newHeight / 2;
		Camera.main.orthographicSize = (float)orthoSize;
		if (m_ments.Count == 0)
		{
			int index = 1;
			string ment = LocalTextLoader.instance().get_string("loading_ment_" + index);
			// Tips are read from loading_ment_1, loading_ment_2 and so on until the first key that
			// returns an empty string.
			while (ment != string.Empty)
			{
				m_ments.Add(ment);
				index++;
				ment = LocalTextLoader.instance().get_string("loading_ment_" + index);
			}
		}
    }


	List<string> m_ments = new List<string>();
	int m_newHeight = 720;
	IEnumerator Start()
	{
		m_loadingGauge.init();

		// Random.Range with ints excludes 100, so this yields 1 to 99 before the modulo.
		int index = Random.Range(1, 100) % m_imagePaths.Length;
		m_loadingImage.texture = Resources.Load<Texture>("s_loading/Images/" + m_imagePaths[index]);
		m_loadingImage.SetNativeSize();
		RectTransform rtImage = m_loadingImage.GetComponent<RectTransform>();

		// Images shorter than 80% of the screen height are scaled up to that height while keeping
		// their aspect ratio. For example, with a height of 720 a 400×300 image becomes 768×576.
		if (m_newHeight * 0.8f > rtImage.sizeDelta.y)
		{
			float imgWidth = rtImage.sizeDelta.x * ((float)m_newHeight * 0.8f) / rtImage.sizeDelta.y;
			rtImage.sizeDelta = new Vector2(imgWidth, (float)(m_newHeight) * 0.8f);
		}

		index = Random.Range(1, 100) % m_ments.Count;
		m_text.text = m_ments[index];

        System.GC.Collect();


		if (LoadScene.m_nextScene == "play")
		{
			TowerInfoLoader.instance().load();
			FighterInfoLoader.instance().load(Globals.instance().m_mode != string.Empty);

			if (Globals.instance().m_mode == string.Empty)
			{
				// In normal mode, the stars earned on the level cap the chosen difficulty: under 3
				// stars forces Story, 3 stars caps it at Challenge and 4 stars caps it at Hard.
				// The caps rely on the enum order.
				if (Globals.instance().m_eDifficulty != Globals.DIFFICULTY.Story)
				{
					int star = Globals.instance().get_clear_state_star((int)Globals.instance().m_level);
					if (star < 3)
						Globals.instance().m_eDifficulty = Globals.DIFFICULTY.Story;
					else if (star < 4)
					{
						if (Globals.instance().m_eDifficulty > Globals.DIFFICULTY.Challenge)
							Globals.instance().m_eDifficulty = Globals.DIFFICULTY.Challenge;
					}
					else if (star < 5)
					{
						if (Globals.instance().m_eDifficulty > Globals.DIFFICULTY.Hard)
							Globals.instance().m_eDifficulty = Globals.DIFFICULTY.Hard;
					}
				}
				yield return StartCoroutine(StageInfoLoader.instance().co_load((int)Globals.instance().m_level, Globals.instance().m_eDifficulty, true));
			}
			else
			{
				yield return StartCoroutine(StageInfoLoader.instance().co_load((string)Globals.instance().m_mode, true));
			}

		}

		BundleManager.instance().load_scene(LoadScene.m_nextScene);

		yield return new WaitForSeconds(m_minDelay);

		while (!BundleManager.instance().m_isLoaded)
			yield return null;

		StartCoroutine(co_start_loading(LoadScene.instance().done()));
		StartCoroutine(co_loading_text());
	}

	public IEnumerator co_start_loading(AsyncOperation _asyncOperation)
	{
		_asyncOperation.allowSceneActivation = false;
		// While activation is held back, Unity stops the load's progress at 0.9. The gauge
		// therefore follows progress up to that point, and then activation is allowed.
		while (_asyncOperation.progress < 0.9f)
		{
			m_loadingGauge.set_amount(_asyncOperation.progress);
			yield return true;
		}

		m_loadingGauge.set_amount(_asyncOperation.progress);
		_asyncOperation.allowSceneActivation = true;
	}

	IEnumerator co_loading_text()
	{
		while(true)
		{
			yield return new WaitForSeconds(1.0f);
			m_loadingGauge.m_ment.text = "loading.";
			yield return new WaitForSeconds(1.0f);
			m_loadingGauge.m_ment.text = "loading..";
			yield return new WaitForSeconds(1.0f);
			m_loadingGauge.m_ment.text = "loading...";
		}
	}
}
