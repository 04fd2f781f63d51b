using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A level bar of whole steps: a Slider running from 0 to the number of levels.
/// </summary>
[RequireComponent(typeof(Slider))]
public class SliderWholeNumber : MonoBehaviour {
	public void init_slider(int _max)
	{
		Slider slider = GetComponent<Slider>();
		slider.minValue = 0;
		slider.maxValue = _max;
	}

	public void set_value(int _value)
	{
		GetComponent<Slider>().value = _value;
	}
}
