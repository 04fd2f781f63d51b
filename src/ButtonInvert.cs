/*
 * Swaps which of two objects is active, either on each call or following a Toggle's state.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonInvert : MonoBehaviour {

	public GameObject m_gameObject;
	public GameObject m_invertObject;

	public void on_invert_active() {
		// The invert object takes the main object's old state, so the two always end up opposite.
		bool bActive = m_gameObject.activeSelf;

		m_invertObject.SetActive(bActive);
		m_gameObject.SetActive(!bActive);
	}

	public void on_toggle(Toggle _toggle) {
		m_invertObject.SetActive(!_toggle.isOn);
		m_gameObject.SetActive(_toggle.isOn);
	}
}
