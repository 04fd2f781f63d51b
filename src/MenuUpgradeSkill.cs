/*
 * Shows one skill slot of the upgrade screen. init_info stores the skill, level and type and calls
 * update_ui, which loads the icon and then shows either the locked look through set_locked or the
 * open look with a level slider and max badge. Selection and tooltip handlers toggle the highlight
 * or open a tooltip popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuUpgradeSkill : MonoBehaviour {
	public Button m_button;
	public Image m_imageDone;
	public RawImage m_rawIcon;
	public SliderWholeNumber m_sliderLevel;

	public RawImage m_rawSelected;
	public RawImage m_rawMax;
	public RawImage m_rawLock;

	[HideInInspector]
	public _UpgradeSkill m_upgradeSkill;

	public Button m_tooltip;

	public string m_type {get;set;}
	public int m_level {get;set;}
	// Use this for initialization
	void Start () 
	{

	}

	public void init_info(_UpgradeSkill _upgradeSkill, int _curLevel, string _type, bool _open)
	{
		m_upgradeSkill = _upgradeSkill;
		m_level = _curLevel;
		m_type = _type;

		update_ui(_open);
	}

	/// <summary>
	/// Dims the icon to alpha 100/160 = 0.625, or hides it when _icon is false. The tooltip is
	/// enabled only while the icon shows.
	/// </summary>
	public void set_locked(bool _icon)
	{
		m_rawIcon.gameObject.SetActive(_icon);
		m_rawIcon.color = new Color(1,1,1,100/160.0f);

		m_button.enabled = false;
		if (m_tooltip && _icon) {
			m_tooltip.enabled = true;
		}

		m_sliderLevel.gameObject.SetActive(false);

		m_rawSelected.gameObject.SetActive(false);
		m_rawMax.gameObject.SetActive(false);
		m_rawLock.gameObject.SetActive(true);
	}

	public void update_ui(bool _open)
	{
		m_rawIcon.texture = BundleManager.instance().load_resource<Texture>("image", m_upgradeSkill.icon, "/03_Skill/");

		// A skill with no levels, or a locked skill that the caller hasn't opened, gets the locked
		// look. The icon stays visible only when levels exist.
		if(0 == m_upgradeSkill.levels.Count
			|| ( true == m_upgradeSkill.isLocked && _open == false))
		{
			set_locked(0 < m_upgradeSkill.levels.Count);
			return;
		}

		m_rawIcon.color = Color.white;

		m_button.enabled = true;
		if (m_tooltip) {
			m_tooltip.enabled = false;
		}

		m_sliderLevel.gameObject.SetActive(true);

		m_rawSelected.gameObject.SetActive(false);
		// The max badge shows once the level reaches the level count: with 3 levels it appears at
		// level 3.
		m_rawMax.gameObject.SetActive( 
			(m_upgradeSkill.levels.Count <= m_level)
		);
		m_rawLock.gameObject.SetActive(false);

		m_sliderLevel.init_slider(m_upgradeSkill.levels.Count);
		m_sliderLevel.set_value(m_level);
	}

	public void on_selected() {
		m_rawSelected.gameObject.SetActive(true);
	}

	public void on_unselected() {
		m_rawSelected.gameObject.SetActive(false);
	}

	public void on_btn_tooltip() {
		PopupManager.instance().on_add_popup("popupTooltip");

		// Reads the popup that on_add_popup just made current; the tooltip sits 160 units above
		// this slot.
		PopupTooltip popup = PopupManager.instance().curPopup.GetComponent<PopupTooltip>();
		if (popup) {
			popup.set_key(LocalTextLoader.instance().get_string("ui_upgrade_unlock"),
			             transform.position,
			             new Vector3(0, 160),
			             true );
		}
	}

}
