using System.Collections.Generic;

// One reward entry: count of item id of type (count to max when max is higher), or, for type
// "Group", one entry picked at random from subItem.
public struct _SubReward
{
	public string type;
	public int id;
	public int count;
	public int max;
	public List<_SubReward> subItem;
}
