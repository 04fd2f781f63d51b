using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

/// <summary>
/// Scene changes through the loading scene: the next scene is kept in m_nextScene, the loading
/// scene opens after a delay, and SceneLoading asks done() for the next scene's load.
/// </summary>
public class LoadScene : StaticObject
{
	static LoadScene s_instance = null;
	public static string m_nextScene = string.Empty;

	public static LoadScene instance()
	{
		if (null == s_instance)
		{
			GameObject obj = new GameObject();
			obj.name = "LoadScene";
			s_instance = obj.AddComponent(typeof(LoadScene)) as LoadScene;
		}
		return s_instance;
	}

	void Awake()
	{
		_Awake();
	}

	public void set_next_scene(string _scene, float _delay, string _loadingScene)
	{
		m_nextScene = _scene;
		StartCoroutine(co_load_loading_scene(_delay, _loadingScene));
	}

	// Counted in real time, so a paused game (timeScale 0) still leaves.
	IEnumerator co_load_loading_scene(float _delay, string _loadingScene)
	{
		yield return new WaitForSecondsRealtime(_delay);
		SceneManager.LoadScene(_loadingScene);
	}

	public void on_play_scene()
	{
		set_next_scene("play", 0f, "loading");
	}

	public void on_lobby_scene()
	{
		set_next_scene("lobbyVelrovo", 0f, "loading");
	}

	public AsyncOperation done()
	{
		return SceneManager.LoadSceneAsync(m_nextScene);
	}
}
