/*
 * Lets the player pick one of nine languages with toggles. Start turns on the toggle that matches
 * the stored language. on_set_language maps the toggled control back to a SystemLanguage, passes
 * it to LocalTextLoader and refreshes every TranslateText found in the scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupLanguage : MonoBehaviour
{
	public Toggle m_toggleKorean;
	public Toggle m_toggleChinese;
	public Toggle m_toggleJapanese;
	public Toggle m_toggleGerman;
	public Toggle m_toggleItalian;
	public Toggle m_toggleFrench;
	public Toggle m_toggleSpanish;
	public Toggle m_toggleRussian;
	public Toggle m_toggleEnglish;

	private SystemLanguage m_lang;
	private SystemLanguage m_curLang;

	private void Start()
	{
		// The stored value is an integer cast to SystemLanguage; English and any language without
		// its own toggle fall to the English toggle.
		m_lang = (SystemLanguage)Globals.instance().selectedLanguage;
		switch(m_lang)
		{
		case SystemLanguage.Korean : 
			m_toggleKorean.isOn = true;
			break;
		// The Chinese toggle stands for Traditional Chinese only, so Simplified Chinese shows the
		// English toggle.
		case SystemLanguage.ChineseTraditional :
			m_toggleChinese.isOn = true;
			break;
		case SystemLanguage.Japanese : 
			m_toggleJapanese.isOn = true;
			break;
		case SystemLanguage.German : 
			m_toggleGerman.isOn = true;
			break;
		case SystemLanguage.Italian : 
			m_toggleItalian.isOn = true;
			break;
		case SystemLanguage.French : 
			m_toggleFrench.isOn = true;
			break;
		case SystemLanguage.Spanish : 
			m_toggleSpanish.isOn = true;
			break;
		case SystemLanguage.Russian :
			m_toggleRussian.isOn = true;
			break;
		default :
			m_toggleEnglish.isOn = true;
			break;
		}// switch(m_lang)
	}

	public void on_set_language(Toggle _lang)
	{
		// Returns for a toggle that is turning off, so only a toggle that turns on changes the
		// language.
		if (!_lang.isOn)
			return;

		// Any toggle not matched here selects English.
		if (m_toggleKorean == _lang) m_curLang = SystemLanguage.Korean;
		else if (m_toggleChinese == _lang) m_curLang = SystemLanguage.ChineseTraditional;
		else if (m_toggleJapanese == _lang) 	m_curLang = SystemLanguage.Japanese;
		else if (m_toggleGerman == _lang) 	m_curLang = SystemLanguage.German;
		else if (m_toggleItalian == _lang) 	m_curLang = SystemLanguage.Italian;
		else if (m_toggleFrench == _lang) m_curLang = SystemLanguage.French;
		else if (m_toggleSpanish == _lang) m_curLang = SystemLanguage.Spanish;
		else if (m_toggleRussian == _lang) m_curLang = SystemLanguage.Russian;
		else 	m_curLang = SystemLanguage.English;

		LocalTextLoader.instance().set_language(m_curLang);

		// FindObjectsOfType skips inactive objects, so text on hidden panels is not refreshed by
		// this loop.
		var ar = FindObjectsOfType<TranslateText>();
		for (int i = 0; i < ar.Length; ++i)
		{
			ar[i].update_ui();
		}
	}


}
