// Stand-in for UnityEngine.UI's canvas helpers (CanvasScaler, GraphicRaycaster, ScrollRect).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class CanvasScaler : MonoBehaviour
	{
		public enum ScreenMatchMode { MatchWidthOrHeight, Expand }
		public ScreenMatchMode screenMatchMode { get; set; }
	}

	public class GraphicRaycaster : MonoBehaviour
	{
		// A screen-space canvas: its graphics' world coordinates are screen pixels.
		public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			foreach (Graphic g in GetComponentsInChildren<Graphic>())
				if (g.enabled && g.contains(eventData.position))
					resultAppendList.Add(new RaycastResult { gameObject = g.gameObject });
		}
	}

	public class ScrollRect : MonoBehaviour
	{
		public float horizontalNormalizedPosition { get; set; }
		public float verticalNormalizedPosition { get; set; }
	}
}
