using UnityEngine;

/// <summary>
/// A point of a map path (imgBG or heroPath). m_to lists the points it links to on the hero graph;
/// AMap.set_map_path numbers every point into m_index.
/// </summary>
public class PathLink : MonoBehaviour
{
	public Transform[] m_to = new Transform[0];
	[HideInInspector] public int m_index;
}
