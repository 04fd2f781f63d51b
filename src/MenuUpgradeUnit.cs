/*
 * Fills one unit's upgrade panel. skills[0] is the base slot, always marked done. Each slot in
 * m_upgradeSkills shows the next skill, with the saved level from DataManager or 0. The later
 * skills open only when the first five have been leveled far enough.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuUpgradeUnit : MonoBehaviour 
{
	public RawImage m_rawIcon;
	public MenuUpgradeSkill m_upgradeBase;
	public MenuUpgradeSkill[] m_upgradeSkills;

	private _UpgradeInfo m_upgradeInfo;

	// Use this for initialization
	void Start ()
	{

	}

	public void init_info(_UpgradeInfo _upgradeInfo)
	{
		m_upgradeInfo = _upgradeInfo;
		update_ui();
	}

	public void update_ui() 
	{
		m_rawIcon.texture = BundleManager.instance().load_resource<Texture>("image", m_upgradeInfo.icon, "/03_Icon/");
		m_rawIcon.SetNativeSize();

		m_upgradeBase.init_info(m_upgradeInfo.skills[0], 0, m_upgradeInfo.type, false);

		m_upgradeBase.m_imageDone.gameObject.SetActive(true);

		// The base slot is initialized again with the saved level, or 0 when nothing is saved.
		UpgradeUserData baseUserData = DataManager.instance().get_upgrade_user_data(m_upgradeInfo.skills[0].id, m_upgradeInfo.type);
		if( null == baseUserData ) {
			m_upgradeBase.init_info(m_upgradeInfo.skills[0], 0, m_upgradeInfo.type, false);
		} else {
			m_upgradeBase.init_info(m_upgradeInfo.skills[0], (int)baseUserData.lv, m_upgradeInfo.type, false);
		}

		bool bOpen = true;
		// Opening needs at least six skills, and each of the first five saved at level 3 or more,
		// or at its full level count when it has fewer than 3 levels. For example, a 2-level skill
		// at level 2 passes, but at level 1 it keeps the rest closed.
		if( 6 <= m_upgradeInfo.skills.Count ) {
			for(int i = 0; i < 5;i++) {
				UpgradeUserData skillUserData = DataManager.instance().get_upgrade_user_data(m_upgradeInfo.skills[i].id, m_upgradeInfo.type);
				if( null == skillUserData ) {
					bOpen = false;
					break;
				}

				if( (int)skillUserData.lv < 3 ) {
					if( 3 > m_upgradeInfo.skills[i].levels.Count ) {
						if( m_upgradeInfo.skills[i].levels.Count == (int)skillUserData.lv ) {
							continue;
						}
					}
					bOpen = false;
					break;
				}
			}
		} else {
			bOpen = false;
		}

		for (int i = 0; i < m_upgradeSkills.Length; i++) {
			// Slot i shows skills[i+1]. With four skills and five slots, slots 3 and 4 have no
			// skill and get the locked look with no icon.
			if( m_upgradeInfo.skills.Count > i+1 ) {
				UpgradeUserData skillUserData = DataManager.instance().get_upgrade_user_data(m_upgradeInfo.skills[i+1].id, m_upgradeInfo.type);

				if( null == skillUserData ) {
					m_upgradeSkills[i].init_info(m_upgradeInfo.skills[i+1], 0, m_upgradeInfo.type, bOpen);
				} else {
					m_upgradeSkills[i].init_info(m_upgradeInfo.skills[i+1], (int)skillUserData.lv, m_upgradeInfo.type, bOpen);
				}
			} else {
				m_upgradeSkills[i].set_locked(false);
			}

			m_upgradeSkills[i].m_imageDone.gameObject.SetActive(false);

		}

	}
}
