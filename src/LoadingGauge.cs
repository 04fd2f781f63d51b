using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Progress bar of the loading scene with its "loading..." text.
/// </summary>
public class LoadingGauge : MonoBehaviour
{
	public Image m_bar;
	public TextMeshProUGUI m_ment;

	public void init()
	{
		set_amount(0f);
		m_ment.text = "loading";
	}

	public void set_amount(float _amount)
	{
		m_bar.fillAmount = Mathf.Clamp01(_amount);
	}
}
