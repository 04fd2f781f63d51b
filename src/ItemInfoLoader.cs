using System.Collections.Generic;

// The item rows by category (InGame, Cash, Gem, Package, Hon ...). Rows of InGame, Hero and Gacha
// are also read by index: id - 1 for InGame and Hero, the chest number for Gacha.
public class ItemInfoLoader
{
	private static ItemInfoLoader s_instance;

	public Dictionary<string, List<_ItemInfo>> m_items;
	// The store products (rows with a "pid"), by product id.
	public Dictionary<string, _ItemInfo> m_iapInfo = new Dictionary<string, _ItemInfo>();

	public static ItemInfoLoader instance()
	{
		if (null == s_instance)
		{
			s_instance = new ItemInfoLoader();
			s_instance.m_items = DataTable.load<Dictionary<string, List<_ItemInfo>>>("common/Data/item");
			foreach (KeyValuePair<string, List<_ItemInfo>> category in s_instance.m_items)
			{
				for (int i = 0; i < category.Value.Count; i++)
				{
					_ItemInfo info = category.Value[i];
					info.type = category.Key;
					category.Value[i] = info;
				}
			}
		}
		return s_instance;
	}

	public _ItemInfo find_item_by_id(int _id, string _type)
	{
		List<_ItemInfo> list;
		if (m_items.TryGetValue(_type, out list))
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].id == _id)
					return list[i];
			}
		}
		return new _ItemInfo();
	}

	public void set_iap_info()
	{
		m_iapInfo.Clear();
		foreach (List<_ItemInfo> list in m_items.Values)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (null != list[i].dicStat && list[i].dicStat.ContainsKey("pid"))
					m_iapInfo[list[i].dicStat["pid"]] = list[i];
			}
		}
	}
}
