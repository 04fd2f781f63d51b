/*
 * Copies a child's width and/or height into this RectTransform, chosen by two flags, once at
 * start.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;

public class CopyChildSize : MonoBehaviour {

	public bool m_width;
	public bool m_height = true;
	public RectTransform m_rtChild;

	// Use this for initialization
	System.Collections.IEnumerator Start () 
	{
		// Waits two frames so layout has sized the child before its sizeDelta is read.
		yield return null;

		yield return null;

		Vector2 vSize = GetComponent<RectTransform>().sizeDelta;
		if (m_width) {
			vSize.x = m_rtChild.sizeDelta.x;
		}
		if (m_height) {
			vSize.y = m_rtChild.sizeDelta.y;
		}

		GetComponent<RectTransform>().sizeDelta = vSize;
	}
}
