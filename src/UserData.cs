using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

// The save sections; each m_dirtyN marks the section DataManager.save_etc_dataN writes:
// 1 items, 2 cleared stages, 3 m_seure, 4 m_coupon, 5 units, 6 upgrades.
public class UserData
{
	public List<_DataIC> m_listClearedStage = new List<_DataIC>();
	public Dictionary<string, List<ItemUserData>> m_itemUserData = new Dictionary<string, List<ItemUserData>>();
	public Dictionary<string, ObscuredString> m_seure = new Dictionary<string, ObscuredString>();
	public Dictionary<string, ObscuredString> m_coupon = new Dictionary<string, ObscuredString>();
	public Dictionary<string, List<UnitUserData>> m_units = new Dictionary<string, List<UnitUserData>>();
	public List<UpgradeUserData> m_upgrades = new List<UpgradeUserData>();

	public bool m_dirty1 = false;
	public bool m_dirty2 = false;
	public bool m_dirty3 = false;
	public bool m_dirty4 = false;
	public bool m_dirty5 = false;
	public bool m_dirty6 = false;

	public void clear()
	{
		m_listClearedStage = new List<_DataIC>();
		m_itemUserData = new Dictionary<string, List<ItemUserData>>();
		m_seure = new Dictionary<string, ObscuredString>();
		m_coupon = new Dictionary<string, ObscuredString>();
		m_units = new Dictionary<string, List<UnitUserData>>();
		m_upgrades = new List<UpgradeUserData>();
		m_dirty1 = m_dirty2 = m_dirty3 = m_dirty4 = m_dirty5 = m_dirty6 = false;
	}

	// A unit already held (same id and type) is replaced by the new record.
	public void add_unit(UnitUserData _unit)
	{
		List<UnitUserData> list;
		if (!m_units.TryGetValue(_unit.type, out list))
		{
			list = new List<UnitUserData>();
			m_units[_unit.type] = list;
		}
		int idx = list.FindIndex(u => u.id == _unit.id);
		if (idx < 0)
			list.Add(_unit);
		else
			list[idx] = _unit;
		m_dirty5 = true;
	}

	public UnitUserData get_unit_user_data(int _id, string _type, bool _add = false)
	{
		List<UnitUserData> list;
		if (m_units.TryGetValue(_type, out list))
		{
			UnitUserData unit = list.Find(u => u.id == _id);
			if (null != unit)
				return unit;
		}
		if (!_add)
			return null;

		UnitUserData added = new UnitUserData(_id, _type, 0);
		add_unit(added);
		return added;
	}

	// Gold ("Money") and gems ("Cash") go to the Globals counters, heroes and mercenaries become
	// units, hon pieces count up the hon's gExp; anything else stacks in the item list of its type.
	public void add_item(ItemUserData _item)
	{
		switch (_item.type)
		{
		case "Money":
			Globals.instance().curGold += _item.cnt;
			return;
		case "Cash":
			Globals.instance().curGems += _item.cnt;
			return;
		case "Hero":
			if (null == get_unit_user_data(_item.id, "Hero"))
				add_unit(new UnitUserData(_item.id, "Hero", 0));
			return;
		case "Mercenary":
			UnitUserData merc = get_unit_user_data(_item.id, "Mercenary");
			if (null == merc || 0 == merc.gLv)
				add_unit(new UnitUserData(_item.id, "Mercenary"));
			return;
		case "HonPiece":
			UnitUserData hon = get_unit_user_data(_item.id, "Hon", true);
			hon.gExp += _item.cnt;
			m_dirty5 = true;
			return;
		}

		ItemUserData owned = get_item_user_data(_item.id, _item.type, true);
		owned.cnt += _item.cnt;
		m_dirty1 = true;
	}

	public void add_item(int _id, string _type, int _cnt, int _time = 0)
	{
		add_item(new ItemUserData(_id, _type, _cnt, _time));
	}

	// Each reward's count is scaled by _rate (rounded up) before it is granted.
	public void add_item(List<ItemUserData> _items, float _rate = 1f)
	{
		if (null == _items)
			return;

		for (int i = 0; i < _items.Count; ++i)
		{
			if (1f != _rate)
				_items[i].cnt = Mathf.CeilToInt(_items[i].cnt * _rate);
			add_item(_items[i]);
		}
	}

	// Uses one of the item and returns how many are left.
	public int delete_item(int _id, string _type)
	{
		ItemUserData item = find_item(_id, _type);
		if (null == item)
			return 0;

		if (item.cnt > 0)
		{
			item.cnt -= 1;
			m_dirty1 = true;
		}
		return item.cnt;
	}

	public ItemUserData find_item(int _id, string _type)
	{
		List<ItemUserData> list;
		if (!m_itemUserData.TryGetValue(_type, out list))
			return null;
		return list.Find(it => it.id == _id);
	}

	public ItemUserData get_item_user_data(int _id, string _type, bool _add = false)
	{
		ItemUserData item = find_item(_id, _type);
		if (null != item || !_add)
			return item;

		List<ItemUserData> list;
		if (!m_itemUserData.TryGetValue(_type, out list))
		{
			list = new List<ItemUserData>();
			m_itemUserData[_type] = list;
		}
		item = new ItemUserData(_id, _type, 0);
		list.Add(item);
		m_dirty1 = true;
		return item;
	}

	public UpgradeUserData get_upgrade_user_data(int _id, string _type)
	{
		return m_upgrades.Find(u => u.id == _id && u.type == _type);
	}

	// Sets the level of the upgrade, adding its record when there is none yet.
	public void add_upgrade_user_data(int _id, string _type, int _level)
	{
		UpgradeUserData data = get_upgrade_user_data(_id, _type);
		if (null == data)
			m_upgrades.Add(new UpgradeUserData(_id, _type, _level));
		else
			data.lv = _level;
		m_dirty6 = true;
	}
}
