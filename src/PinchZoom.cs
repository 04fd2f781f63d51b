using UnityEngine;

/// <summary>
/// On the map root (a RectTransform sized to the map, pivot at its centre) inside the view (its
/// parent's rect): the map never shrinks below the view, and positions are clamped so no map edge
/// comes inside the view.
/// </summary>
public class PinchZoom : MonoBehaviour
{
	/// <summary>
	/// Raises the scale to the least that fills the view, then clamps the position again.
	/// </summary>
	public void on_update_min()
	{
		Vector2 map = ((RectTransform)transform).sizeDelta;
		Vector2 view = ((RectTransform)transform.parent).rect.size;
		float fMin = Mathf.Max(view.x / map.x, view.y / map.y);
		if (transform.localScale.x < fMin)
			transform.localScale = new Vector3(fMin, fMin, 1f);

		set_pos(transform.localPosition);
	}

	public void set_pos(Vector3 _pos)
	{
		transform.localPosition = get_available_pos(_pos);
	}

	public Vector3 get_available_pos(Vector3 _pos)
	{
		Vector2 map = ((RectTransform)transform).sizeDelta * transform.localScale.x;
		Vector2 view = ((RectTransform)transform.parent).rect.size;
		float fX = Mathf.Max(0f, (map.x - view.x) * 0.5f);
		float fY = Mathf.Max(0f, (map.y - view.y) * 0.5f);
		return new Vector3(Mathf.Clamp(_pos.x, -fX, fX), Mathf.Clamp(_pos.y, -fY, fY), _pos.z);
	}

	/// <summary>
	/// _move is the world shift asked for that led to _pos; it becomes the shift the clamped position gives.
	/// </summary>
	public Vector3 get_available_pos(Vector3 _pos, ref Vector3 _move)
	{
		Vector3 pos = get_available_pos(_pos);
		_move += transform.parent.TransformPoint(_pos) - transform.parent.TransformPoint(pos);
		return pos;
	}
}
