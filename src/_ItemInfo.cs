using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

// An item row of ItemInfoLoader; id 0 means not found. nPrice is the list price, nSale the price
// asked; fValue and fValue2 are the row's amounts (gems or gold and bonus, item effect, ...).
public struct _ItemInfo
{
	public int id;
	public string type;
	public string strName;
	public string strPicFile;
	public ObscuredInt nSale;
	public ObscuredInt nPrice;
	public ObscuredFloat fValue;
	public ObscuredFloat fValue2;
	public bool isOpen;
	public Dictionary<string, string> dicStat;
	// What the item gives (packages, chests, coupons), rolled by get_reward.
	public List<_SubReward> reward;

	public List<ItemUserData> get_reward()
	{
		return new _StageReward { subItem = reward }.get_reward();
	}
}
