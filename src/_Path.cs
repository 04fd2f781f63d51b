using UnityEngine;

/// <summary>
/// One enemy path of the map: its points from start to end.
/// </summary>
public struct _Path
{
	public Transform[] _points;
}
