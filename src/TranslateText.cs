using UnityEngine;
using UnityEngine.UI;
using TMPro;

// A label whose text is the LocalTextLoader string of m_key in the current language.
public class TranslateText : MonoBehaviour
{
	public string m_key;

	// Each time the label shows, so a label hidden while the language changed reads the new one.
	void OnEnable()
	{
		update_ui();
	}

	public void update_ui()
	{
		string str = LocalTextLoader.instance().get_string(m_key);

		Text txt = GetComponent<Text>();
		if (txt)
			txt.text = str;

		TextMeshProUGUI tmp = GetComponent<TextMeshProUGUI>();
		if (tmp)
			tmp.text = str;
	}
}
