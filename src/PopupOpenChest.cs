using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Opens a chest: rolls its rewards from its "Gacha" row (the row at the chest number), hands them
/// to the caller, who pays for the chest and grants them, and shows them on the cards.
/// </summary>
public class PopupOpenChest : PopupBase {
	public delegate void OpenedDelegate(List<ItemUserData> _rewards);

	public ItemCard[] m_itemCards = new ItemCard[3];

	public void on_start(int _chest, OpenedDelegate _callback)
	{
		List<ItemUserData> rewards = ItemInfoLoader.instance().m_items["Gacha"][_chest].get_reward();

		for (int i = 0; i < m_itemCards.Length; i++) {
			m_itemCards[i].gameObject.SetActive(i < rewards.Count);
			if (i < rewards.Count) {
				m_itemCards[i].init(rewards[i]);
			}
		}

		_callback(rewards);
	}
}
