using UnityEngine;

/// <summary>
/// A screen button that stays over a map point (m_startPos) as the map moves, kept inside
/// m_rectBoundry so a point off screen leaves the button at the nearest edge.
/// </summary>
public class FollowButton : MonoBehaviour
{
	[System.NonSerialized] public RectTransform m_rectBoundry;
	[System.NonSerialized] public Transform m_startPos;

	void LateUpdate()
	{
		if (null == m_rectBoundry || null == m_startPos)
			return;

		Rect rect = m_rectBoundry.rect;
		Vector3 pos = m_rectBoundry.InverseTransformPoint(m_startPos.position);
		pos.x = Mathf.Clamp(pos.x, rect.xMin, rect.xMax);
		pos.y = Mathf.Clamp(pos.y, rect.yMin, rect.yMax);
		transform.position = m_rectBoundry.TransformPoint(pos);
	}
}
