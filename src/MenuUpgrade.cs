using UnityEngine;

/// <summary>
/// The upgrade menu (SceneLobby.m_menuUpgrade opens it): each MenuUpgradeUnit under it, named as
/// its UpgradeInfoLoader tree (a tower or a unit), shows that tree with the player's levels.
/// </summary>
public class MenuUpgrade : MonoBehaviour {
	void OnEnable()
	{
		foreach (MenuUpgradeUnit unit in GetComponentsInChildren<MenuUpgradeUnit>(true)) {
			_UpgradeInfo info;
			if (UpgradeInfoLoader.instance().m_upgradeTower.TryGetValue(unit.name, out info)
				|| UpgradeInfoLoader.instance().m_upgradeUnit.TryGetValue(unit.name, out info)) {
				unit.init_info(info);
			}
		}
	}
}
