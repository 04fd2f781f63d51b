using System.Collections.Generic;

// The towers by key (AT_n archer, BT_n barrack, CT_n cannon, MT_n magic; n the grade).
public class TowerInfoLoader
{
	private static TowerInfoLoader s_instance;

	Dictionary<string, _TowerData> m_towers;

	public static TowerInfoLoader instance()
	{
		if (null == s_instance)
			s_instance = new TowerInfoLoader();
		return s_instance;
	}

	public void load()
	{
		if (null != m_towers)
			return;
		m_towers = DataTable.load<Dictionary<string, _TowerData>>("common/Data/tower");
		foreach (string key in new List<string>(m_towers.Keys))
		{
			_TowerData data = m_towers[key];
			data.id = key;
			m_towers[key] = data;
		}
	}

	public _TowerData get_data(string _key)
	{
		return m_towers[_key];
	}
}
