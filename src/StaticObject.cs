using UnityEngine;

public class StaticObject : MonoBehaviour
{
	// Self-created singletons live for the whole run, across scene loads.
	protected void _Awake()
	{
		DontDestroyOnLoad(gameObject);
	}
}
