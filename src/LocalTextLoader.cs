using UnityEngine;
using LitJson;

// The text table: key -> { SystemLanguage name -> text }. A language without its own text reads
// English; a missing key reads "".
public class LocalTextLoader
{
	const string TEXT_PATH = "common/Data/text";
	const string DEFAULT_LANGUAGE = "English";

	private static LocalTextLoader s_instance;

	JsonData m_table;
	string m_language = DEFAULT_LANGUAGE;

	public static LocalTextLoader instance()
	{
		if (null == s_instance)
		{
			s_instance = new LocalTextLoader();
			s_instance.load();
		}
		return s_instance;
	}

	void load()
	{
		TextAsset asset = Resources.Load<TextAsset>(TEXT_PATH);
		if (null == asset)
		{
			Debug.LogError("text table not found: " + TEXT_PATH);
			m_table = new JsonData();
		}
		else
			m_table = JsonMapper.ToObject(asset.text);

		m_language = ((SystemLanguage)Globals.instance().selectedLanguage).ToString();
	}

	// The choice is kept in Globals (saved to prefs) for the next run.
	public void set_language(SystemLanguage _lang)
	{
		m_language = _lang.ToString();
		Globals.instance().selectedLanguage = (int)_lang;
	}

	public string get_string(string _key)
	{
		if (string.IsNullOrEmpty(_key) || !m_table.ContainsKey(_key))
			return string.Empty;

		JsonData texts = m_table[_key];
		if (texts.ContainsKey(m_language))
			return (string)texts[m_language];
		if (texts.ContainsKey(DEFAULT_LANGUAGE))
			return (string)texts[DEFAULT_LANGUAGE];
		return string.Empty;
	}

	public string get_item_name(string _id, string _type)
	{
		return get_string(_type + ".name" + _id);
	}
}
