using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A hon summon button of the battle. Slot i holds the hon picked for it in the map select
/// (Globals.get_hon_index, monster "mon<N>", its soul cost from the "Hon" item table) while i is
/// below the unlocked slot count; further slots show their lock. The button is usable while the
/// soul pool (full at the start) covers the cost.
/// </summary>
[RequireComponent(typeof(Button))]
public class HonSlot : MonoBehaviour
{
	public GameObject m_lock;
	public Text m_textCost;
	public Text m_textCount;

	[HideInInspector] public string m_hon = null;
	[HideInInspector] public int m_honCost = 0;
	[HideInInspector] public int m_summonCount = 0;

	public void init(int _slotCount, int _index)
	{
		m_hon = null;
		int honIdx = _index < _slotCount ? Globals.instance().get_hon_index(_index) : 0;
		UnitUserData data = honIdx > 0 ? DataManager.instance().get_unit_user_data(honIdx, "Hon", false) : null;
		if (null != data && data.gLv > 0)
		{
			m_hon = "mon" + honIdx;
			m_honCost = int.Parse(ItemInfoLoader.instance().find_item_by_id(honIdx, "Hon").dicStat["cost"]);
		}

		m_lock.SetActive(_index >= _slotCount);
		m_textCost.text = null == m_hon ? "" : m_honCost.ToString();
		on_clear_summon();
		GetComponent<Button>().interactable = null != m_hon;
	}

	public void update_cost(int _pool)
	{
		GetComponent<Button>().interactable = null != m_hon && _pool >= m_honCost;
	}

	public void on_summon()
	{
		m_summonCount++;
		m_textCount.text = m_summonCount.ToString();
	}

	public void on_clear_summon()
	{
		m_summonCount = 0;
		m_textCount.text = "";
	}
}
