// Stand-in for Unity's scene management, input, camera and the plain engine components (renderers, audio, animator, canvas).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(string sceneName) { StandIn.Engine.s_pendingScene = sceneName; }
		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			var op = new AsyncOperation();
			StandIn.Engine.s_pendingScene = sceneName;
			StandIn.Engine.s_pendingAsync = op;
			return op;
		}
	}
}

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}
	public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Alpha0 = 48, Alpha1, Alpha2, Alpha3, A = 97, Menu = 319, Mouse0 = 323 }

	/// <summary>Input for one frame, put there by the player's commands.</summary>
	public static class Input
	{
		static readonly List<Touch> s_touches = new List<Touch>();
		static readonly List<Touch> s_next = new List<Touch>();
		static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
		public static Touch[] touches { get { return s_touches.ToArray(); } }
		public static bool GetKeyDown(KeyCode key) { return s_keys.Contains(key); }

		/// <summary>A key held down for the next frame.</summary>
		public static void press_key(KeyCode key) { s_keys.Add(key); }
		/// <summary>A tap: began this frame, ended the next.</summary>
		public static void touch(float x, float y)
		{
			s_touches.Add(new Touch { position = new Vector2(x, y), phase = TouchPhase.Began });
			s_next.Add(new Touch { position = new Vector2(x, y), phase = TouchPhase.Ended });
		}
		internal static void end_frame()
		{
			s_keys.Clear();
			s_touches.Clear();
			s_touches.AddRange(s_next);
			s_next.Clear();
		}
	}

	public sealed class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5f;
		public bool orthographic { get; set; } = true;
		public static Camera main
		{
			get
			{
				foreach (GameObject g in StandIn.Engine.all_objects())
					if (g.activeInHierarchy && g.tag == "MainCamera") { Camera c = g.GetComponent<Camera>(); if (c != null) return c; }
				return null;
			}
		}
		float scale { get { return orthographicSize * 2f / Screen.height; } }
		/// <summary>
		/// This stub maps every camera as orthographic with no rotation and adds p.z to the
		/// camera's z; Unity uses the camera's projection, with z a distance along its forward
		/// axis.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * scale, c.y + (p.y - Screen.height / 2f) * scale, c.z + p.z);
		}
	}

	public interface ICanvasRaycastFilter { bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera); }
	public sealed class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
	}
	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
	}
	public sealed class MeshRenderer : Renderer { }
	public sealed class ParticleSystemRenderer : Renderer { }
	public sealed class LineRenderer : Renderer
	{
		Vector3[] m_positions = new Vector3[0];
		public int positionCount { get { return m_positions.Length; } set { System.Array.Resize(ref m_positions, value); } }
		public void SetPositions(Vector3[] positions) { m_positions = (Vector3[])positions.Clone(); }
	}

	public sealed class AudioSource : Behaviour
	{
		/// <summary>
		/// Neither call plays or stops any sound in this stub, unlike Unity.
		/// </summary>
		public void Stop() { }
		public void PlayOneShot(AudioClip c, float volumeScale) { }
	}

	/// <summary>Animator: records the state asked for; no animation plays.</summary>
	public sealed class Animator : Behaviour
	{
		readonly Dictionary<string, object> m_params = new Dictionary<string, object>();
		public float speed { get; set; } = 1f;
		public string m_state;
		public void Play(string stateName) { m_state = stateName; }
		public void Play(string stateName, int layer, float normalizedTime) { m_state = stateName; }
		public void SetTrigger(string name) { m_params[name] = true; m_state = name; }
		public void SetFloat(string name, float v) { m_params[name] = v; }
	}

}
