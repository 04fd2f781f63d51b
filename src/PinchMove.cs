using UnityEngine;

/// <summary>
/// On the popup close button: the popup ScenePlay.show_popup lets the player move, or null.
/// </summary>
public class PinchMove : MonoBehaviour
{
	[System.NonSerialized] public Transform m_popup;
}
