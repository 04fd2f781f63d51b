/*
 * Drives the infinity and chapter stage-select popup: it loads stage data for the mode picked by a
 * toggle, shows the player's saved wave record and score, lists the per-wave rewards, and lets the
 * player pick heroes, a mercenary and hon units for the run. Opening goes on_btn_show, then
 * OnEnable works out how many hon slots upgrades grant, then co_start loads stage info and the
 * minimap and fills every slot. Switching modes runs co_change, which reloads the same data but
 * refreshes only the reward list. The chosen units are written into Globals, which the
 * slot-drawing methods read back, and on_btn_play_level hands m_mode to the scene loader.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Spine.Unity;
using CodeStage.AntiCheat.ObscuredTypes;

public class PopupInfinity : PopupBase
{
	public GameObject				m_objMainDlg;
	public GameObject				m_objBlackScreen;

	public GameObject				m_objCommon;
	public GameObject				m_objWait;

	public GameObject				m_newChapter;

	/// <summary>
	/// Value stored under the "new_chapter" player pref once the player has opened chapter 4; while
	/// the pref holds any other value, both new-chapter marks stay visible.
	/// </summary>
	public const int NEW_CHAPTER = 4;

	/// <summary>
	/// Indexed by mode number: element 0 is used for "infinity" and element N for "chapterN",
	/// matching the index parsed from the mode name.
	/// </summary>
	public RawImage[]				m_imgMiniMap;

	public TextMeshProUGUI			m_txtTitle;
	/// <summary>
	/// Indexed the same way as m_imgMiniMap, so each mode writes its info text into its own
	/// element.
	/// </summary>
	public TextMeshProUGUI[]		m_txtInfo;
	public TextMeshProUGUI			m_txtRecord;
	public DynamicScrollView		m_rewardList;

	public Transform[]				m_heroSlot;
	public Transform				m_petSlot;
	public Transform				m_honSlot;
	public Transform				m_mercenarySlot;

	public Transform[]				m_selectHeroSlot2;
	public ToggleGroup				m_tgHeroList;
	public ScrollRect				m_srHero;

	public Transform				m_mercenarySlot2;
	public ToggleGroup				m_tgMercenaryList;
	public ScrollRect				m_srMercenary;

	public Transform[]				m_selectHonSlot2;
	public DynamicScrollView		m_honList;
	/// <summary>
	/// Position in the hon scroll list of the currently highlighted entry; on_click_hon_list uses
	/// it to clear the old highlight before setting the new one.
	/// </summary>
	int								m_curHonIndex = 0;
	/// <summary>
	/// Which of the m_selectHonSlot2 slots a hon pick from the list is assigned to; set by
	/// on_btn_select_hon_slot.
	/// </summary>
	int								m_selectHonSlotIndex;

	/// <summary>
	/// Number of usable hon slots: 1 plus the "count" stats of every owned HonSlot upgrade buff,
	/// worked out in OnEnable and capped at 4 when drawn.
	/// </summary>
	ObscuredInt						m_honSoltCount = 1;

	/// <summary>
	/// Either "infinity" or a toggle name of the form "chapterN"; it selects the reward table, the
	/// stage bundle, the localized text keys and the coupon keys.
	/// </summary>
	ObscuredString					m_mode = "infinity";
	/// <summary>
	/// Best wave and score for the current mode, parsed from strings in the user's coupon
	/// dictionary under m_mode + "_wave" and m_mode + "_score"; 0 when absent.
	/// </summary>
	ObscuredInt						m_waveRecord = 0;
	ObscuredInt						m_score = 0;

	// for hero
	List<int>						m_selectedHeroIndex = new List<int>();
	/// <summary>
	/// 0 for the left hero slot and 1 for the right one; selects which Globals hero index
	/// on_btn_select_hero overwrites.
	/// </summary>
	int								m_selectHeroSlotIndex;

	/// <summary>
	/// Toggles whose spine shadows currently play the selected animation; an invalid pick re-checks
	/// them so the selection does not move.
	/// </summary>
	Toggle							m_curHero;
	Toggle							m_curMercenary;
	int								m_selectedMercenaryIndex;
	/// <summary>
	/// Position of the selected mercenary among the owned entries after update_mercenary_scroll
	/// reorders the list; used to scroll it into view.
	/// </summary>
	int								m_selectedMercenaryPos;

	/// <summary>
	/// Stage data for m_mode. Its disableHero1, disableHero2, disableSummon, disablePet and
	/// disableHon flags decide which slots are locked, so it must be loaded before any slot update
	/// runs.
	/// </summary>
	_StageLevel						m_stageInfo;

	/// <summary>
	/// Rewards for "infinity" mode, in ascending wave order. A row's array index is also its
	/// ScrollViewItem.m_index in the reward list, so on_btn_get_reward reads back the same row that
	/// was drawn.
	/// </summary>
	static _InfinityReward[] s_waveReward =
	{
		new _InfinityReward{wave = 1, id = 1, type = "Money", count = 2000},
		new _InfinityReward{wave = 5, id = 1, type = "Cash", count = 100},
		new _InfinityReward{wave = 10, id = 1, type = "Money", count = 5000},
		new _InfinityReward{wave = 15, id = 1, type = "Cash", count = 250},
		new _InfinityReward{wave = 20, id = 1, type = "Cash", count = 500},
		new _InfinityReward{wave = 25, id = 1, type = "Cash", count = 1000},
		new _InfinityReward{wave = 30, id = 5, type = "Mercenary", count = 1},
		new _InfinityReward{wave = 35, id = 3, type = "InGame", count = 5},
		new _InfinityReward{wave = 40, id = 1, type = "Cash", count = 1000},
		new _InfinityReward{wave = 45, id = 1, type = "Cash", count = 1000},
		new _InfinityReward{wave = 50, id = 6, type = "Mercenary", count = 1},
	};

	/// <summary>
	/// Per-chapter reward tables, used when m_mode is "chapter1" to "chapter4"; any other mode
	/// falls back to s_waveReward. Their last row is at wave 30, which update_reward_list makes
	/// claimable at a record of exactly 30.
	/// </summary>
	static _InfinityReward[] s_waveChapter1 =
	{
		new _InfinityReward{wave = 1, id = 15, type = "Food", count = 2},
		new _InfinityReward{wave = 5, id = 1, type = "Money", count = 2000},
		new _InfinityReward{wave = 10, id = 5, type = "HonPiece", count = 5},
		new _InfinityReward{wave = 15, id = 1, type = "Cash", count = 300},
		new _InfinityReward{wave = 20, id = 5, type = "InGame", count = 3},
		new _InfinityReward{wave = 25, id = 20, type = "HonPiece", count = 3},
		new _InfinityReward{wave = 30, id = 1, type = "Cash", count = 1000},
	};

	static _InfinityReward[] s_waveChapter2 =
	{
		new _InfinityReward{wave = 1, id = 15, type = "Food", count = 2},
		new _InfinityReward{wave = 5, id = 1, type = "Money", count = 2000},
		new _InfinityReward{wave = 10, id = 5, type = "HonPiece", count = 5},
		new _InfinityReward{wave = 15, id = 1, type = "Cash", count = 300},
		new _InfinityReward{wave = 20, id = 5, type = "InGame", count = 3},
		new _InfinityReward{wave = 25, id = 20, type = "HonPiece", count = 3},
		new _InfinityReward{wave = 30, id = 9, type = "Mercenary", count = 1},
	};

	static _InfinityReward[] s_waveChapter3 =
	{
		new _InfinityReward{wave = 1, id = 15, type = "Food", count = 2},
		new _InfinityReward{wave = 5, id = 1, type = "Money", count = 2000},
		new _InfinityReward{wave = 10, id = 5, type = "HonPiece", count = 5},
		new _InfinityReward{wave = 15, id = 1, type = "Cash", count = 300},
		new _InfinityReward{wave = 20, id = 5, type = "InGame", count = 3},
		new _InfinityReward{wave = 25, id = 7, type = "HonPiece", count = 3},
		new _InfinityReward{wave = 30, id = 10, type = "Mercenary", count = 1},
	};

	static _InfinityReward[] s_waveChapter4 =
	{
		new _InfinityReward{wave = 1, id = 15, type = "Food", count = 2},
		new _InfinityReward{wave = 5, id = 1, type = "Money", count = 2000},
		new _InfinityReward{wave = 10, id = 12, type = "HonPiece", count = 5},
		new _InfinityReward{wave = 15, id = 1, type = "Cash", count = 300},
		new _InfinityReward{wave = 20, id = 3, type = "InGame", count = 4},
		new _InfinityReward{wave = 25, id = 7, type = "HonPiece", count = 3},
		new _InfinityReward{wave = 30, id = 8, type = "HonPiece", count = 3},
	};

	/// <summary>
	/// The popup must be active before StartCoroutine, because Unity cannot start a coroutine on an
	/// inactive GameObject; activating it also runs OnEnable, which sets the hon slot count first.
	/// </summary>
	public void on_btn_show(string _mode)
	{
		m_objMainDlg.SetActive(false);
		gameObject.SetActive(true);

		StartCoroutine(co_start());
	}

	void Awake()
	{
		// Seeds the mercenary choice from Globals; co_start and co_change read it again each time
		// data loads.
		m_selectedMercenaryIndex = Globals.instance().firstMercenaryIndex;
	}

	void OnEnable()
	{
		// Collects every buff from owned Hon upgrades by target name. A skill at level lv
		// contributes levels[0] to levels[lv-1], so for lv 2 both of its first two levels count;
		// skills without user data or at level 0 are skipped.
		m_objBlackScreen.SetActive(true);

	// hon hide slot count
		Dictionary<string, List<_UpgradeBuff>> groups = new Dictionary<string, List<_UpgradeBuff>>();

		_UpgradeInfo unit_info = UpgradeInfoLoader.instance().m_upgradeUnit["Hon"];
		for(int sIdx = 0; sIdx < unit_info.skills.Count; sIdx++)
		{
			UpgradeUserData uud = DataManager.instance().get_upgrade_user_data(sIdx, "Hon");
			if(null == uud || uud.lv <= 0)
				continue;

			_UpgradeSkill skill = unit_info.skills[sIdx];
			for(int lIdx = 0; lIdx < uud.lv && lIdx < skill.levels.Count; lIdx++)
			{
				_UpgradeLevel level = skill.levels[lIdx];
				for(int bIdx = 0; bIdx < level.buffs.Count; bIdx++)
				{
					_UpgradeBuff buff = level.buffs[bIdx];
					for(int tIdx = 0; tIdx < buff.target.Length; tIdx++)
					{
						if(false == groups.ContainsKey(buff.target[tIdx]))
							groups[buff.target[tIdx]] = new List<_UpgradeBuff>();

						groups[buff.target[tIdx]].Add(buff);
					}
				}
			}
		}

		// Reset before summing so that reopening the popup does not add the bonus again. Example:
		// two HonSlot buffs with a count of 1 each give 1 + 1 + 1 = 3 slots.
		m_honSoltCount = 1;
		if(true == groups.ContainsKey("HonSlot"))
		{
			List<_UpgradeBuff> buffs = groups["HonSlot"];
			for(int idx = 0; idx < buffs.Count; ++idx)
			{
				if(true == buffs[idx].dicStat.ContainsKey("count"))
					m_honSoltCount += int.Parse(buffs[idx].dicStat["count"][0]);
			}
		}

		// Both the popup mark and the lobby mark stay shown until the pref equals NEW_CHAPTER,
		// which on_btn_change writes the first time chapter 4 is opened.
		int _newChapter = PlayerPrefs.GetInt("new_chapter", 0);
		m_newChapter.SetActive(true && !(_newChapter == NEW_CHAPTER));
		SceneLobby.instance().m_newChapterMark.SetActive(true && !(_newChapter == NEW_CHAPTER));
	}

	void OnDisable()
	{
		m_objBlackScreen.SetActive(false);
	}

	/// <summary>
	/// Loads the "stage/stage_" + mode bundle, then polls m_isLoaded once per frame before reading
	/// a texture from it. For "chapter3", Substring(7) removes the seven letters of "chapter",
	/// leaving "3", so the minimap goes into m_imgMiniMap[3].
	/// </summary>
	IEnumerator co_load_state_resource(string _mode)
	{
		BundleManager.instance().load_stage("stage/stage_" + _mode);
		while(false == BundleManager.instance().m_isLoaded)
		{
			yield return null;
		}

		int index = 0;
		if(_mode != "infinity")
		{
			index = int.Parse(_mode.Substring(7, _mode.Length - 7));
		}

		if(_mode != string.Empty)
		{
			m_imgMiniMap[index].texture = BundleManager.instance().load_stage_resource<Texture>("Battle_BG_" + _mode);
		}
	}

	IEnumerator co_start()
	{
		// Both loads are waited on in turn, because the wave record, texts and slot locks below
		// depend on m_stageInfo and on the loaded bundle.
		yield return StartCoroutine(StageInfoLoader.instance().co_load(m_mode));
		m_stageInfo = StageInfoLoader.instance().m_stage;
		
		yield return StartCoroutine(co_load_state_resource(m_mode));

		m_waveRecord = 0;
		if(DataManager.instance().m_userData.m_coupon.ContainsKey(m_mode + "_wave"))
		{
			m_waveRecord = int.Parse((string)DataManager.instance().m_userData.m_coupon[m_mode + "_wave"]);
		}
		m_score = 0;
		if(DataManager.instance().m_userData.m_coupon.ContainsKey(m_mode + "_score"))
		{
			m_score = int.Parse((string)DataManager.instance().m_userData.m_coupon[m_mode + "_score"]);
		}

		// Same parsing as co_load_state_resource: 0 for "infinity", N for "chapterN".
		int index = 0;
		if(m_mode != "infinity")
		{
			index = int.Parse(m_mode.Substring(7, m_mode.Length - 7));
		}

		m_txtTitle.text = LocalTextLoader.instance().get_string(m_mode + "_title");
		m_txtInfo[index].text = string.Format(LocalTextLoader.instance().get_string(m_mode + "_info"), m_waveRecord, m_score);
		m_txtRecord.text = string.Format(LocalTextLoader.instance().get_string("infinity_record"), m_waveRecord);

		// Rebuilt as exactly two entries, which update_hero_slot and update_hero_2 overwrite by
		// index 0 and 1.
		m_selectedHeroIndex.Clear();
		m_selectedHeroIndex.Add(Globals.instance().firstHeroIndex);
		m_selectedHeroIndex.Add(Globals.instance().secondHeroIndex);

		m_selectedMercenaryIndex = Globals.instance().firstMercenaryIndex;

		// The dialog is shown one frame after loading, and a frame is yielded between slot
		// updates, which spreads the work over several frames.
		yield return null;
		m_objMainDlg.SetActive(true);

		update_hero_slot();
		yield return null;
		update_hon_slot();
		yield return null;
		update_mercenary_slot();
		yield return null;
		update_reward_list();
	}

	/// <summary>
	/// Indexed by chapter number minus 1: chapters 1 to 4 are open and a fifth entry is closed. A
	/// closed chapter hides m_objCommon and loads nothing.
	/// </summary>
	static bool[] s_open = {
		true,
		true,
		true,
		true,
		false
	};

	/// <summary>
	/// Toggle names double as mode strings. Re-selecting the current mode and the "off" callback of
	/// a toggle being unchecked both return at once, so each change loads only once.
	/// </summary>
	public void on_btn_change(Toggle _toggle)
	{
		if(m_mode == _toggle.name)
			return;
		
		if(false == _toggle.isOn)
			return;

		m_mode = _toggle.name;
		if(m_mode == "infinity")
		{
			m_objCommon.SetActive(true);

			// m_objWait stays visible until co_change finishes; it is switched off only at the end
			// of that coroutine.
			m_objWait.SetActive(true);
			StartCoroutine(co_change());
		}
		else
		{
			// For "chapter4" the parsed index is 4, which clears the new-chapter marks and saves
			// the pref before the index is turned into a zero-based s_open lookup.
			int index = int.Parse(_toggle.name.Substring(7, _toggle.name.Length - 7));
			if(m_newChapter.activeSelf && index == NEW_CHAPTER)
			{
				PlayerPrefs.SetInt("new_chapter", NEW_CHAPTER);
				PlayerPrefs.Save();

				m_newChapter.SetActive(false);
				SceneLobby.instance().m_newChapterMark.SetActive(false);
			}

			index -= 1;
			m_objCommon.SetActive(s_open[index]);
			if(s_open[index])
			{
				m_objWait.SetActive(true);
				StartCoroutine(co_change());
			}
		}
	}

	/// <summary>
	/// Same loading steps as co_start, but hero, hon and mercenary slots are not redrawn, only the
	/// reward list, and the wait overlay is then hidden.
	/// </summary>
	IEnumerator co_change()
	{
		yield return StartCoroutine(StageInfoLoader.instance().co_load(m_mode));
		m_stageInfo = StageInfoLoader.instance().m_stage;

		yield return StartCoroutine(co_load_state_resource(m_mode));

		m_waveRecord = 0;
		if(DataManager.instance().m_userData.m_coupon.ContainsKey(m_mode + "_wave"))
		{
			m_waveRecord = int.Parse((string)DataManager.instance().m_userData.m_coupon[m_mode + "_wave"]);
		}
		m_score = 0;
		if(DataManager.instance().m_userData.m_coupon.ContainsKey(m_mode + "_score"))
		{
			m_score = int.Parse((string)DataManager.instance().m_userData.m_coupon[m_mode + "_score"]);
		}

		int index = 0;
		if(m_mode != "infinity")
		{
			index = int.Parse(m_mode.Substring(7, m_mode.Length - 7));
		}

		m_txtTitle.text = LocalTextLoader.instance().get_string(m_mode + "_title");
		m_txtInfo[index].text = string.Format(LocalTextLoader.instance().get_string(m_mode + "_info"), m_waveRecord, m_score);
		m_txtRecord.text = string.Format(LocalTextLoader.instance().get_string("infinity_record"), m_waveRecord);

		m_selectedHeroIndex.Clear();
		m_selectedHeroIndex.Add(Globals.instance().firstHeroIndex);
		m_selectedHeroIndex.Add(Globals.instance().secondHeroIndex);

		m_selectedMercenaryIndex = Globals.instance().firstMercenaryIndex;

		update_reward_list();

		m_objWait.SetActive(false);
	}

	public void on_btn_get_reward(Component caller)
	{
		// The ScrollViewItem index was set to the row position in update_reward_list, so it picks
		// the matching row of the same table chosen there for m_mode.
		ScrollViewItem svi = caller.GetComponent<ScrollViewItem>();
		if(null == svi)
			return;

		_InfinityReward _reward = s_waveReward[svi.m_index];
		if(m_mode == "chapter1")
			_reward = s_waveChapter1[svi.m_index];
		else if(m_mode == "chapter2")
			_reward = s_waveChapter2[svi.m_index];	
		else if(m_mode == "chapter3")
			_reward = s_waveChapter3[svi.m_index];
		else if(m_mode == "chapter4")
			_reward = s_waveChapter4[svi.m_index];

		// A reward counts as claimed when its coupon key holds a non-empty string. Eligibility by
		// wave is decided in update_reward_list, which hides or disables the button.
		string value = string.Empty;
		string couponKey = m_mode + "_reward_" + _reward.wave;
		if(DataManager.instance().m_userData.m_coupon.ContainsKey(couponKey))
		{
			value = (string)DataManager.instance().m_userData.m_coupon[couponKey];
		}

		if(value == string.Empty)
		{
			// The claim marker is written and saved before the item is added, so the reward is
			// recorded as taken before the item save runs.
			DataManager.instance().m_userData.m_coupon[couponKey] = _reward.wave.ToString();
			DataManager.instance().save_etc_data4();					// 쿠폰
				
	#region add item
			DataManager.instance().m_userData.add_item(new ItemUserData(_reward.id, _reward.type, _reward.count, 0));
			DataManager.instance().save_etc();
	#endregion

			_ItemInfo ii = ItemInfoLoader.instance().find_item_by_id(_reward.id, _reward.type);

			string key = LocalTextLoader.instance().get_string("ui_reward");

			string name = LocalTextLoader.instance().get_item_name(_reward.id.ToString(), _reward.type);
			string text = string.Format(LocalTextLoader.instance().get_string("infinity_reward"), _reward.wave, name, _reward.count);
			PopupManager.instance().on_add_popup("popupItemInfo");
			// Uses the item info found above for the picture; the popup is added first so curPopup
			// refers to it.
			PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(key, text, ii.strPicFile, null, false);

			FacebookManager.instance().ReportInfinityReward(m_mode, _reward.wave);

			// Redrawing turns this row's button off and grays its icon, because the coupon key is
			// now set.
			update_reward_list();
		}
	}

	public void on_btn_close()
	{
		m_objBlackScreen.SetActive(false);
		gameObject.SetActive(false);
	}

	public void on_btn_play_level()
	{
		// The battle scene reads the mode from Globals, so it has to be set before the scene load
		// starts.
		Globals.instance().m_mode = m_mode;
		LoadScene.instance().on_play_scene();
	}

#region hero
	/// <summary>
	/// Draws the two selection slots, then the hero list states, then waits a frame in
	/// co_init_change_hero so the list layout exists before it scrolls and checks toggles.
	/// </summary>
	public void on_btn_show_change_hero()
	{
		update_hero_2();

		update_hero_scroll();

		StartCoroutine(co_init_change_hero());
	}

	IEnumerator co_init_change_hero()
	{
		yield return null;

		// Scrolls toward the first hero, assuming list children are ordered by hero index.
		// Example: hero 3 in a list of 10 children gives (3 - 1) / 10 = 0.2.
		m_srHero.horizontalNormalizedPosition = ((float)(Globals.instance().firstHeroIndex - 1)) / ((float)m_tgHeroList.transform.childCount);

		// The last child is not searched, and only the first match is checked before the coroutine
		// stops.
		int heroCount = m_tgHeroList.transform.childCount - 1;
		for(int idx = 0; idx < heroCount; ++idx)
		{
			Transform child = m_tgHeroList.transform.GetChild(idx);

			int charIdx = int.Parse(child.name);
			if(m_selectedHeroIndex[m_selectHeroSlotIndex] == charIdx)
			{
				child.GetComponent<Toggle>().isOn = true;
				yield break;
			}
		}
	}

	/// <summary>
	/// Picks above m_heroLimit or with a visible lock are rejected by re-checking the previous
	/// toggle in the ToggleGroup, which moves the selection back.
	/// </summary>
	public void on_btn_select_hero(Toggle _toggle)
	{
		if(false == _toggle.isOn)
			return;

		int index =  int.Parse(_toggle.name);

		if(Globals.instance().m_heroLimit < index)
		{
			if(null != m_curHero)
				m_curHero.isOn = true;

			return;
		}

		if(_toggle.transform.Find("lock").gameObject.activeSelf)
		{
			if(null != m_curHero)
				m_curHero.isOn = true;

			return;
		}

		// The old choice goes back to skin "B" looping "idle", and the new one gets skin "W"
		// looping "play"; SetToSetupPose is called so the skin change takes effect.
		if(m_curHero)
		{
			Transform trans = m_curHero.transform.Find("spineShadow");
			if(trans)
			{
				SkeletonGraphic comp = trans.GetComponent<SkeletonGraphic>();
				comp.initialSkinName = "B";
				comp.Skeleton.SetToSetupPose();
				comp.AnimationState.SetAnimation(0, "idle", true);
			}
		}

		m_curHero = _toggle;

		Transform trans2 = m_curHero.transform.Find("spineShadow");
		if(trans2)
		{
			SkeletonGraphic comp2 = trans2.GetComponent<SkeletonGraphic>();
			comp2.initialSkinName = "W";
			comp2.Skeleton.SetToSetupPose();
			comp2.AnimationState.SetAnimation(0, "play", true);
		}

		// 왼쪽 히어로 슬롯
		if(m_selectHeroSlotIndex == 0)
		{
			// A hero can fill only one slot: picking the other slot's hero here clears that slot
			// to 0, which the slot drawers show as an empty question mark.
			Globals.instance().firstHeroIndex = index;
			if(Globals.instance().secondHeroIndex == index)
				Globals.instance().secondHeroIndex = 0;
		}
		// 오른쪽 히어로 슬롯
		else
		{
			Globals.instance().secondHeroIndex = index;
			if(Globals.instance().firstHeroIndex == index)
				Globals.instance().firstHeroIndex = 0;
		}
		
		update_hero_2();
	}

	/// <summary>
	/// Only updates the slot index and the two slot backgrounds; the hero list is not redrawn.
	/// </summary>
	public void on_btn_select_slot(int _index)
	{
		m_selectHeroSlotIndex = _index;

		for(int idx = 0; idx < m_selectHeroSlot2.Length; ++idx)
		{
			Transform slot = m_selectHeroSlot2[idx];
			Image ii = slot.GetComponent<Image>();
			if(null != ii)
			{
				if(_index != idx)
					ii.sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_FoodTypeBG_3", "/04_UI/");
				else
					ii.sprite = BundleManager.instance().load_resource<Sprite>("image", "Btn_Icon", "/02_Button/");
			}
		}
	}
#endregion

#region mercenary
	public void on_btn_show_change_mercenary()
	{
		update_mercenary_2();

		update_mercenary_scroll();

		StartCoroutine(co_init_change_mercenary());
	}

	IEnumerator co_init_change_mercenary()
	{
		yield return null;

		// Uses the position among the reordered owned mercenaries that update_mercenary_scroll
		// stored, not the mercenary index.
		m_srMercenary.horizontalNormalizedPosition = ((float)m_selectedMercenaryPos)/ ((float)m_tgMercenaryList.transform.childCount);

		// 마지막 child는 제외, 땜빵용
		int mercenaryCount = m_tgMercenaryList.transform.childCount - 1;
		for(int idx = 0; idx < mercenaryCount; ++idx)
		{
			Transform child = m_tgMercenaryList.transform.GetChild(idx);

			int charIdx = int.Parse(child.name);
			if(m_selectedMercenaryIndex == charIdx)
			{
				child.GetComponent<Toggle>().isOn = true;
				yield break;
			}
		}
	}

	/// <summary>
	/// Follows the same rejection and animation steps as on_btn_select_hero, but one mercenary slot
	/// exists, so the pick is written straight to Globals.firstMercenaryIndex.
	/// </summary>
	public void on_btn_select_mercenary(Toggle _toggle)
	{
		if(false == _toggle.isOn)
			return;

		int index =  int.Parse(_toggle.name);

		if(Globals.instance().m_mercenaryLimit < index)
		{
			if(null != m_curMercenary)
				m_curMercenary.isOn = true;

			return;
		}

		if(_toggle.transform.Find("lock").gameObject.activeSelf)
		{
			if(null != m_curMercenary)
				m_curMercenary.isOn = true;

			return;
		}

		if(m_curMercenary)
		{
			Transform trans = m_curMercenary.transform.Find("spineShadow");
			if(trans)
			{
				SkeletonGraphic comp = trans.GetComponent<SkeletonGraphic>();
				comp.initialSkinName = "B";
				comp.Skeleton.SetToSetupPose();
				comp.AnimationState.SetAnimation(0, "idle", true);
			}
		}

		m_curMercenary = _toggle;

		Transform trans2 = m_curMercenary.transform.Find("spineShadow");
		if(trans2)
		{
			SkeletonGraphic comp2 = trans2.GetComponent<SkeletonGraphic>();
			comp2.initialSkinName = "W";
			comp2.Skeleton.SetToSetupPose();
			comp2.AnimationState.SetAnimation(0, "play", true);
		}

		m_selectedMercenaryIndex = index;
		Globals.instance().firstMercenaryIndex = index;

		update_mercenary_2();
	}
#endregion

#region hon
	/// <summary>
	/// Rebuilds the hon list before drawing the slots, so that list children exist when
	/// on_click_hon_list is called.
	/// </summary>
	public void on_btn_show_change_hon()
	{
		refresh_hon_list();

		update_hon_2();
	}

	public void on_click_hon_list(int _index)
	{
		// _index is the position in the list content; the old highlight is found by m_curHonIndex,
		// which holds the previous click's ScrollViewItem index.
		Transform item = m_honList.m_scrollContent.transform.GetChild(_index);
		if(null == item)
			return;

		ScrollViewItem svi = item.GetComponent<ScrollViewItem>();

		Transform _orimage = m_honList.m_scrollContent.transform.GetChild(m_curHonIndex);
		if(_orimage)
		{
			Transform image_select1 = _orimage.Find("Image_Select");
			if(image_select1)
				image_select1.gameObject.SetActive(false);
		}

		Transform _image = item.Find("Image_Select");
		if(_image)
			_image.gameObject.SetActive(true);

		m_curHonIndex = svi.m_index;

		// The hon is assigned to the selected slot only if it is owned with a gLv above 0;
		// otherwise only the highlight moves.
		UnitUserData unitData = DataManager.instance().get_unit_user_data(PopupHeroRoom.s_honList[m_curHonIndex], "Hon");
		if(null != unitData && 0 < unitData.gLv)
		{
			Globals.instance().set_hon_index(m_selectHonSlotIndex, PopupHeroRoom.s_honList[m_curHonIndex]);
		}

		update_hon_2();
	}

	public void on_btn_select_hon_slot(int _index)
	{
		m_selectHonSlotIndex = _index;

		for(int idx = 0; idx < m_selectHonSlot2.Length; ++idx)
		{
			Transform slot = m_selectHonSlot2[idx];
			Image ii = slot.GetComponent<Image>();
			if(null != ii)
			{
				if(_index != idx)
					ii.sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_FoodTypeBG_3", "/04_UI/");
				else
					ii.sprite = BundleManager.instance().load_resource<Sprite>("image", "Btn_Icon", "/02_Button/");
			}
		}
	}
#endregion

	/// <summary>
	/// Rebuilds the reward rows for m_mode, sets each row's m_index to its position, and decides
	/// per row whether the claim button is hidden, active or spent.
	/// </summary>
	public void update_reward_list()
	{
		_InfinityReward[] rewards = s_waveReward;
		if(m_mode == "chapter1")
			rewards = s_waveChapter1;
		else if(m_mode == "chapter2")
			rewards = s_waveChapter2;	
		else if(m_mode == "chapter3")
			rewards = s_waveChapter3;
		else if(m_mode == "chapter4")
			rewards = s_waveChapter4;

		// The scroll view gets the row count first, and initialize_list then creates the children
		// that are filled below.
		m_rewardList.m_noOfItems = rewards.Length;
		m_rewardList.initialize_list();

		Transform content = m_rewardList.m_scrollContent.transform;
		for(int idx = 0; idx < content.childCount; ++idx)
		{
			ScrollViewItem svi = content.GetChild(idx).GetComponent<ScrollViewItem>();
			if(null == svi)
				continue;

			svi.m_index = idx;

			svi.gameObject.SetActive(true);

			Transform root = svi.transform;
			Button btn_get = root.Find("Button_Get").GetComponent<Button>();
			Transform trans_icon = root.Find("Image_ItemBG/Image_Icon");
			Transform trans_cash = root.Find("Image_ItemBG/Raw_Dia");
			GameObject check = root.Find("Image_ItemBG/Raw_Check").gameObject;
			check.SetActive(false);

			Text txt_desc = root.Find("Text_Desc").GetComponent<Text>();
			TextMeshProUGUI tmpRewardText = root.Find("Image_ItemBG/TMP_Reward").GetComponent<TextMeshProUGUI>();

			RawImage _icon = null;

			_InfinityReward reward = rewards[idx];
			_ItemInfo ii = ItemInfoLoader.instance().find_item_by_id(reward.id, reward.type);
			// Cash and Money rows show the texture on the Raw_Dia image at native size; other
			// types use the nested icon, which falls back to the "/Picture/" folder when the
			// "/03_Item/" load returns null.
			if(reward.type == "Cash" || reward.type == "Money")
			{
				trans_cash.gameObject.SetActive(true);
				trans_icon.gameObject.SetActive(false);

				trans_cash.GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", ii.strPicFile, "/03_Item/");
				trans_cash.GetComponent<RawImage>().SetNativeSize();
				trans_cash.GetComponent<RawImage>().color = Color.white;
			}
			else
			{
				trans_cash.gameObject.SetActive(false);
				trans_icon.gameObject.SetActive(true);

				_icon = trans_icon.Find("Image/RawImage").GetComponent<RawImage>();
				_icon.texture = BundleManager.instance().load_resource<Texture>("image", ii.strPicFile, "/03_Item/");
				if(_icon.texture == null) // mercenary의 경우
				{					
					_icon.texture = BundleManager.instance().load_resource<Texture>("image", ii.strPicFile, "/Picture/");
				}
			}

			txt_desc.text = string.Format(LocalTextLoader.instance().get_string("infinity_achievement"), reward.wave);
			tmpRewardText.text = reward.count.ToString();

			// A row is reachable when its wave is below the record. Example in "infinity" with a
			// record of 10: waves 1 and 5 show a button, wave 10 does not. Chapter tables end at
			// wave 30, which is also accepted when the record is exactly 30.
			if(reward.wave < m_waveRecord || (m_mode != "infinity" && reward.wave == 30 && m_waveRecord == 30))
			{
				btn_get.gameObject.SetActive(true);
			
				string value = string.Empty;
				string couponKey = m_mode + "_reward_" + reward.wave;
				if(DataManager.instance().m_userData.m_coupon.ContainsKey(couponKey))
				{
					value = (string)DataManager.instance().m_userData.m_coupon[couponKey];
				}

				// A claimed row gets a disabled button, the check mark and a gray icon; whichever
				// image was used for that row is the one grayed.
				if(value != string.Empty)
				{
					btn_get.interactable = false;
					
					check.SetActive(true);
					
					if(_icon != null)
						_icon.color = Color.gray;
					else
						trans_cash.GetComponent<RawImage>().color = Color.gray;
					
					// 받았던 용병은 언락 상태로 강제 변경..
					if(ii.type == "Mercenary")
					{
						// A claimed mercenary reward that is missing from user data, or at gLv 0,
						// gets a unit record added and saved each time this list is drawn.
						UnitUserData merc = DataManager.instance().get_unit_user_data(ii.id, "Mercenary");
						if(null == merc || merc.gLv == 0)
						{
							DataManager.instance().m_userData.add_unit(new UnitUserData(ii.id, "Mercenary", 0, 1));
							DataManager.instance().save_etc();
						}
					}
				}
				else
				{
					btn_get.interactable = true;
				}
			}
			else
			{
				btn_get.gameObject.SetActive(false);
			}
		}
	}

#region hero
	/// <summary>
	/// Draws the main hero slots from Globals. Slot 0 and slot 1 can be locked by the stage flags,
	/// and any m_heroSlot entries past the two selections are locked by the trailing loop.
	/// </summary>
	public void update_hero_slot()
	{
		m_selectedHeroIndex[0] = Globals.instance().firstHeroIndex;
		m_selectedHeroIndex[1] = Globals.instance().secondHeroIndex;
	
		int idx = 0;
		for(; idx < m_selectedHeroIndex.Count; ++idx)
		{
			if(m_heroSlot.Length <= idx)
			{
				continue;
			}
			if(idx == 0 && m_stageInfo.disableHero1)
			{
				lock_hero(m_heroSlot[idx]);
				continue;
			}	
			if(idx == 1 && m_stageInfo.disableHero2)
			{
				lock_hero(m_heroSlot[idx]);
				continue;
			}

			// Index 0 or below means no hero is chosen, and the slot shows the question-mark icon
			// while its button stays clickable.
			int heroIdx = m_selectedHeroIndex[idx];
			if(heroIdx < 1)
			{
				unselect_hero(m_heroSlot[idx]);
				continue;
			}

			UnitUserData hero = DataManager.instance().get_unit_user_data(heroIdx, "Hero");
			if(null == hero)
			{
				unselect_hero(m_heroSlot[idx]);
				continue;
			}

			Transform root = m_heroSlot[idx];

			Button btn_unit = root.GetComponent<Button>();
			btn_unit.interactable = true;

			Transform trans_lock = root.Find("lock");
			if(null != trans_lock)
				trans_lock.gameObject.SetActive(false);

			RawImage img_icon = root.Find("Raw_Icon").GetComponent<RawImage>();
			if(null != img_icon)
			{
				img_icon.gameObject.SetActive(true);

				img_icon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Hero_" + heroIdx, "/Picture/");
				img_icon.SetNativeSize();
			}

			Transform levelUp = root.Find("Image_Level");
			levelUp.gameObject.SetActive(true);
			Text text = levelUp.Find("Text").GetComponent<Text>();
			if(null != text)
			{
				// Hero gLv is zero-based here, so gLv 0 displays "Lv.1".
				text.text = "Lv."+ (int)(hero.gLv +1);
			}

			Slider expSlider = root.Find("Slider_Exp").GetComponent<Slider>();
			if(null != expSlider)
			{
				expSlider.gameObject.SetActive(true);	

				// Progress inside the current level: the cumulative exp reached at the previous
				// level is subtracted and the result divided by this level's exp gap. Example: gLv
				// 2, a cumulative value of 300 at index 1, gExp 350 and a gap of 200 give 50 / 200
				// = 0.25; past the end of the gap table the bar is full.
				int startExp = 0;	// 0랩일 경우
				if(hero.gLv > 0)		{
					startExp = PopupHeroRoom.s_expPerLevel[hero.gLv-1];
				}

				float progExp =  (float)hero.gExp - startExp;
				if(PopupHeroRoom.s_expGapPerLevel.Length > hero.gLv)
					expSlider.value = progExp / PopupHeroRoom.s_expGapPerLevel[hero.gLv];
				else
					expSlider.value = 1.0f;
			}
		}

		for(; idx < m_heroSlot.Length; ++idx)
		{
			lock_hero(m_heroSlot[idx]);
		}
	}

	/// <summary>
	/// Shows the lock, hides the icon, level badge and exp bar, and makes the slot unclickable;
	/// used for stage-disabled slots and for slots beyond the selected count.
	/// </summary>
	void lock_hero(Transform hero)
	{
		Transform trans = hero.Find("lock");
		if(null != trans)
			trans.gameObject.SetActive(true);

		Transform icon = hero.Find("Raw_Icon");
		if(null != icon)
			icon.gameObject.SetActive(false);

		Transform levelUp = hero.Find("Image_Level");
		levelUp.gameObject.SetActive(false);

		Slider expSlider = hero.Find("Slider_Exp").GetComponent<Slider>();
		if(null != expSlider)
			expSlider.gameObject.SetActive(false);

		Button btnUnit = hero.GetComponent<Button>();
		if(null != btnUnit)
			btnUnit.interactable = false;
	}

	/// <summary>
	/// Shows the question-mark icon with no lock and keeps the button clickable, so an empty slot
	/// can still open the picker.
	/// </summary>
	void unselect_hero(Transform hero)
	{
		Transform trans = hero.Find("lock");
		if(null != trans)
			trans.gameObject.SetActive(false);

		Transform icon = hero.Find("Raw_Icon");
		if(null != icon)
		{
			icon.gameObject.SetActive(true);
			icon.GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "UI_Question", "/04_UI/");
			icon.GetComponent<RawImage>().SetNativeSize();
		}

		Transform levelUp = hero.Find("Image_Level");
		levelUp.gameObject.SetActive(false);

		Slider expSlider = hero.Find("Slider_Exp").GetComponent<Slider>();
		if(null != expSlider)
			expSlider.gameObject.SetActive(false);

		Button btnUnit = hero.GetComponent<Button>();
		if(null != btnUnit)
			btnUnit.interactable = true;
	}
#endregion

#region mercenary
	/// <summary>
	/// With no mercenary chosen or summons disabled by the stage, the slot is locked and its button
	/// disabled; a chosen mercenary without user data is locked but keeps its button.
	/// </summary>
	public void update_mercenary_slot()
	{
		int merIdx = Globals.instance().firstMercenaryIndex;

		if(merIdx < 1	 // 용병을 선택한게 없나?
		|| m_stageInfo.disableSummon)
		{
			lock_mercenary(m_mercenarySlot, true);
			return;
		}

		UnitUserData user = DataManager.instance().get_unit_user_data(merIdx, "Mercenary");
		if(null == user)
		{
			lock_mercenary(m_mercenarySlot, false);
			return;
		}
		
		Transform root = m_mercenarySlot;
		
		Transform trans_lock2 = root.Find("lock");
		if(null != trans_lock2)
			trans_lock2.gameObject.SetActive(false);
		
		RawImage img_icon2 = root.Find("Raw_Icon").GetComponent<RawImage>();
		if(null != img_icon2)
		{
			img_icon2.gameObject.SetActive(true);
			
			img_icon2.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Mercenary" + merIdx, "/Picture/");
		}
		
		Transform levelUp = root.Find("Image_Level");
		levelUp.gameObject.SetActive(true);
		Text text = levelUp.Find("Text").GetComponent<Text>();
		if(null != text)
		{
			// Mercenary level is shown as stored, unlike heroes, and the bar is gLv / 10, so gLv 4
			// fills 0.4.
			text.text = "Lv." + user.gLv;
		}
		
		Slider expSlider = root.Find("Slider_Exp").GetComponent<Slider>();
		if(null != expSlider)
		{
			expSlider.gameObject.SetActive(true);

			expSlider.value = ((int)user.gLv / 10f);
		}
	}

	/// <summary>
	/// The pet index is fixed at 1 here, so the locked branch depends only on the stage's
	/// disablePet flag.
	/// </summary>
	public void update_pet_slot()
	{
		int petIdx = 1;

		if(petIdx < 1	 // 펫을 선택한게 없나?
		|| m_stageInfo.disablePet)
		{
			Transform trans_lock = m_petSlot.Find("lock");
			if(null != trans_lock)
				trans_lock.gameObject.SetActive(true);
			
			Transform icon = m_petSlot.Find("Raw_Icon");
			if(null != icon)
				icon.gameObject.SetActive(false);

			Transform levelUp1 = m_petSlot.Find("Image_Level");
			levelUp1.gameObject.SetActive(false);

			Slider expSlider1 = m_petSlot.Find("Slider_Exp").GetComponent<Slider>();
			if(null != expSlider1)
				expSlider1.gameObject.SetActive(false);
			
			return;
		}

		UnitUserData user = DataManager.instance().get_unit_user_data(petIdx, "Pet");
		
		Transform root = m_petSlot;
		
		Transform trans_lock2 = root.Find("lock");
		if(null != trans_lock2)
			trans_lock2.gameObject.SetActive(false);
		
		RawImage img_icon2 = root.Find("Raw_Icon").GetComponent<RawImage>();
		if(null != img_icon2)
		{
			img_icon2.gameObject.SetActive(true);

			img_icon2.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_pet" + petIdx, "/Picture/");
		}
		
		Transform levelUp = root.Find("Image_Level");
		levelUp.gameObject.SetActive(true);
		Text text = levelUp.Find("Text").GetComponent<Text>();
		if(null != text)
		{
			text.text = "Lv." + user.gLv;
		}
		
		Slider expSlider = root.Find("Slider_Exp").GetComponent<Slider>();
		if(null != expSlider)
		{
			expSlider.gameObject.SetActive(true);

			// Same in-level progress rule as heroes, using the pet exp tables.
			int startExp = 0;	// 0랩일 경우
			if(user.gLv > 0)
				startExp = PopupHeroRoom.s_expPerPetLevel[user.gLv-1];
			
			float progExp =  (float)user.gExp - startExp;
			if(PopupHeroRoom.s_expGapPerPetLevel.Length > user.gLv)
				expSlider.value = progExp / PopupHeroRoom.s_expGapPerPetLevel[user.gLv];
			else
				expSlider.value = 1.0f;
		}
	}
#endregion	

	/// <summary>
	/// Only switches the lock and icon visibility and the button's interactable state on the main
	/// hon slot; no hon icon texture is loaded here.
	/// </summary>
	public void update_hon_slot()
	{
		m_honSlot.GetComponent<Button>().interactable = !m_stageInfo.disableHon;
		
		if(m_stageInfo.disableHon)
		{
			Transform trans_lock = m_honSlot.Find("lock");
			if(null != trans_lock)
				trans_lock.gameObject.SetActive(true);

			Transform icon = m_honSlot.Find("Raw_Icon");
			if(null != icon)
				icon.gameObject.SetActive(false);
	
			return;
		}

		Transform trans_lock2 = m_honSlot.Find("lock");
		if(null != trans_lock2)
			trans_lock2.gameObject.SetActive(false);
		
		RawImage img_icon2 = m_honSlot.Find("Raw_Icon").GetComponent<RawImage>();
		if(null != img_icon2)
			img_icon2.gameObject.SetActive(true);
	}

	/// <summary>
	/// Mirror of update_hero_slot for the slots inside the hero picker, except that the button's
	/// interactable state is not set for owned heroes and the trailing slots are locked inline.
	/// </summary>
	void update_hero_2()
	{
		m_selectedHeroIndex[0] = Globals.instance().firstHeroIndex;
		m_selectedHeroIndex[1] = Globals.instance().secondHeroIndex;

		int idx = 0;
		for(; idx < m_selectedHeroIndex.Count; ++idx)
		{
			if(m_selectHeroSlot2.Length <= idx)
			{
				continue;
			}

			if(idx == 0 && m_stageInfo.disableHero1)
			{
				lock_hero(m_selectHeroSlot2[idx]);
				continue;
			}	
			if(idx == 1 && m_stageInfo.disableHero2)
			{
				lock_hero(m_selectHeroSlot2[idx]);
				continue;
			}

			int heroIdx = m_selectedHeroIndex[idx];
			if(heroIdx < 1)
			{
				unselect_hero(m_selectHeroSlot2[idx]);
				continue;
			}

			UnitUserData hero = DataManager.instance().get_unit_user_data(heroIdx, "Hero");
			if(null == hero)
			{
				unselect_hero(m_selectHeroSlot2[idx]);
				continue;
			}

			Transform root = m_selectHeroSlot2[idx];

			Transform trans_lock = root.Find("lock");
			if(null != trans_lock)
				trans_lock.gameObject.SetActive(false);

			RawImage img_icon = root.Find("Raw_Icon").GetComponent<RawImage>();
			if(null != img_icon)
			{
				img_icon.gameObject.SetActive(true);

				img_icon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Hero_" + heroIdx, "/Picture/");
				img_icon.SetNativeSize();
			}

			Transform levelUp = root.Find("Image_Level");
			levelUp.gameObject.SetActive(true);
			Text text = levelUp.Find("Text").GetComponent<Text>();
			if(null != text)
			{
				text.text = "Lv."+ (int)(hero.gLv + 1);
			}

			Slider expSlider = root.Find("Slider_Exp").GetComponent<Slider>();
			if(null != expSlider)
			{
				expSlider.gameObject.SetActive(true);	

				int startExp = 0;	// 0랩일 경우
				if(hero.gLv > 0)
				{
					startExp = PopupHeroRoom.s_expPerLevel[hero.gLv-1];
				}

				float progExp =  (float)hero.gExp - startExp;
				if(PopupHeroRoom.s_expGapPerLevel.Length > hero.gLv)
					expSlider.value = progExp / PopupHeroRoom.s_expGapPerLevel[hero.gLv];
				else
					expSlider.value = 1.0f;
			}
		}

		for(; idx < m_selectHeroSlot2.Length; ++idx)
		{
			Transform root = m_selectHeroSlot2[idx];

			Transform trans_lock = root.Find("lock");
			if(null != trans_lock)
				trans_lock.gameObject.SetActive(true);

			Transform icon = root.Find("Raw_Icon");
			if(null != icon)
				icon.gameObject.SetActive(false);

			Transform levelUp = root.Find("Image_Level");
			levelUp.gameObject.SetActive(false);
	
			Slider expSlider = root.Find("Slider_Exp").GetComponent<Slider>();
			if(null != expSlider)
				expSlider.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Sets each hero list entry's visuals from ownership. Owned heroes show their spine
	/// animations, level and exp bar. Unowned ones hide them and show either the lock or the plain
	/// icon, depending on whether their child position is below m_heroLimit.
	/// </summary>
	public void update_hero_scroll()
	{
		int heroCount = m_tgHeroList.transform.childCount;
		for(int idx = 0; idx < heroCount; ++idx)
		{
			Transform child = m_tgHeroList.transform.GetChild(idx);

			int charIdx = int.Parse(child.name);
			UnitUserData unitData = DataManager.instance().get_unit_user_data(charIdx, "Hero");
			if(null == unitData)
			{
				if(Globals.instance().m_heroLimit <= idx)
				{
					child.Find("lock").gameObject.SetActive(false);
					child.Find("Raw_Icon").gameObject.SetActive(true);
				}
				else
				{
					child.Find("lock").gameObject.SetActive(true);
					child.Find("Raw_Icon").gameObject.SetActive(false);
				}

				child.Find("check").gameObject.SetActive(false);
				child.Find("spineShadow").gameObject.SetActive(false);
				child.Find("spineHero").gameObject.SetActive(false);
						
				Text text = child.Find("Text_Name").GetComponent<Text>();
				text.gameObject.SetActive(false);

				Transform trans1 = child.Find("Image_Level");
				if(null != trans1)
					trans1.gameObject.SetActive(false);
				
				Slider slider = child.Find("Slider_Exp").GetComponent<Slider>();
				if(null != slider)
					slider.gameObject.SetActive(false);
			}
			else
			{
				child.Find("lock").gameObject.SetActive(false);
				child.Find("Raw_Icon").gameObject.SetActive(false);
				child.Find("spineShadow").gameObject.SetActive(true);
				child.Find("spineHero").gameObject.SetActive(true);

				Transform trans = child.Find("Image_Level");
				if(null != trans)
				{
					trans.gameObject.SetActive(true);
					Text text = trans.Find("Text").GetComponent<Text>();
					if(null != text)
					{
						text.text = "Lv."+ (int)(unitData.gLv + 1);
					}
				}
				
				Text txt_name = child.Find("Text_Name").GetComponent<Text>();
				txt_name.gameObject.SetActive(true);
						
				Slider expSlider = child.Find("Slider_Exp").GetComponent<Slider>();
				if(null != expSlider)
				{
					expSlider.gameObject.SetActive(true);
					
					int startExp = 0;	// 0랩일 경우
					if(unitData.gLv > 0)
					{
						startExp = PopupHeroRoom.s_expPerLevel[unitData.gLv-1];
					}
					
					float progExp =  (float)unitData.gExp - startExp;
					if(PopupHeroRoom.s_expGapPerLevel.Length > unitData.gLv)
						expSlider.value = progExp / PopupHeroRoom.s_expGapPerLevel[unitData.gLv];
					else
						expSlider.value = 1.0f;
				}
			}
		}
	}

#region mercenary
	/// <summary>
	/// Mirror of update_mercenary_slot for the slot inside the mercenary picker.
	/// </summary>
	void update_mercenary_2()
	{
		int merIdx = Globals.instance().firstMercenaryIndex;

		if(merIdx < 1	 // 용병을 선택한게 없나?
		|| m_stageInfo.disableSummon)
		{
			lock_mercenary(m_mercenarySlot2, true);
			return;
		}

		UnitUserData user = DataManager.instance().get_unit_user_data(merIdx, "Mercenary");
		if(null == user)
		{
			lock_mercenary(m_mercenarySlot2, false);
			return;
		}
		
		Transform root = m_mercenarySlot2;
		
		Transform trans_lock2 = root.Find("lock");
		if(null != trans_lock2)
			trans_lock2.gameObject.SetActive(false);
		
		RawImage img_icon2 = root.Find("Raw_Icon").GetComponent<RawImage>();
		if(null != img_icon2)
		{
			img_icon2.gameObject.SetActive(true);

			img_icon2.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Mercenary" + merIdx, "/Picture/");
		}
		
		Transform levelUp = root.Find("Image_Level");
		levelUp.gameObject.SetActive(true);
		Text text = levelUp.Find("Text").GetComponent<Text>();
		if(null != text)
		{
			text.text = "Lv." + user.gLv;
		}
		
		Slider expSlider = root.Find("Slider_Exp").GetComponent<Slider>();
		if(null != expSlider)
		{
			expSlider.gameObject.SetActive(true);

			expSlider.value = ((int)user.gLv / 10f);
		}
	}

	/// <summary>
	/// _lockButton is true only when nothing usable is selected or the stage disables summons; a
	/// missing unit record leaves the button as it was.
	/// </summary>
	void lock_mercenary(Transform mercenary, bool _lockButton)
	{
		Transform trans = mercenary.Find("lock");
		if(null != trans)
			trans.gameObject.SetActive(true);

		Transform icon = mercenary.Find("Raw_Icon");
		if(null != icon)
			icon.gameObject.SetActive(false);

		Transform levelUp = mercenary.Find("Image_Level");
		levelUp.gameObject.SetActive(false);
	
		Slider expSlider = mercenary.Find("Slider_Exp").GetComponent<Slider>();
		if(null != expSlider)
			expSlider.gameObject.SetActive(false);
		
		if(_lockButton)
		{
			Button btnUnit = mercenary.GetComponent<Button>();
			if(null != btnUnit)
				btnUnit.interactable = false;
		}
	}

	public void update_mercenary_scroll()
	{
		// Owned mercenaries, those with gLv of 1 or more, go to slotOn and the rest to slotOff,
		// keeping child order inside each group, so the owned ones are laid out first.
		List<int> slotOn = new List<int>();
		List<int> slotOff = new List<int>();

		Transform root = m_tgMercenaryList.transform;

		int mercenaryCount = root.childCount;
		for(int idx = 0; idx < mercenaryCount; ++idx)
		{
			Transform child = root.GetChild(idx);

			int charIdx = int.Parse(child.name);
			// Recorded before the current child is added to slotOn, so it equals the selected
			// mercenary's position among the owned ones; for example, two owned entries before it
			// give 2.
			if(charIdx == Globals.instance().firstMercenaryIndex)
				m_selectedMercenaryPos = slotOn.Count;

			UnitUserData unitData = DataManager.instance().get_unit_user_data(charIdx, "Mercenary");
			if(null == unitData || unitData.gLv < 1)
			{
				if(Globals.instance().m_mercenaryLimit <= idx)
				{
					child.Find("lock").gameObject.SetActive(false);
					child.Find("Raw_Icon").gameObject.SetActive(true);
				}
				else
				{
					child.Find("lock").gameObject.SetActive(true);
					child.Find("Raw_Icon").gameObject.SetActive(false);
				}

				child.Find("check").gameObject.SetActive(false);
				child.Find("spineShadow").gameObject.SetActive(false);
				child.Find("spineHero").gameObject.SetActive(false);
						
				Text text = child.Find("Text_Name").GetComponent<Text>();
				text.gameObject.SetActive(false);

				Transform trans1 = child.Find("Image_Level");
				if(null != trans1)
					trans1.gameObject.SetActive(false);
				
				Slider slider = child.Find("Slider_Exp").GetComponent<Slider>();
				if(null != slider)
					slider.gameObject.SetActive(false);

				slotOff.Add(idx);
				continue;
			}

			slotOn.Add(idx);

			child.Find("lock").gameObject.SetActive(false);
			child.Find("Raw_Icon").gameObject.SetActive(false);
			child.Find("spineShadow").gameObject.SetActive(true);
			child.Find("spineHero").gameObject.SetActive(true);

			Transform trans = child.Find("Image_Level");
			if(null != trans)
			{
				trans.gameObject.SetActive(true);
				Text text = trans.Find("Text").GetComponent<Text>();
				if(null != text)
				{
					text.text = "Lv."+ unitData.gLv;
				}
			}
				
			Text txt_name = child.Find("Text_Name").GetComponent<Text>();
			txt_name.gameObject.SetActive(true);
						
			Slider expSlider = child.Find("Slider_Exp").GetComponent<Slider>();
			if(null != expSlider)
			{
				expSlider.gameObject.SetActive(true);
				expSlider.value = ((int)unitData.gLv / 10f);
			}
		}

		// Lays the children out in a row 200 units apart, centred on 0. Example: 5 children give a
		// start of -(5 * 200 / 2) + 100 = -400, so positions run -400, -200, 0, 200, 400.
		int x_offset = -( root.childCount * 200 / 2) + 100;
		int offset = 0;
		int idx1 = 0;
		for(; idx1 < slotOn.Count; ++idx1, ++offset)
		{
			root.GetChild(slotOn[idx1]).localPosition = new Vector3(x_offset + (200 * offset), 0);
		}
		int idx2 = 0;
		for(; idx2 < slotOff.Count; ++idx2, ++offset)
		{
			root.GetChild(slotOff[idx2]).localPosition = new Vector3(x_offset + (200 * offset), 0);
		}
	}
#endregion

	/// <summary>
	/// The first min(m_honSoltCount, 4) slots are usable and show the assigned hon or a question
	/// mark; every remaining slot is locked. Example: a slot count of 2 leaves slots 0 and 1 open.
	/// </summary>
	void update_hon_2()
	{		
		int idx = 0;
		for(; idx < m_honSoltCount && idx < 4; ++idx)
		{
			int honIdx = Globals.instance().get_hon_index(idx);
			if(honIdx < 1)
			{
				unselect_hon_slot(idx);
				continue;
			}
			
			UnitUserData hon = DataManager.instance().get_unit_user_data(honIdx, "Hon");
			if(null == hon || hon.gLv < 1)
			{
				unselect_hon_slot(idx);
				continue;
			}
			
			Transform root = m_selectHonSlot2[idx];
			
			Transform trans_lock = root.Find("lock");
			if(null != trans_lock)
				trans_lock.gameObject.SetActive(false);
			
			RawImage img_icon = root.Find("Raw_Icon").GetComponent<RawImage>();
			if(null != img_icon)
			{
				img_icon.gameObject.SetActive(true);
				
				// The icon is forced to 100 by 100 instead of taking its native size.
				img_icon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_mon" + honIdx, "/Picture/");
				RectTransform rt = img_icon.GetComponent<RectTransform>();
				rt.sizeDelta = new Vector2(100, 100);
			}
			
			Transform levelUp = root.Find("Image_Level");
			levelUp.gameObject.SetActive(true);
			Text text = levelUp.Find("Text").GetComponent<Text>();
			if(null != text)
			{
				text.text = "Lv."+ hon.gLv;
			}
			
			Button btnUnit = root.GetComponent<Button>();
			if(null != btnUnit)
				btnUnit.interactable = true;
		}
		
		for(; idx < m_selectHonSlot2.Length; ++idx)
		{
			lock_hon_slot(idx);
		}
	}
	
	void lock_hon_slot(int index)
	{
		Transform root = m_selectHonSlot2[index];
		
		Transform trans = root.Find("lock");
		if(null != trans)
			trans.gameObject.SetActive(true);
		
		Transform icon = root.Find("Raw_Icon");
		if(null != icon)
			icon.gameObject.SetActive(false);
		
		Transform levelUp = root.Find("Image_Level");
		levelUp.gameObject.SetActive(false);
		
		Button btnUnit = root.GetComponent<Button>();
		if(null != btnUnit)
			btnUnit.interactable = false;
	}
	
	void unselect_hon_slot(int index)
	{
		Transform root = m_selectHonSlot2[index];
		
		Transform trans = root.Find("lock");
		if(null != trans)
			trans.gameObject.SetActive(false);
		
		Transform icon = root.Find("Raw_Icon");
		if(null != icon)
		{
			icon.gameObject.SetActive(true);
			icon.GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "UI_Question", "/04_UI/");
			icon.GetComponent<RawImage>().SetNativeSize();
		}
		
		Transform levelUp = root.Find("Image_Level");
		levelUp.gameObject.SetActive(false);
		
		Button btnUnit = root.GetComponent<Button>();
		if(null != btnUnit)
			btnUnit.interactable = true;
	}

	/// <summary>
	/// Fills the hon scroll list in s_honList order. Entries whose item info id is 0 or less are
	/// left without a card, but they keep their m_index.
	/// </summary>
	void refresh_hon_list()
	{
		m_honList.m_noOfItems = PopupHeroRoom.s_honList.Length;
		m_honList.initialize_list();
		
		Transform content = m_honList.m_scrollContent.transform;
		for(int idx = 0; idx < content.childCount; ++idx)
		{
			ScrollViewItem svi = content.GetChild(idx).GetComponent<ScrollViewItem>();
			if(null == svi)
				continue;

			int itemIdx = PopupHeroRoom.s_honList[idx];
			UnitUserData unitData = DataManager.instance().get_unit_user_data(itemIdx, "Hon", _add:true);
			svi.m_index = idx;

			if(ItemInfoLoader.instance().find_item_by_id(unitData.id, "Hon").id <= 0)
				continue;
			
			Transform itemCard = svi.transform.Find("Image_Card");
			if(null != itemCard)
			{
				ItemCard ic = itemCard.GetComponent<ItemCard>();
				if(ic)
				{
					int grade = unitData.gLv;
					ic.init_hon_with_name(unitData);
				}
				
				Button btn = itemCard.GetComponent<Button>();
				if(null != btn)
				{
					// The loop variable is copied because a C# for-loop variable is shared by all
					// iterations; capturing idx directly would make every button report the final
					// value.
					int index = idx;
					btn.onClick.RemoveAllListeners();
					btn.onClick.AddListener(()=> { 
						on_click_hon_list(index);
					});
				}
			}

			// m_count carries the hon's gExp on the list item.
			svi.m_count = unitData.gExp;
		}
	}
}
