// Stand-in for UnityEngine.UI's controls (Selectable, Button, Toggle, ToggleGroup, Slider, InputField): state plus value-changed events.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : MonoBehaviour
	{
		public bool interactable { get; set; } = true;
		internal bool can_press() { return isActiveAndEnabled && interactable; }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[System.Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public void OnPointerClick(PointerEventData eventData)
		{
			if (can_press()) onClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[System.Serializable] public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		bool m_isOn;
		ToggleGroup m_group;

		public ToggleGroup group
		{
			get { return m_group; }
			set
			{
				if (m_group != null) m_group.m_toggles.Remove(this);
				m_group = value;
				if (m_group == null) return;
				m_group.m_toggles.Add(this);
				if (m_isOn && in_live_group()) m_group.switch_others_off(this);
			}
		}

		public bool isOn
		{
			get { return m_isOn; }
			set
			{
				if (m_isOn == value) return;
				// In an active group that allows no switch-off, the last toggle on stays on.
				if (!value && in_live_group() && !m_group.allowSwitchOff && !m_group.m_toggles.Exists(t => t != this && t.m_isOn)) return;
				m_isOn = value;
				if (value && in_live_group()) m_group.switch_others_off(this);
				onValueChanged.Invoke(value);
			}
		}

		bool in_live_group() { return m_group != null && m_group.isActiveAndEnabled && isActiveAndEnabled; }

		public void OnPointerClick(PointerEventData eventData)
		{
			if (can_press()) isOn = !isOn;
		}
	}

	public class ToggleGroup : MonoBehaviour
	{
		public bool allowSwitchOff;
		internal readonly List<Toggle> m_toggles = new List<Toggle>();

		internal void switch_others_off(Toggle on)
		{
			foreach (Toggle t in m_toggles.ToArray())
				if (t != on) t.isOn = false;
		}
	}

	public class Slider : Selectable
	{
		[System.Serializable] public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged = new SliderEvent();
		float m_value, m_min, m_max = 1f;
		public float minValue { get { return m_min; } set { m_min = value; this.value = m_value; } }
		public float maxValue { get { return m_max; } set { m_max = value; this.value = m_value; } }

		public float value
		{
			get { return m_value; }
			set
			{
				float v = Mathf.Clamp(value, m_min, m_max);
				if (v == m_value) return;
				m_value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class InputField : Selectable
	{
		string m_text = "";
		public string text { get { return m_text; } set { m_text = value ?? ""; } }
	}
}
