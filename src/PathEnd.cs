using UnityEngine;

/// <summary>
/// On the last point of a path: paths whose ends share an m_id share one hon end button.
/// </summary>
public class PathEnd : MonoBehaviour
{
	public int m_id;
}
