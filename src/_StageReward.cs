/*
 * Turns a reward table into items: get_reward passes each top-level entry to roll, which resolves
 * a group to one random member (recursing, so groups can nest) and a range to one count, then
 * set_reward appends the item.
 */
using System.Collections.Generic;
using UnityEngine;

public struct _StageReward
{
	public List<_SubReward> subItem;

	// Rolls the rewards: each group gives one of its entries, each range a count within it.
	public List<ItemUserData> get_reward()
	{
		List<ItemUserData> list = new List<ItemUserData>();
		if (null != subItem)
		{
			for (int i = 0; i < subItem.Count; ++i)
				roll(ref list, subItem[i]);
		}
		return list;
	}

	void roll(ref List<ItemUserData> _list, _SubReward _reward)
	{
		if (_reward.type == "Group")
		{
			if (0 < _reward.subItem.Count)
				roll(ref _list, _reward.subItem[Random.Range(0, _reward.subItem.Count)]);
			return;
		}
		// The int overload of Random.Range leaves out its upper bound, hence max + 1: count 2 with
		// max 4 gives 2, 3 or 4.
		if (_reward.max > _reward.count)
			_reward.count = Random.Range(_reward.count, _reward.max + 1);
		set_reward(ref _list, _reward);
	}

	public void set_reward(ref List<ItemUserData> _list, _SubReward _reward)
	{
		_list.Add(new ItemUserData(_reward.id, _reward.type, _reward.count));
	}
}
