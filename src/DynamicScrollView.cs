using UnityEngine;
using DG.Tweening;

/// <summary>
/// A scroll list of m_noOfItems rows, copies of the row template m_item (kept outside the content),
/// laid out in m_scrollContent one row length apart, top down or left to right, each named as the
/// template with its index. initialize_list builds the rows at once, reusing those already there,
/// so the owner fills them by walking the content's children right after. A position is
/// normalised: 0 shows the first row, 1 the last.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class DynamicScrollView : MonoBehaviour {
	public int m_noOfItems;
	public RectTransform m_scrollContent;
	public GameObject m_item;
	public bool m_horizontal = false;

	/// <summary>
	/// _resetPosition scrolls back to the first row; otherwise the list keeps its place.
	/// </summary>
	public void initialize_list(bool _resetPosition = true)
	{
		for (int i = m_scrollContent.childCount; i < m_noOfItems; i++) {
			Instantiate(m_item, m_scrollContent, false);
		}
		// Rows are taken out of the content before they are destroyed, so childCount is right at once.
		for (int i = m_scrollContent.childCount - 1; i >= m_noOfItems; i--) {
			GameObject row = m_scrollContent.GetChild(i).gameObject;
			row.transform.SetParent(null);
			Destroy(row);
		}

		float length = row_length();
		for (int i = 0; i < m_noOfItems; i++) {
			Transform row = m_scrollContent.GetChild(i);
			row.name = m_item.name + i;
			row.localPosition = m_horizontal ? new Vector3(i * length, 0) : new Vector3(0, -i * length);
			row.gameObject.SetActive(true);
		}

		if (_resetPosition) {
			set_position(0);
		}
	}

	public void set_size(float _width, float _height)
	{
		((RectTransform)transform).sizeDelta = new Vector2(_width, _height);
	}

	public float get_position()
	{
		float over = overflow();
		if (over <= 0) {
			return 0;
		}
		float offset = m_horizontal ? -m_scrollContent.localPosition.x : m_scrollContent.localPosition.y;
		return Mathf.Clamp01(offset / over);
	}

	public void set_position(float _position)
	{
		m_scrollContent.DOKill();
		m_scrollContent.localPosition = content_position(_position);
	}

	public void go_position(float _position, float _duration)
	{
		m_scrollContent.DOKill();
		m_scrollContent.DOLocalMove(content_position(_position), _duration);
	}

	Vector3 content_position(float _position)
	{
		float offset = Mathf.Clamp01(_position) * overflow();
		Vector3 pos = m_scrollContent.localPosition;
		return m_horizontal ? new Vector3(-offset, pos.y) : new Vector3(pos.x, offset);
	}

	float row_length()
	{
		RectTransform rt = m_item.transform as RectTransform;
		return rt == null ? 0 : (m_horizontal ? rt.sizeDelta.x : rt.sizeDelta.y);
	}

	// How far the rows reach past the view.
	float overflow()
	{
		Vector2 view = ((RectTransform)transform).sizeDelta;
		return Mathf.Max(0, m_noOfItems * row_length() - (m_horizontal ? view.x : view.y));
	}
}
