using UnityEngine;

/// <summary>
/// One row of a DynamicScrollView. The list's owner sets the row's data index and count when it
/// fills the row, and reads them back in the row's click handlers.
/// </summary>
public class ScrollViewItem : MonoBehaviour {
	[HideInInspector]
	public int m_index;
	[HideInInspector]
	public int m_count;
}
