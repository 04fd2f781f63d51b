using UnityEngine;

/// <summary>
/// One touch of a frame: its position (screen, then world once handled) and phase.
/// </summary>
public struct _TouchEvent
{
	public Vector3 pos;
	public TouchPhase touchPhase;

	public _TouchEvent(int _fingerId, Vector3 _pos, TouchPhase _phase)
	{
		pos = _pos;
		touchPhase = _phase;
	}
}
