using System.Collections.Generic;

// The upgrade trees: towers (Barrack, Archer, Cannon, Magic) and units (Hon, Meteor). A skill's
// id is its index in the tree.
public class UpgradeInfoLoader
{
	private static UpgradeInfoLoader s_instance;

	public Dictionary<string, _UpgradeInfo> m_upgradeTower;
	public Dictionary<string, _UpgradeInfo> m_upgradeUnit;

	public static UpgradeInfoLoader instance()
	{
		if (null == s_instance)
		{
			s_instance = new UpgradeInfoLoader();
			Dictionary<string, Dictionary<string, _UpgradeInfo>> trees = DataTable.load<Dictionary<string, Dictionary<string, _UpgradeInfo>>>("common/Data/upgrade");
			s_instance.m_upgradeTower = trees["tower"];
			s_instance.m_upgradeUnit = trees["unit"];
		}
		return s_instance;
	}
}
