using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one monster's name and description, from the text keys "<key>.name" and "<key>.desc".
/// </summary>
public class PopupOneMonInfo : PopupBase
{
	public Text m_textName;
	public Text m_textDesc;

	public void set_key(string _key)
	{
		m_textName.text = LocalTextLoader.instance().get_string(_key + ".name");
		m_textDesc.text = LocalTextLoader.instance().get_string(_key + ".desc");
	}
}
