using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Menu of a built tower: upgrade to the next tower (_TowerData.strNextTower) for that tower's price,
/// less the "buy_p" buffs as in PopupTowerBuild, or sell for nSellGold. No upgrade is offered past
/// the last tower or the stage's nMaxTowerGrade. Closing hides the tower's range.
/// </summary>
public class PopupTowerUpgrade : PopupBase
{
	#region [Variables]
	public	Transform	m_btnUpgrade;
	public	Transform	m_btnSell;
	private	Agent		m_tower;
	private	_TowerData	m_data;
	#endregion	// [Variables]

	#region [MonoBehaviour Events]
	void OnDisable()
	{
		release_tower();
	}
	#endregion	// [MonoBehaviour Events]

	#region [External Functions]
	public	void	init(Agent _tower)
	{
		release_tower();
		m_tower = _tower;
		m_data = TowerInfoLoader.instance().get_data(_tower.m_strKey);

		refresh_ui();
	}
	public	void	refresh_ui()
	{
		string	strNext = get_next_tower();
		m_btnUpgrade.gameObject.SetActive(null != strNext);
		if(null != strNext)
		{
			int		nPriceGold = get_price(strNext);
			m_btnUpgrade.GetComponent<Button>().interactable = KgGameLogic.instance().get_game_gold() >= nPriceGold;
			m_btnUpgrade.Find("txtPrice").GetComponent<Text>().text = nPriceGold.ToString();
		}
		m_btnSell.Find("txtPrice").GetComponent<Text>().text = m_data.nSellGold.ToString();
	}
	public	void	on_btn_close()
	{
		SoundPool.instance().play_sound("ui_memu_click2", null);

		PopupManager.instance().on_close_one_popup(false);
	}
	public	void	on_btn_upgrade()
	{
		KgGameLogic		cLogic = KgGameLogic.instance();
		string			strNext = get_next_tower();
		if(null == strNext)
			return;

		// Gold is checked again on press, as in PopupTowerBuild; if short, nothing happens.
		int				nPriceGold = get_price(strNext);
		if(cLogic.get_game_gold() >= nPriceGold)
		{
			Agent	tower = m_tower;
			cLogic.update_gold(cLogic.get_game_gold() - nPriceGold);

			on_btn_close();

			// The old tower is released after the new one has taken over its warriors.
			cLogic.build_tower(strNext, tower.transform.position, tower.m_vStandByPos, tower.m_btnSite, tower.m_idSite, tower);
			tower.release(0);
		}
	}
	public	void	on_btn_sell()
	{
		KgGameLogic		cLogic = KgGameLogic.instance();
		Agent			tower = m_tower;

		cLogic.update_gold(cLogic.get_game_gold() + m_data.nSellGold);

		on_btn_close();

		// build_tower disabled the site button; selling frees the site.
		tower.m_btnSite.enabled = true;
		tower.release(0);
	}
	#endregion	// [External Functions]

	#region [Internal Functions]
	string	get_next_tower()
	{
		if(null == m_data.strNextTower || m_data.strNextTower.Length == 0)
			return null;
		if(TowerInfoLoader.instance().get_data(m_data.strNextTower[0]).nGrade > KgGameLogic.instance().m_curLevelData.nMaxTowerGrade)
			return null;
		return m_data.strNextTower[0];
	}
	int		get_price(string _name)
	{
		return PopupTowerBuild.get_price(_name, get_cost_tag(_name));
	}
	static	string	get_cost_tag(string _name)
	{
		switch(_name.Substring(0, 2))
		{
			case "AT":	return "ArcherCost";
			case "BT":	return "BarrackCost";
			case "CT":	return "CannonCost";
			default:	return "MagicCost";
		}
	}
	/// <summary>
	/// Hides the range of the tower shown and leaves it no longer the current tower.
	/// </summary>
	void	release_tower()
	{
		if(!m_tower)
			return;

		m_tower.transform.Find("imgArea").gameObject.SetActive(false);
		if(KgGameLogic.instance() && KgGameLogic.instance().m_curTower == m_tower.gameObject)
			KgGameLogic.instance().m_curTower = null;
		m_tower = null;
	}
	#endregion	// [Internal Functions]
}
