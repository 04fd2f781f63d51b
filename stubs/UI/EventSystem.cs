// Stand-in for UnityEngine.EventSystems (EventSystem, PointerEventData, RaycastResult, IPointerClickHandler).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		static readonly List<EventSystem> s_systems = new List<EventSystem>();
		public static EventSystem current { get { return s_systems.Count > 0 ? s_systems[0] : null; } }
		public int pixelDragThreshold { get; set; } = 10;

		void OnEnable() { s_systems.Add(this); }
		void OnDisable() { s_systems.Remove(this); }
	}

	public class PointerEventData
	{
		public PointerEventData(EventSystem eventSystem) { }
		public Vector2 position { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
	}

	public interface IPointerClickHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}
}
