using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Toast messages: each text added shows in turn for TIME seconds (real time, so also while the
/// battle is paused). Belongs to the scene it was first used in.
/// </summary>
public class TickerMessage : MonoBehaviour
{
	const float TIME = 2f;

	static TickerMessage s_instance = null;

	Queue<KeyValuePair<string, Color>> m_queue = new Queue<KeyValuePair<string, Color>>();
	Text m_text;

	public static TickerMessage instance()
	{
		if (null == s_instance)
		{
			GameObject obj = new GameObject();
			obj.name = "TickerMessage";
			s_instance = obj.AddComponent(typeof(TickerMessage)) as TickerMessage;
		}
		return s_instance;
	}

	void Awake()
	{
		GameObject obj = new GameObject("txtMessage");
		obj.transform.SetParent(transform, false);
		m_text = obj.AddComponent<Text>();
		obj.SetActive(false);
	}

	void OnDestroy()
	{
		if (s_instance == this)
			s_instance = null;
	}

	public void add_text(string _text)
	{
		add_text(_text, Color.white);
	}

	public void add_text(string _text, Color _color)
	{
		m_queue.Enqueue(new KeyValuePair<string, Color>(_text, _color));
		if (false == m_text.gameObject.activeSelf)
			StartCoroutine(co_show());
	}

	IEnumerator co_show()
	{
		m_text.gameObject.SetActive(true);
		while (m_queue.Count > 0)
		{
			KeyValuePair<string, Color> msg = m_queue.Dequeue();
			m_text.text = msg.Key;
			m_text.color = msg.Value;
			yield return new WaitForSecondsRealtime(TIME);
		}
		m_text.gameObject.SetActive(false);
	}
}
