using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;

/// <summary>
/// A saved cooldown (the prefab common/Prefabs/eventTime, or a timer placed in a scene with its key
/// and period set there): on_save starts a period under the key, and the label, if any, shows the
/// time left as mm:ss. It runs on game time (unscaled) across scenes, and the time left is kept in
/// PlayerPrefs under the key, so after a restart it goes on from there. A key never saved has no
/// time left.
/// </summary>
public class EventPeriodTime : MonoBehaviour {
	// End of each key's period on this run's clock.
	static Dictionary<string, float> s_endTimes = new Dictionary<string, float>();

	public string m_key;
	public float m_period;

	TextMeshProUGUI m_label;
	int m_shownSeconds = -1;

	public void init(ObscuredFloat _period, string _key, TextMeshProUGUI _label)
	{
		m_period = _period;
		m_key = _key;
		m_label = _label;
		m_shownSeconds = -1;
	}

	public float get_left_time()
	{
		float end;
		if (!s_endTimes.TryGetValue(m_key, out end)) {
			end = Time.unscaledTime + Mathf.Min(PlayerPrefs.GetFloat(m_key, 0), m_period);
			s_endTimes[m_key] = end;
		}
		return Mathf.Max(0, end - Time.unscaledTime);
	}

	public void on_save()
	{
		s_endTimes[m_key] = Time.unscaledTime + m_period;
		PlayerPrefs.SetFloat(m_key, m_period);
		PlayerPrefs.Save();
	}

	// Once a second: the label, and the time left for the next run.
	void Update()
	{
		if (string.IsNullOrEmpty(m_key)) {
			return;
		}
		int seconds = Mathf.CeilToInt(get_left_time());
		if (seconds == m_shownSeconds) {
			return;
		}
		m_shownSeconds = seconds;
		if (m_label) {
			m_label.text = string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60);
		}
		PlayerPrefs.SetFloat(m_key, seconds);
	}
}
