using UnityEngine;

/// <summary>
/// On the map's "Zone": a touch counts only inside this object's rect.
/// </summary>
public class Collider2DRaycastFilter : MonoBehaviour, ICanvasRaycastFilter
{
	public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
	{
		RectTransform rt = (RectTransform)transform;
		return rt.rect.Contains(rt.InverseTransformPoint(eventCamera.ScreenToWorldPoint(sp)));
	}
}
