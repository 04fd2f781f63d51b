/*
 * Orders boxed int ids of "Hon" items for a non-generic sort, looking each up in DataManager and
 * ItemInfoLoader: higher grade (gLv) comes first, and on equal grades higher cost comes first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HonComparer : IComparer
{
	public int Compare(object x, object y)
	{
		UnitUserData _hon_data_left = DataManager.instance().get_unit_user_data((int)x, "Hon", false);
		UnitUserData _hon_data_right = DataManager.instance().get_unit_user_data((int)y, "Hon", false);

		_ItemInfo _hon_info_left = ItemInfoLoader.instance().find_item_by_id((int)x, "Hon");
		_ItemInfo _hon_info_right = ItemInfoLoader.instance().find_item_by_id((int)y, "Hon");
		//Sorting first by Grade

		if (_hon_data_left.gLv < _hon_data_right.gLv)
		{
			// A positive result puts the left id after the right, so grades 3 and 5 sort as 5, 3.
			return 1;
		}
		else if(_hon_data_left.gLv == _hon_data_right.gLv)
		{
			//Sorting by Cost
			int _hon_cost_left = int.Parse(_hon_info_left.dicStat["cost"]);
			// Cost is parsed from text only on grade ties; equal costs return 0, leaving those
			// ids' order to the sort.
			int _hon_cost_right = int.Parse(_hon_info_right.dicStat["cost"]);
			
			if(_hon_cost_left < _hon_cost_right)
			{
				return 1;
			}
			else if(_hon_cost_left == _hon_cost_right)
			{
				return 0;
			}
			else
			{
				return -1;
			}
		}
		else
		{
			return -1;
		}
	}
}
