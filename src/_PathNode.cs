using UnityEngine;

/// <summary>
/// A node of the hero path graph: its battle-space position and the indices of the nodes it links to.
/// </summary>
public struct _PathNode
{
	public Vector3 _point;
	public int[] _links;
}
