/*
 * Drives the pre-battle popup for one stage. It shows the stage's minimap, texts, earned stars,
 * difficulty buttons and reward preview, and lets the player choose heroes, a mercenary and hon
 * before starting. on_btn_show stores the stage and a starting difficulty, then runs co_start,
 * which loads the stage data into m_stageInfo, loads the minimap, and fills every panel.
 * co_change_mode repeats most of that work when another difficulty is picked. The slot updaters
 * read m_stageInfo's disable flags, so they are only valid after a load has finished. Choices are
 * written into Globals (hero, mercenary and hon indexes), which on_btn_play_level then completes
 * with stage and difficulty before starting the play scene.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using TMPro;
using System.Collections;

public class PopupMapSelect : PopupBase
{
	/// <summary>
	/// Number of hon slots the player may fill. OnEnable resets it to 1 and adds every "count" stat
	/// from upgrade buffs that target "HonSlot"; update_hon_2 never fills more than four slots
	/// whatever this holds.
	/// </summary>
	private ObscuredInt m_honSoltCount = 1;
	public GameObject m_objMainDlg;									//! main dialog
	public GameObject m_objBlackScreen;
	public GameObject m_objWait;
	public TextMeshProUGUI m_txtStageLevel;
	public RawImage m_imgMiniMap;									//! image of minimap
	/// <summary>
	/// Star objects; co_start activates the first m_countStar of them, so 3 stars lights elements
	/// 0, 1 and 2.
	/// </summary>
	public GameObject[] m_star;										//! star
	/// <summary>
	/// Check marks indexed by difficulty 0 to 3; exactly one is active after co_start, and
	/// m_prevDifficulty points at it.
	/// </summary>
	public GameObject[] m_modeCheck;								//! check button for game modes
	/// <summary>
	/// Mode buttons: index 1 unlocks at 3 stars, index 2 at 4 stars, and index 3 is shown only at 5
	/// stars when matching level data exists.
	/// </summary>
	public Transform[] m_modes;
	public TextMeshProUGUI m_txtTitle;								//! title
	public TextMeshProUGUI m_txtStory;								//! story
	public TextMeshProUGUI m_txtTip;								//! tip
	/// <summary>
	/// Hero slots on the main dialog, filled by update_hero_slot; only the first two can hold a
	/// hero and any further slots are locked.
	/// </summary>
	public Transform[] m_heroSlot;									//! slot for hero
	public Transform m_petSlot;										//! slot for pet
	public Transform m_honSlot;										//! slot for only 1 hon
	public Transform m_mercenarySlot;								//! slot for mercenary
	public DynamicScrollView m_dropItemList;						//! item scroll view
	public GameObject m_objRandomRewardInfoDlg;						//! dialog for random reward info
	public TextMeshProUGUI m_txtRandomRewardInfo;					//! text for random reward info
	/// <summary>
	/// Hero slots inside the change-hero view, filled by update_hero_2 in the same way as
	/// m_heroSlot.
	/// </summary>
	public Transform[] m_selectHeroSlot2;
	/// <summary>
	/// Holds one toggle per hero; each child's name must parse as an int hero id, because several
	/// methods call int.Parse on it.
	/// </summary>
	public ToggleGroup m_tgHeroList;
	public ScrollRect m_srHero;
	public Transform m_mercenarySlot2;
	/// <summary>
	/// Holds one toggle per mercenary; child names are parsed as mercenary ids, and
	/// update_mercenary_scroll rearranges the children's positions.
	/// </summary>
	public ToggleGroup m_tgMercenaryList;
	public ScrollRect m_srMercenary;
	/// <summary>
	/// Hon slots in the hon view; index i matches Globals.get_hon_index(i) and
	/// on_btn_select_hon_slot(i).
	/// </summary>
	public Transform[] m_selectHonSlot2;
	/// <summary>
	/// Dynamic list with one item per entry of PopupHeroRoom.s_honList; item i shows hon
	/// s_honList[i].
	/// </summary>
	public DynamicScrollView m_honList;
	/// <summary>
	/// One-based stage number; the cleared-stage list is indexed with m_idxStage - 1, so stage 1
	/// reads element 0.
	/// </summary>
	private ObscuredInt m_idxStage = 1;								//! stage number
	/// <summary>
	/// Stars from the cleared-stage record, or 0 when the stage has no record yet; gates which
	/// difficulties are allowed.
	/// </summary>
	private ObscuredInt m_countStar = 0;							//! stars earned
	/// <summary>
	/// Difficulty index 0 to 3, used both to index m_modeCheck and, cast, as Globals.DIFFICULTY.
	/// </summary>
	private ObscuredInt m_difficulty = 0;
	
	/// <summary>
	/// Position in s_honList and in m_honList's children of the currently highlighted hon;
	/// on_click_hon_list clears the highlight at this position before moving it.
	/// </summary>
	private int m_curHonIndex = 0;
	/// <summary>
	/// Which hon slot receives the next pick from the hon list.
	/// </summary>
	private int m_selectHonSlotIndex = 0;
	/// <summary>
	/// The check object of the active difficulty, hidden when another difficulty is chosen.
	/// </summary>
	private GameObject m_prevDifficulty;
	/// <summary>
	/// Holds the first and second hero ids; co_start fills it with two entries, and
	/// update_hero_slot and update_hero_2 overwrite indexes 0 and 1, so those methods need co_start
	/// to have run first.
	/// </summary>
	private List<int> m_selectedHeroIndex = new List<int>();
	/// <summary>
	/// 0 or 1: the hero slot that on_btn_select_hero writes into.
	/// </summary>
	private int m_selectHeroSlotIndex = 0;
	/// <summary>
	/// Toggle of the hero currently shown as selected; a rejected pick turns this back on.
	/// </summary>
	private Toggle m_curHero;
	private Toggle m_curMercenary;
	private int m_selectedMercenaryIndex;
	/// <summary>
	/// Count of owned mercenaries placed before the selected one, set by update_mercenary_scroll
	/// and used to scroll the list.
	/// </summary>
	private int m_selectedMercenaryPos;

	/// <summary>
	/// Stage data from the last completed StageInfoLoader load; its disable flags and reward lists
	/// drive the slot updaters and the drop list.
	/// </summary>
	private _StageLevel m_stageInfo;
	/// <summary>
	/// Stage numbers 51 to 70 reuse the map of an earlier stage: stage 51 reads element 0 (stage
	/// 5), stage 53 reads element 2 (stage 8).
	/// </summary>
	private int[] m_next50 = new int[] { 5, 3, 8, 10, 9, 16, 13, 14, 19, 17, 22, 23, 24, 25, 30, 36, 37, 38, 39, 40 };
	/// <summary>
	/// Reward groups shown in the drop list; a "Group" entry's cnt is read back as an index into
	/// this list by on_click_random_reward_info.
	/// </summary>
	private List<_SubReward> m_listGroup = new List<_SubReward>();

	private void Awake()
	{
		// Seeds the mercenary choice from Globals before any refresh runs.
		m_selectedMercenaryIndex = Globals.instance().firstMercenaryIndex;
	}

	/// <summary>
	/// Gathers every buff granted by the player's Hon upgrade skills into a map keyed by target
	/// name. Each skill contributes the buffs of its first lv levels, and a buff listed under
	/// several targets is added under each one. Only the "HonSlot" entry is then read, to size
	/// m_honSoltCount.
	/// </summary>
	private void OnEnable()
    {
        Dictionary<string, List<_UpgradeBuff>> dicTargetUpgradeBuff = new Dictionary<string, List<_UpgradeBuff>>();
        _UpgradeInfo pInfo = UpgradeInfoLoader.instance().m_upgradeUnit["Hon"];
        for (int i = 0; i < pInfo.skills.Count; ++i)
        {
            UpgradeUserData pUserData = DataManager.instance().get_upgrade_user_data(i, "Hon");
            // Skills with no saved data or level 0 grant nothing.
            if (null == pUserData)
                continue;
            if (pUserData.lv <= 0)
                continue;

            _UpgradeSkill skill = pInfo.skills[i];
            for (int j = 0; j < pUserData.lv; ++j)
            {
                // A saved level above the defined level count skips the missing levels instead of
                // indexing past the list.
                if (j >= skill.levels.Count)
                    continue;
                _UpgradeLevel level = skill.levels[j];

                for (int k = 0; k < level.buffs.Count; ++k)
                {
                    _UpgradeBuff buff = level.buffs[k];

                    for (int l = 0; l < buff.target.Length; ++l)
                    {
                        if (false == dicTargetUpgradeBuff.ContainsKey(buff.target[l]))
                            dicTargetUpgradeBuff[buff.target[l]] = new List<_UpgradeBuff>();
                        dicTargetUpgradeBuff[buff.target[l]].Add(buff);
                    }
                }
            }
        }

        // Reset before summing so enabling the popup again does not stack the bonus. For example,
        // two HonSlot buffs each with count "1" give 1 + 1 + 1 = 3 slots.
        m_honSoltCount = 1;
        if(dicTargetUpgradeBuff.ContainsKey("HonSlot"))
        {
            List<_UpgradeBuff> pListUpgradeBuff = dicTargetUpgradeBuff["HonSlot"];
            for (int j = 0; j < pListUpgradeBuff.Count; ++j)
            {
                _UpgradeBuff buff = pListUpgradeBuff[j];
                if (buff.dicStat.ContainsKey("count"))
                    m_honSoltCount += int.Parse(buff.dicStat["count"][0]);
            }
        }

        // The tutorial check runs later as a coroutine, because it reads m_stageInfo, which
        // co_start assigns.
        StartCoroutine(co_enable());
    }

    /// <summary>
    /// Waits half a second and then shows at most one tutorial pointer. The PlayerPrefs value 1
    /// marks a pending step; it is set to 2 and saved so the pointer is shown once. The mercenary
    /// step is checked first, and each step is skipped when the stage disables that slot.
    /// </summary>
    System.Collections.IEnumerator co_enable()
    {
        yield return new WaitForSeconds(0.5f);
        if(PlayerPrefs.GetInt("tuto_change_mercenary") == 1 && false == m_stageInfo.disableSummon)
        {
            PlayerPrefs.SetInt("tuto_change_mercenary", 2);
			PlayerPrefs.Save();
			TutorialProc.instance().point2(m_mercenarySlot.position, TutorialProc.TUTO.PNT_CHANGE_MERCENARY);
        }
		else if(PlayerPrefs.GetInt("tuto_change_hero") == 1 && false == m_stageInfo.disableHero1)
		{
			PlayerPrefs.SetInt("tuto_change_hero", 2);
			PlayerPrefs.Save();
			TutorialProc.instance().point2(m_heroSlot[0].position, TutorialProc.TUTO.PNT_CHANGE_HERO);
		}
	}

    private void OnDisable()
    {
        // The black screen is hidden however the popup gets closed.
        m_objBlackScreen.SetActive(false);
    }

	/// <summary>
	/// Reads the stage number from the sender's parent name: a parent named "Flag_12" loses its
	/// first five characters, leaving "12", and stage 12 is opened. A name without a number after
	/// the prefix makes int.Parse throw.
	/// </summary>
	public void on_btn_show(GameObject objSender)
	{
		Helper.assert(null != objSender);
		string strObjName = objSender.transform.parent.name;
		Helper.assert(true == strObjName.Contains("Flag_"));
		strObjName = strObjName.Remove(0, 5);
		on_btn_show(int.Parse(strObjName));
	}

    /// <summary>
    /// Loads the stage bundle and sets the minimap texture. Stages above 50 show an earlier stage's
    /// map mirrored horizontally: stage 53 gives m_next50[2] = 8, loads "stage/stage8" and uses
    /// scale x -1. The loop polls BundleManager once per frame until m_isLoaded is true, and only
    /// then loads the "Battle_BG_" texture.
    /// </summary>
    IEnumerator co_load_state_resource(int _stateID)
    {
        int stageID = _stateID;
        if (stageID > 50)
        {
            stageID = m_next50[_stateID - 51];
            m_imgMiniMap.transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
        }
        else
            m_imgMiniMap.transform.localScale = Vector3.one;

        BundleManager.instance().load_stage("stage/stage" + stageID);
        while (false == BundleManager.instance().m_isLoaded)
            yield return null;
        m_imgMiniMap.texture = BundleManager.instance().load_stage_resource<Texture>("Battle_BG_" + stageID);
    }

    /// <summary>
    /// Opens the popup for a stage. Activating the object triggers OnEnable, and the main dialog
    /// stays hidden until co_start finishes. Difficulty starts from Globals; when _nextDifficulty
    /// is set and the stage has a cleared record, stars pick the highest unlocked difficulty: 5
    /// stars give 3, 4 give 2, 3 give 1, and fewer keep the Globals value.
    /// </summary>
    public void on_btn_show(int _stageID, bool _nextDifficulty = false)
	{
		m_idxStage = _stageID;
		m_objMainDlg.SetActive(false);
        gameObject.SetActive(true);

        m_difficulty = (int)Globals.instance().m_eDifficulty;
        // The record for stage N sits at index N - 1, so it exists only when N is at most the
        // list's count.
        if (_nextDifficulty && m_idxStage <= DataManager.instance().m_userData.m_listClearedStage.Count)
        {
            m_countStar = DataManager.instance().m_userData.m_listClearedStage[m_idxStage - 1].cnt;
            if (m_countStar >= 5)
                m_difficulty = 3;
            else if (m_countStar >= 4)
                m_difficulty = 2;
            else if (m_countStar >= 3)
                m_difficulty = 1;
        }

        StartCoroutine(co_start());
    }

    /// <summary>
    /// Full refresh for m_idxStage and m_difficulty: it checks the difficulty against the stars,
    /// loads stage data and minimap, sets mode buttons, texts, stars, the three unit slots and the
    /// drop list, and shows the main dialog last.
    /// </summary>
    IEnumerator co_start()
    {
        int idxStage = m_idxStage - 1;
        int idxTryingLevel = DataManager.instance().m_userData.m_listClearedStage.Count;
        m_countStar = (idxTryingLevel > idxStage) ? DataManager.instance().m_userData.m_listClearedStage[idxStage].cnt : 0;

        // A difficulty the stars do not unlock drops straight to 0, not one step lower: difficulty
        // 3 with 4 stars fails the first test and becomes 0. Difficulty 3 needs 5 stars, 2 needs 4
        // and 1 needs 3.
        if (m_difficulty > 2 && m_countStar < 5)
            m_difficulty = 0;
        if (m_difficulty > 1 && m_countStar < 4)
            m_difficulty = 0;
        if (m_difficulty > 0 && m_countStar < 3)
            m_difficulty = 0;

        // The stage data must be loaded before anything below, because the slot updaters and the
        // reward code read m_stageInfo.
        yield return StartCoroutine(StageInfoLoader.instance().co_load(m_idxStage, (Globals.DIFFICULTY)(int)m_difficulty));
        m_stageInfo = StageInfoLoader.instance().m_stage;

        gameObject.SetActive(true);

        yield return StartCoroutine(co_load_state_resource(m_idxStage));

        //! 스테이지 번호 출력  
        m_txtStageLevel.text = string.Format("{0} {1}", LocalTextLoader.instance().get_string("ui_stage"), m_idxStage);

        _MapSelectInfo oInfo = SceneLobby.instance().find_stage_by_id(m_idxStage);

		//! story 버튼
		if (m_countStar < 5)
			m_modes[3].gameObject.SetActive(false);
		else
		{
			string strLevelMapTry = string.Empty;
			// For stage 7 this builds "common/Data/levelData_7HE"; the button appears only if
			// Helper finds that resource.
			strLevelMapTry = string.Format("common/Data/levelData_{0}{1}", m_idxStage, "HE");

			if (Helper.checkTextFromEncryptedResource2(strLevelMapTry))
				m_modes[3].gameObject.SetActive(true);
			else
				m_modes[3].gameObject.SetActive(false);
		}

		//! practice 버튼
		if (m_countStar < 4)
		{
			// Below 4 stars this mode is greyed out (half-alpha icon, grey label) and its button
			// ignores clicks; the else branch restores full colors.
			m_modes[2].GetComponent<Button>().interactable = false;
			m_modes[2].Find("Raw_Icon").GetComponent<RawImage>().color = new Color(0.75f, 0.75f, 0.75f, 0.5f);
			m_modes[2].Find("TMP_Mode").GetComponent<TextMeshProUGUI>().color = new Color(0.75f, 0.75f, 0.75f);
		}	
		else
		{
			m_modes[2].GetComponent<Button>().interactable = true;
			m_modes[2].Find("Raw_Icon").GetComponent<RawImage>().color = new Color(1, 1, 1);
			m_modes[2].Find("TMP_Mode").GetComponent<TextMeshProUGUI>().color = new Color(1, 0.945f, 0.65625f);
		}

		//! hard 버튼
		if (m_countStar < 3)
		{
			// Same greying as above, but for the mode unlocked at 3 stars.
			m_modes[1].GetComponent<Button>().interactable = false;
			m_modes[1].Find("Raw_Icon").GetComponent<RawImage>().color = new Color(0.75f, 0.75f, 0.75f, 0.5f);
			m_modes[1].Find("TMP_Mode").GetComponent<TextMeshProUGUI>().color = new Color(0.75f, 0.75f, 0.75f);
		}
		else
		{
			m_modes[1].GetComponent<Button>().interactable = true;
			m_modes[1].Find("Raw_Icon").GetComponent<RawImage>().color = new Color(1, 1, 1);
			m_modes[1].Find("TMP_Mode").GetComponent<TextMeshProUGUI>().color = new Color(1, 0.945f, 0.65625f);
		}

		// Hides all checks, shows the one for the current difficulty, and remembers it so
		// on_btn_difficulty can hide it later.
		for (int i = 0; i < m_modeCheck.Length; ++i)
            m_modeCheck[i].SetActive(false);
        m_modeCheck[m_difficulty].SetActive(true);
        m_prevDifficulty = m_modeCheck[m_difficulty];

        //! 타이틀 출력  
        string strTitle = LocalTextLoader.instance().get_string("ui_map_title");
        // The localized pattern receives the stage number and that stage's localized title.
        m_txtTitle.text = string.Format(strTitle, m_idxStage, LocalTextLoader.instance().get_string("map_title_" + m_idxStage));

        //! 스토리 출력  
        m_txtStory.text = LocalTextLoader.instance().get_string("map_story_" + m_idxStage);

        //! 팁 출력  
        m_txtTip.text = LocalTextLoader.instance().get_string("map_tip_" + m_idxStage);

        //! 스타 표시  
        for (int i = 0; i < m_star.Length; ++i)
            m_star[i].SetActive(i < m_countStar);

        // Rebuilt with exactly two entries, first hero then second, because the slot updaters
        // write indexes 0 and 1.
        m_selectedHeroIndex.Clear();
        m_selectedHeroIndex.Add(Globals.instance().firstHeroIndex);
        m_selectedHeroIndex.Add(Globals.instance().secondHeroIndex);
        m_selectedMercenaryIndex = Globals.instance().firstMercenaryIndex;

		// Each slot refresh runs on its own frame, spreading the sprite and texture loads over
		// several frames.
		yield return null;
		update_hero_slot();
		yield return null;
        update_hon_slot();
		yield return null;
		update_mercenary_slot();
		yield return null;

		// Builds the reward preview. First-clear rewards are used if this stage and difficulty
		// were never cleared, and default rewards otherwise; random rewards are always appended.
		// Only the first "Group" sub-reward gets an entry, tagged 1, 2 or 3 by its source list,
		// and each later group only raises groupCount.
		m_listGroup.Clear();
		int groupCount = 0;
		List<ItemUserData> listReward = new List<ItemUserData>();
		if (Globals.instance().is_first_clear_stage(m_idxStage, m_difficulty))
		{
			if(null != m_stageInfo.firstReward.subItem)
			{
				for (int i = 0; i < m_stageInfo.firstReward.subItem.Count; ++i)
				{
					if (m_stageInfo.firstReward.subItem[i].type == "Group")
					{
						if (groupCount == 0)
						{
							groupCount = 1;
							m_listGroup.Add(m_stageInfo.firstReward.subItem[i]);
							// The group's index in m_listGroup goes into the entry; since only the
							// first group is stored, that index is always 0.
							listReward.Add(new ItemUserData(1, "Group", m_listGroup.Count - 1, 0));
						}
						else
							groupCount++;
					}
					else
						m_stageInfo.firstReward.set_reward(ref listReward, m_stageInfo.firstReward.subItem[i]);
				}
			}
		}
		else
		{
			if (null != m_stageInfo.defaultReward.subItem)
			{
				for (int i = 0; i < m_stageInfo.defaultReward.subItem.Count; ++i)
				{
					if (m_stageInfo.defaultReward.subItem[i].type == "Group")
					{
						if (groupCount == 0)
						{
							groupCount = 1;
							m_listGroup.Add(m_stageInfo.defaultReward.subItem[i]);
							listReward.Add(new ItemUserData(2, "Group", m_listGroup.Count - 1, 0));
						}
						else
							groupCount++;
					}
					else
						m_stageInfo.defaultReward.set_reward(ref listReward, m_stageInfo.defaultReward.subItem[i]);
				}
			}
		}

		// Unlike the two lists above, this list is read without a null test, so stage data must
		// supply randomReward.subItem.
		for (int i = 0; i < m_stageInfo.randomReward.subItem.Count; ++i)
		{
			if (m_stageInfo.randomReward.subItem[i].type == "Group")
			{
				if (groupCount == 0)
				{
					groupCount = 1;
					m_listGroup.Add(m_stageInfo.randomReward.subItem[i]);
					listReward.Add(new ItemUserData(3, "Group", m_listGroup.Count - 1, 0));
				}
				else
					groupCount++;
			}
			else
				m_stageInfo.randomReward.set_reward(ref listReward, m_stageInfo.randomReward.subItem[i]);
		}

		// The item count must be set before initialize_list, which builds the children; child i is
		// then paired with listReward[i].
		m_dropItemList.m_noOfItems
		= listReward.Count;
		m_dropItemList.initialize_list(false);
		Transform viewRoot = m_dropItemList.m_scrollContent.transform;
		for (int i = 0; i < viewRoot.childCount; ++i)
		{
			ScrollViewItem viewItem = viewRoot.GetChild(i).GetComponent<ScrollViewItem>();
			if (null == viewItem) continue;

			viewItem.m_index = i;

			ItemUserData itemData = listReward[i];
			// A group shows a question-mark icon, the group count, no price, and a button that
			// opens the group's contents.
			if (itemData.type == "Group")
			{
				Image imgItem = viewItem.transform.Find("imgItem").GetComponent<Image>();
				if (null != imgItem)
				{
					imgItem.sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_Question", "/04_UI/");
					imgItem.SetNativeSize();
				}

				Transform objCount = viewItem.transform.Find("Count");
				if (objCount)
				{
					objCount.gameObject.SetActive(true);
					Text txtCount = objCount.Find("Text").GetComponent<Text>();
					if (txtCount)
					{
						// With three "Group" sub-rewards across the lists this reads "x3".
						txtCount.text = "x" + groupCount;
					}
				}

				Transform price = viewItem.transform.Find("Price");
				price.gameObject.SetActive(false);

				Button btnBG = viewItem.transform.Find("imgBG").GetComponent<Button>();
				if (null != btnBG)
				{
					btnBG.GetComponent<Image>().sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_FoodSelectBG", "/04_UI/");
					// The index is copied into a local so each lambda keeps its own value, and old
					// listeners are removed first because the view items may keep them from a
					// previous fill.
					int index = itemData.cnt;
					btnBG.onClick.RemoveAllListeners();
					btnBG.onClick.AddListener(() =>
					{
						on_click_random_reward_info(index);
					});
				}
			}
			else
			{
				// Rewards whose item lookup returns an id of 0 or less are skipped, so that child
				// keeps whatever it showed before.
				_ItemInfo pItemInfo = ItemInfoLoader.instance().find_item_by_id(itemData.id, itemData.type);
				if (pItemInfo.id <= 0)
					continue;

				Image imgItem = viewItem.transform.Find("imgItem").GetComponent<Image>();
				if (null != imgItem)
				{
					imgItem.sprite = BundleManager.instance().load_resource<Sprite>("image", pItemInfo.strPicFile, "/03_Item/");
					imgItem.SetNativeSize();

					RectTransform pTr = imgItem.GetComponent<RectTransform>();
					if (pTr)
					{
						// Icons wider than 100 after SetNativeSize are forced to 100 x 100.
						if (pTr.rect.width > 100)
							pTr.sizeDelta = new Vector2(100, 100);
					}
				}

				Transform price = viewItem.transform.Find("Price");
				// Only "Money" and "Cash" show their amount, in the Price child; other items hide
				// it.
				if (pItemInfo.type == "Money" || pItemInfo.type == "Cash")
				{
					price.gameObject.SetActive(true);
					Text txtPrice = price.Find("Text").GetComponent<Text>();
					if (null != txtPrice)
					{
						txtPrice.text = itemData.cnt.ToString();
					}
				}
				else
					price.gameObject.SetActive(false);

				// The amount is kept on the view item even when no price is shown.
				viewItem.m_count = itemData.cnt;

				RawImage imgCheck = viewItem.transform.Find("check").GetComponent<RawImage>();
				if (null != imgCheck)
				{
					imgCheck.gameObject.SetActive(false);
				}

				Image imgBG = viewItem.transform.Find("imgBG").GetComponent<Image>();
				if (null != imgBG)
				{
					if (pItemInfo.type == "Food")
					{
						// Food backgrounds cycle through three sprites by id: id 1 uses type 1, id
						// 3 uses type 3, and id 4 wraps back to type 1.
						int type = (pItemInfo.id - 1) % 3 + 1;
						imgBG.sprite = BundleManager.instance().load_resource<Sprite>("image", $"UI_FoodTypeBG_{type}", "/04_UI/");
					}
					else
						imgBG.sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_FoodBG_1", "/04_UI/");
				}
			}
		}

		// Shown last so the player never sees a half-filled dialog.
		m_objMainDlg.SetActive(true);
    }

	/// <summary>
	/// Reloads stage data and refreshes the panels for a newly chosen difficulty while the wait
	/// overlay is up. It skips what co_start also does for stars, mode buttons and checks, and it
	/// keeps the current hero list. The difficulty comes in as a parameter; on_btn_difficulty
	/// assigns m_difficulty after this coroutine suspends at its first yield, so the slot updates
	/// below see the new value.
	/// </summary>
	private IEnumerator co_change_mode(int difficulty)
	{
		m_objWait.SetActive(true);

		int idxStage = m_idxStage - 1;
		int idxTryingLevel = DataManager.instance().m_userData.m_listClearedStage.Count;
		m_countStar = (idxTryingLevel > idxStage) ? DataManager.instance().m_userData.m_listClearedStage[idxStage].cnt : 0;
		
		// Loaded with the parameter, not m_difficulty, because the caller has not stored the new
		// value yet when this runs.
		yield return StartCoroutine(StageInfoLoader.instance().co_load(m_idxStage, (Globals.DIFFICULTY)difficulty));
		m_stageInfo = StageInfoLoader.instance().m_stage;

		gameObject.SetActive(true);

		yield return StartCoroutine(co_load_state_resource(m_idxStage));

		//! 스테이지 번호 출력  
		m_txtStageLevel.text = string.Format("{0} {1}", LocalTextLoader.instance().get_string("ui_stage"), m_idxStage);

		_MapSelectInfo oInfo = SceneLobby.instance().find_stage_by_id(m_idxStage);

		//! 타이틀 출력  
		string strTitle = LocalTextLoader.instance().get_string("ui_map_title");
		m_txtTitle.text = string.Format(strTitle, m_idxStage, LocalTextLoader.instance().get_string("map_title_" + m_idxStage));

		//! 스토리 출력  
		m_txtStory.text = LocalTextLoader.instance().get_string("map_story_" + m_idxStage);

		//! 팁 출력  
		m_txtTip.text = LocalTextLoader.instance().get_string("map_tip_" + m_idxStage);

		yield return null;
		update_hero_slot();
		yield return null;
		update_hon_slot();
		yield return null;
		update_mercenary_slot();
		yield return null;

		m_listGroup.Clear();
		int groupCount = 0;
		List<ItemUserData> listReward = new List<ItemUserData>();
		// The first-clear test uses the chosen difficulty, so switching modes can swap first-clear
		// and default rewards.
		if (Globals.instance().is_first_clear_stage(m_idxStage, difficulty))
		{
			if (null != m_stageInfo.firstReward.subItem)
			{
				for (int i = 0; i < m_stageInfo.firstReward.subItem.Count; ++i)
				{
					if (m_stageInfo.firstReward.subItem[i].type == "Group")
					{
						if (groupCount == 0)
						{
							groupCount = 1;
							m_listGroup.Add(m_stageInfo.firstReward.subItem[i]);
							listReward.Add(new ItemUserData(1, "Group", m_listGroup.Count - 1, 0));
						}
						else
							groupCount++;
					}
					else
						m_stageInfo.firstReward.set_reward(ref listReward, m_stageInfo.firstReward.subItem[i]);
				}
			}
		}
		else
		{
			if (null != m_stageInfo.defaultReward.subItem)
			{
				for (int i = 0; i < m_stageInfo.defaultReward.subItem.Count; ++i)
				{
					if (m_stageInfo.defaultReward.subItem[i].type == "Group")
					{
						if (groupCount == 0)
						{
							groupCount = 1;
							m_listGroup.Add(m_stageInfo.defaultReward.subItem[i]);
							listReward.Add(new ItemUserData(2, "Group", m_listGroup.Count - 1, 0));
						}
						else
							groupCount++;
					}
					else
						m_stageInfo.defaultReward.set_reward(ref listReward, m_stageInfo.defaultReward.subItem[i]);
				}
			}
		}

		for (int i = 0; i < m_stageInfo.randomReward.subItem.Count; ++i)
		{
			if (m_stageInfo.randomReward.subItem[i].type == "Group")
			{
				if (groupCount == 0)
				{
					groupCount = 1;
					m_listGroup.Add(m_stageInfo.randomReward.subItem[i]);
					listReward.Add(new ItemUserData(3, "Group", m_listGroup.Count - 1, 0));
				}
				else
					groupCount++;
			}
			else
				m_stageInfo.randomReward.set_reward(ref listReward, m_stageInfo.randomReward.subItem[i]);
		}

		m_dropItemList.m_noOfItems
		= listReward.Count;
		m_dropItemList.initialize_list(false);
		Transform viewRoot = m_dropItemList.m_scrollContent.transform;
		for (int i = 0; i < viewRoot.childCount; ++i)
		{
			ScrollViewItem viewItem = viewRoot.GetChild(i).GetComponent<ScrollViewItem>();
			if (null == viewItem) continue;

			viewItem.m_index = i;

			ItemUserData itemData = listReward[i];
			if (itemData.type == "Group")
			{
				Image imgItem = viewItem.transform.Find("imgItem").GetComponent<Image>();
				if (null != imgItem)
				{
					imgItem.sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_Question", "/04_UI/");
					imgItem.SetNativeSize();
				}

				Transform objCount = viewItem.transform.Find("Count");
				if (objCount)
				{
					objCount.gameObject.SetActive(true);
					Text txtCount = objCount.Find("Text").GetComponent<Text>();
					if (txtCount)
					{
						txtCount.text = "x" + groupCount;
					}
				}

				Transform price = viewItem.transform.Find("Price");
				price.gameObject.SetActive(false);

				Button btnBG = viewItem.transform.Find("imgBG").GetComponent<Button>();
				if (null != btnBG)
				{
					btnBG.GetComponent<Image>().sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_FoodSelectBG", "/04_UI/");
					int index = itemData.cnt;
					btnBG.onClick.RemoveAllListeners();
					btnBG.onClick.AddListener(() =>
					{
						on_click_random_reward_info(index);
					});
				}
			}
			else
			{
				_ItemInfo pItemInfo = ItemInfoLoader.instance().find_item_by_id(itemData.id, itemData.type);
				if (pItemInfo.id <= 0)
					continue;

				Image imgItem = viewItem.transform.Find("imgItem").GetComponent<Image>();
				if (null != imgItem)
				{
					imgItem.sprite = BundleManager.instance().load_resource<Sprite>("image", pItemInfo.strPicFile, "/03_Item/");
					imgItem.SetNativeSize();

					RectTransform pTr = imgItem.GetComponent<RectTransform>();
					if (pTr)
					{
						if (pTr.rect.width > 100)
							pTr.sizeDelta = new Vector2(100, 100);
					}
				}

				Transform price = viewItem.transform.Find("Price");
				if (pItemInfo.type == "Money" || pItemInfo.type == "Cash")
				{
					price.gameObject.SetActive(true);
					Text txtPrice = price.Find("Text").GetComponent<Text>();
					if (null != txtPrice)
					{
						txtPrice.text = itemData.cnt.ToString();
					}
				}
				else
					price.gameObject.SetActive(false);

				viewItem.m_count = itemData.cnt;

				RawImage imgCheck = viewItem.transform.Find("check").GetComponent<RawImage>();
				if (null != imgCheck)
				{
					imgCheck.gameObject.SetActive(false);
				}

				Image imgBG = viewItem.transform.Find("imgBG").GetComponent<Image>();
				if (null != imgBG)
				{
					if (pItemInfo.type == "Food")
					{
						int type = (pItemInfo.id - 1) % 3 + 1;
						imgBG.sprite = BundleManager.instance().load_resource<Sprite>("image", $"UI_FoodTypeBG_{type}", "/04_UI/");
					}
					else
						imgBG.sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_FoodBG_1", "/04_UI/");
				}
			}
		}

		// The overlay is hidden only after every reward item has been filled.
		m_objWait.SetActive(false);
	}

	/// <summary>
	/// Writes the contents of reward group index into the random-reward text, one line per
	/// sub-reward. Money lines use a localized pattern with the sub-reward's count and max; Food
	/// and HonPiece use plain labels; a nested group is labelled by its first child's type. Any
	/// other type adds an empty line, so the line count always equals the number of sub-rewards.
	/// </summary>
	public void on_click_random_reward_info(int index)
	{
		string str = string.Empty;
		// index comes from the drop-list button and must be a valid position in m_listGroup, which
		// the last refresh filled.
		_SubReward group = m_listGroup[index];
		for(int i = 0; i < group.subItem.Count; ++i)
		{
			_SubReward reward = group.subItem[i];
			if(reward.type == "Money")
			{
				// The localized pattern receives count as its first value and max as its second,
				// for example a 100 to 300 gold range.
				str += string.Format(LocalTextLoader.instance().get_string("map_random_item_gold"), reward.count, reward.max);
			}
			else if (reward.type == "Food")
			{
				str += LocalTextLoader.instance().get_string($"ui_food");
			}
			else if (reward.type == "HonPiece")
			{
				str += LocalTextLoader.instance().get_string($"ui_hon");
			}
			else if (reward.type == "Group" && 0 < reward.subItem.Count)
			{
				if (reward.subItem[0].type == "Food")
				{
					str += LocalTextLoader.instance().get_string($"ui_food");
				}
				else if (reward.subItem[0].type == "HonPiece")
				{
					str += LocalTextLoader.instance().get_string($"ui_hon");
				}
			}

			str += "\n";
		}

		m_txtRandomRewardInfo.text = str;
		
	}

	public void on_btn_close()
	{
		m_objBlackScreen.SetActive(false);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Hands the selection to the game and starts the play scene. The stage is clamped into
	/// 1..m_stageMax, so stage 0 plays as 1, and the stored difficulty is the popup's current one.
	/// </summary>
	public void on_btn_play_level()
    {
        Globals.instance().m_mode = string.Empty;
        ObscuredInt idx = Mathf.Clamp(m_idxStage, 1, Globals.instance().m_stageMax);
        Globals.instance().m_level = idx;
        Globals.instance().m_eDifficulty = (Globals.DIFFICULTY)(int)m_difficulty;
        LoadScene.instance().on_play_scene();
    }

    /// <summary>
    /// The pressed object's name is the difficulty, so an object named "2" selects 2. Difficulties
    /// above 1 need at least 4 stars and difficulty 1 needs 3; a locked choice returns without
    /// changing anything, and 0 is always allowed.
    /// </summary>
    public void on_btn_difficulty(GameObject _difficulty)
    {
		if(null != _difficulty)
		{
			//! 등장할 난이도 선택
			ObscuredInt difficulty = int.Parse(_difficulty.name);
			if (difficulty > 1)
			{
				if (m_countStar < 4)
					return;
			}
			else if (difficulty > 0)
			{
				if (m_countStar < 3)
					return;
			}
			
			// Stage data is reloaded only when a different check is pressed; with no previous
			// check nothing is reloaded, and only the checks are updated.
			if(null != m_prevDifficulty)
			{
				if(m_prevDifficulty != _difficulty)
					StartCoroutine(co_change_mode(difficulty));
				m_prevDifficulty.SetActive(false);
			}

			m_prevDifficulty = _difficulty;
			m_prevDifficulty.SetActive(true);
			m_difficulty = difficulty;

			// Refreshed at once because difficulty 2 locks the second hero slot.
			update_hero_slot();
		}
	}

	/// <summary>
	/// Opens the shared tooltip popup and points it at _pos with the localized "expand_hon_slot"
	/// text; PopupManager.curPopup is read right after on_add_popup, so it must refer to the popup
	/// just added.
	/// </summary>
	public void on_btn_tooltip(Transform _pos)
	{
		PopupManager.instance().on_add_popup("popupTooltip");
		PopupTooltip oPopup = PopupManager.instance().curPopup.GetComponent<PopupTooltip>();
		if (oPopup)
		{
			oPopup.set_key(LocalTextLoader.instance().get_string("expand_hon_slot"), _pos.position, new Vector3(0, 180), true);
		}
	}

	/// <summary>
	/// Hides any tutorial pointer, fills the change-view slots and the hero list, then selects the
	/// current hero one frame later.
	/// </summary>
	public void on_btn_show_change_hero()
	{
		TutorialProc.instance().hide();
		update_hero_2();
		update_hero_scroll();

        StartCoroutine(co_init_change_hero());
	}

    /// <summary>
    /// Waits a frame so the list is laid out first. The scroll position is (firstHeroIndex - 1) /
    /// childCount: hero 3 in a list of 10 children gives 0.2. The search covers every child except
    /// the last and turns on the toggle whose parsed id matches the hero in the selected slot.
    /// </summary>
    IEnumerator co_init_change_hero()
    {
        yield return null;

        m_srHero.horizontalNormalizedPosition = (float)(Globals.instance().firstHeroIndex - 1) / m_tgHeroList.transform.childCount;

        int heroCount = m_tgHeroList.transform.childCount - 1;
        for (int i = 0; i < heroCount; ++i)
        {
            Transform toggle = m_tgHeroList.transform.GetChild(i);
            int heroID = int.Parse(toggle.name);
            if (m_selectedHeroIndex[m_selectHeroSlotIndex] == heroID)
            {
                toggle.GetComponent<Toggle>().isOn = true;
                break;
            }
        }
    }

	/// <summary>
	/// Reacts only to a toggle being switched on. A hero id above m_heroLimit, or a toggle whose
	/// lock is showing, is refused, and the previous toggle is switched back on. An accepted hero
	/// gets the "W" skin with the "play" animation, and the old one returns to "B" with "idle".
	/// </summary>
	public void on_btn_select_hero(Toggle _toggle)
	{
        if (false == _toggle.isOn)
            return;

        int heroID = int.Parse(_toggle.name);
		if(Globals.instance().m_heroLimit < heroID)
		{
            if (null != m_curHero)
                m_curHero.isOn = true;
			return;
		}

		if(_toggle.transform.Find("lock").gameObject.activeSelf)
		{
			if(null != m_curHero)
				m_curHero.isOn = true;
			return;
		}

        if(m_curHero)
        {
            Transform spineShadow = m_curHero.transform.Find("spineShadow");
            if(spineShadow)
            {
                SkeletonGraphic skeletonGraphic = spineShadow.GetComponent<SkeletonGraphic>();
				skeletonGraphic.initialSkinName = "B";
				skeletonGraphic.Skeleton.SetToSetupPose();
				skeletonGraphic.AnimationState.SetAnimation(0, "idle", true);
			}
        }

        m_curHero = _toggle;

        Transform selectSpineShadow = m_curHero.transform.Find("spineShadow");
        if (selectSpineShadow)
        {
            SkeletonGraphic skeletonGraphic = selectSpineShadow.GetComponent<SkeletonGraphic>();
            skeletonGraphic.initialSkinName = "W";
            skeletonGraphic.Skeleton.SetToSetupPose();
            skeletonGraphic.AnimationState.SetAnimation(0, "play", true);
        }

		// A hero can sit in only one slot: putting it into one slot clears the other slot to 0 if
		// it held the same id.
		if (m_selectHeroSlotIndex == 0)
		{
			Globals.instance().firstHeroIndex = heroID;
			if (Globals.instance().secondHeroIndex == heroID)
				Globals.instance().secondHeroIndex = 0;
		}
		else
		{
			Globals.instance().secondHeroIndex = heroID;
			if (Globals.instance().firstHeroIndex == heroID)
				Globals.instance().firstHeroIndex = 0;
		}

		update_hero_2();
	}

	/// <summary>
	/// Chooses which hero slot receives the next pick and highlights it: the chosen slot gets the
	/// "Btn_Icon" sprite and every other slot "UI_FoodTypeBG_3".
	/// </summary>
	public void on_btn_select_slot(int _index)
	{
		m_selectHeroSlotIndex = _index;
		for (int i = 0; i < m_selectHeroSlot2.Length; ++i)
		{
			Transform trans = m_selectHeroSlot2[i];
			Image image = trans.GetComponent<Image>();
			if (null != image)
			{
				if (_index != i)
				{
					image.sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_FoodTypeBG_3", "/04_UI/");
				}
				else
				{
					image.sprite = BundleManager.instance().load_resource<Sprite>("image", "Btn_Icon", "/02_Button/");
				}
			}
		}
	}

	/// <summary>
	/// Same flow as the hero view; update_mercenary_scroll must run before co_init_change_mercenary
	/// because it sets m_selectedMercenaryPos.
	/// </summary>
	public void on_btn_show_change_mercenary()
	{
		TutorialProc.instance().hide();
		update_mercenary_2();
		update_mercenary_scroll();

		StartCoroutine(co_init_change_mercenary());
	}

    /// <summary>
    /// Waits a frame for layout, then scrolls to m_selectedMercenaryPos / childCount: position 2 in
    /// 8 children gives 0.25. The search skips the last child and turns on the toggle of the
    /// selected mercenary.
    /// </summary>
    IEnumerator co_init_change_mercenary()
    {
        yield return null;

        m_srMercenary.horizontalNormalizedPosition = (float)(m_selectedMercenaryPos) / m_tgMercenaryList.transform.childCount;

        int mercenaryCount = m_tgMercenaryList.transform.childCount - 1;
        for (int i = 0; i < mercenaryCount; ++i)
        {
            Transform toggle = m_tgMercenaryList.transform.GetChild(i);
            int mercenaryID = int.Parse(toggle.name);
            if (m_selectedMercenaryIndex == mercenaryID)
            {
                toggle.GetComponent<Toggle>().isOn = true;
                break;
            }
        }
    }

    /// <summary>
    /// Same checks and skin swap as on_btn_select_hero, but there is one mercenary slot, so the id
    /// is stored in both m_selectedMercenaryIndex and Globals.
    /// </summary>
    public void on_btn_select_mercenary(Toggle _toggle)
	{
		if (false == _toggle.isOn)
			return;

		int mercenaryID = int.Parse(_toggle.name);
		if (Globals.instance().m_mercenaryLimit < mercenaryID)
		{
            if (null != m_curMercenary)
                m_curMercenary.isOn = true;
            return;
		}

        if (_toggle.transform.Find("lock").gameObject.activeSelf)
        {
            if (null != m_curMercenary)
                m_curMercenary.isOn = true;
            return;
        }

        if (m_curMercenary)
        {
            Transform spineShadow = m_curMercenary.transform.Find("spineShadow");
            if (spineShadow)
            {
                SkeletonGraphic skeletonGraphic = spineShadow.GetComponent<SkeletonGraphic>();
				skeletonGraphic.initialSkinName = "B";
				skeletonGraphic.Skeleton.SetToSetupPose();
				skeletonGraphic.AnimationState.SetAnimation(0, "idle", true);
			}
        }

        m_curMercenary = _toggle;

        Transform selectSpineShadow = m_curMercenary.transform.Find("spineShadow");
        if (selectSpineShadow)
        {
            SkeletonGraphic skeletonGraphic = selectSpineShadow.GetComponent<SkeletonGraphic>();
            skeletonGraphic.initialSkinName = "W";
            skeletonGraphic.Skeleton.SetToSetupPose();
            skeletonGraphic.AnimationState.SetAnimation(0, "play", true);
        }

        m_selectedMercenaryIndex = mercenaryID;
        Globals.instance().firstMercenaryIndex = mercenaryID;

        update_mercenary_2();
	}

	/// <summary>
	/// The list is rebuilt first, so on_click_hon_list's child indexes match s_honList.
	/// </summary>
	public void on_btn_show_change_hon()
	{
		refresh_hon_list();
		update_hon_2();   
	}

	/// <summary>
	/// Moves the highlight to item _index and, if the player owns that hon (gLv above 0), puts it
	/// into the selected hon slot. An unowned hon is highlighted but the slot keeps its previous
	/// hon.
	/// </summary>
	public void on_click_hon_list(int _index)
    {
        Transform child = m_honList.m_scrollContent.transform.GetChild(_index);
        if (null == child)
            return;
        ScrollViewItem viewItem = child.GetComponent<ScrollViewItem>();

        Transform prevChild = m_honList.m_scrollContent.transform.GetChild(m_curHonIndex);
        if (prevChild)
        {
			Transform prevCheck = prevChild.Find("Image_Select");
			if (prevCheck)
				prevCheck.gameObject.SetActive(false);
		}

        Transform selectCheck = child.Find("Image_Select");
        if (selectCheck)
            selectCheck.gameObject.SetActive(true);

		// The view item's own index, not _index, becomes the new current position and selects the
		// hon id from s_honList.
		m_curHonIndex = viewItem.m_index;
		UnitUserData userData = DataManager.instance().get_unit_user_data(PopupHeroRoom.s_honList[m_curHonIndex], "Hon", false);
		if (null != userData && userData.gLv > 0)
			Globals.instance().set_hon_index(m_selectHonSlotIndex, PopupHeroRoom.s_honList[m_curHonIndex]);

		update_hon_2();
	}

	/// <summary>
	/// Chooses which hon slot the next pick fills and highlights it with the same two sprites used
	/// for the hero slots.
	/// </summary>
	public void on_btn_select_hon_slot(int _index)
	{
		m_selectHonSlotIndex = _index;
		for (int i = 0; i < m_selectHonSlot2.Length; ++i)
		{
			Transform trans = m_selectHonSlot2[i];
			Image image = trans.GetComponent<Image>();
			if (null != image)
			{
				if (_index != i)
				{
					image.sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_FoodTypeBG_3", "/04_UI/");
				}
				else
				{
					image.sprite = BundleManager.instance().load_resource<Sprite>("image", "Btn_Icon", "/02_Button/");
				}
			}
		}
	}

	/// <summary>
	/// Copies the hero ids from Globals and draws the main-dialog hero slots. Slot 0 is locked when
	/// the stage disables the first hero, and slot 1 when it disables the second or the difficulty
	/// is 2. An id below 1, or one with no saved data, shows the question-mark placeholder.
	/// </summary>
	public void update_hero_slot()
	{
		m_selectedHeroIndex[0] = Globals.instance().firstHeroIndex;
		m_selectedHeroIndex[1] = Globals.instance().secondHeroIndex;

		int idx = 0;
		for(; idx < m_selectedHeroIndex.Count; ++idx)
		{
			if (m_heroSlot.Length <= idx)
				continue;

			if(0 == idx && m_stageInfo.disableHero1)
			{
				lock_hero(m_heroSlot[idx]);
				continue;
			}
			else if(1 == idx)
			{
				if ((m_stageInfo.disableHero2 || 2 == m_difficulty))
				{
					lock_hero(m_heroSlot[idx]);
					continue;
				}
			}

			int heroIdx = m_selectedHeroIndex[idx];
			if(heroIdx < 1)
			{
				unselect_hero(m_heroSlot[idx]);
				continue;
			}

			UnitUserData heroData = DataManager.instance().get_unit_user_data(heroIdx, "Hero", false);
			if(null == heroData)
			{
				unselect_hero(m_heroSlot[idx]);
				continue;
			}

			Transform select = m_heroSlot[idx];
			// Re-enabled here because lock_hero disables the button, and an earlier refresh may
			// have locked this slot.
			select.GetComponent<Button>().interactable = true;

			RawImage imgIcon;
			Slider imgSlider;
			Transform lockTrans = select.Find("lock");
			if (lockTrans != null)
				lockTrans.gameObject.SetActive(false);

			imgIcon = select.Find("Raw_Icon").GetComponent<RawImage>();
			if (imgIcon != null)
			{
				imgIcon.gameObject.SetActive(true);
				imgIcon.texture = BundleManager.instance().load_resource<Texture>("image", $"Icon_Hero_{heroIdx}", "/Picture/");
				imgIcon.SetNativeSize();
			}

			var objLevel = select.Find("Image_Level");
			objLevel.gameObject.SetActive(true);
			Text txtLevel = objLevel.Find("Text").GetComponent<Text>();
			// Levels are stored from 0 and shown from 1, so gLv 0 reads "Lv.1".
			if (txtLevel != null)
				txtLevel.text = $"Lv.{heroData.gLv + 1}";

			imgSlider = select.Find("Slider_Exp").GetComponent<Slider>();
			if (imgSlider != null)
			{
				imgSlider.gameObject.SetActive(true);

				// The bar shows progress inside the current level. With gLv 2, s_expPerLevel[1] =
				// 300, gExp 350 and s_expGapPerLevel[2] = 200, it is (350 - 300) / 200 = 0.25.
				// Past the end of the gap table the bar is full.
				int prevExp = 0;
				if (heroData.gLv > 0)
					prevExp = PopupHeroRoom.s_expPerLevel[heroData.gLv - 1];
				float currentExp = heroData.gExp - prevExp;
				if (PopupHeroRoom.s_expGapPerLevel.Length > heroData.gLv)
					imgSlider.value = currentExp / PopupHeroRoom.s_expGapPerLevel[heroData.gLv];
				else
					imgSlider.value = 1.0f;
			}
		}

		// Any slot past the two hero entries is locked.
		for (; idx < m_heroSlot.Length; ++idx)
			lock_hero(m_heroSlot[idx]);
	}

	/// <summary>
	/// Shows the lock, hides icon, level and exp bar, and disables the button. The "Image_Level"
	/// and "Slider_Exp" children must exist, because their Find results are used without a test.
	/// </summary>
	void lock_hero(Transform hero)
	{
		Transform imgIcon;
		Slider imgSlider;
		var lockTrans = hero.Find("lock");
		if (lockTrans != null)
			lockTrans.gameObject.SetActive(true);

		imgIcon = hero.Find("Raw_Icon");
		if (imgIcon != null)
			imgIcon.gameObject.SetActive(false);

		var objLevel = hero.Find("Image_Level");
		objLevel.gameObject.SetActive(false);

		imgSlider = hero.Find("Slider_Exp").GetComponent<Slider>();
		if (imgSlider != null)
			imgSlider.gameObject.SetActive(false);

		var select = hero.GetComponent<Button>();
		if (null != select)
			select.interactable = false;
	}

	/// <summary>
	/// Empty but usable slot: no lock, question-mark icon, no level or bar, and the button stays
	/// clickable so a hero can be chosen.
	/// </summary>
	void unselect_hero(Transform hero)
	{
		Transform imgIcon;
		Slider imgSlider;
		var lockTrans = hero.Find("lock");
		if (lockTrans != null)
			lockTrans.gameObject.SetActive(false);

		imgIcon = hero.Find("Raw_Icon");
		if (imgIcon != null)
		{
			imgIcon.gameObject.SetActive(true);
			imgIcon.GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "UI_Question", "/04_UI/");
			imgIcon.GetComponent<RawImage>().SetNativeSize();
		}

		var objLevel = hero.Find("Image_Level");
		objLevel.gameObject.SetActive(false);

		imgSlider = hero.Find("Slider_Exp").GetComponent<Slider>();
		if (imgSlider != null)
			imgSlider.gameObject.SetActive(false);

		var select = hero.GetComponent<Button>();
		if (select != null)
			select.interactable = true;
	}

	/// <summary>
	/// Draws the main mercenary slot from Globals. No mercenary or disabled summons lock the slot
	/// and its button; a mercenary without saved data shows the lock but leaves the button
	/// clickable. Unlike heroes, the level is shown as stored.
	/// </summary>
	public void update_mercenary_slot()
	{
		int idx = Globals.instance().firstMercenaryIndex;
		if(idx < 1 || m_stageInfo.disableSummon)
		{
			lock_mercenary(m_mercenarySlot, true);
			return;
		}

		UnitUserData data = DataManager.instance().get_unit_user_data(idx, "Mercenary", false);
		if (null == data)
		{
			lock_mercenary(m_mercenarySlot, false);
			return;
		}

		Transform mercenary = m_mercenarySlot;
		RawImage imgIcon;
		Slider imgSlider;
		var lockTrans = mercenary.Find("lock");
		if (lockTrans != null)
			lockTrans.gameObject.SetActive(false);

		imgIcon = mercenary.Find("Raw_Icon").GetComponent<RawImage>();
		if (imgIcon != null)
		{
			imgIcon.gameObject.SetActive(true);
			imgIcon.texture = BundleManager.instance().load_resource<Texture>("image", $"Icon_Mercenary{idx}", "/Picture/");
		}

		var objLevel = mercenary.Find("Image_Level");
		objLevel.gameObject.SetActive(true);
		Text txtLevel = objLevel.Find("Text").GetComponent<Text>();
		if (txtLevel != null)
			txtLevel.text = $"Lv.{data.gLv}";

		imgSlider = mercenary.Find("Slider_Exp").GetComponent<Slider>();
		if (imgSlider != null)
		{
			imgSlider.gameObject.SetActive(true);
			// Level 10 is the cap, so the bar fills a tenth a level.
			imgSlider.value = (int)data.gLv / 10f;

		}
	}

	/// <summary>
	/// Draws the pet slot for pet id 1. It is locked only when the stage disables pets, since the
	/// fixed id never fails the first test. Otherwise the saved pet data must exist, because its
	/// level and exp are read without a null test; the bar uses the pet exp tables the same way
	/// heroes use theirs.
	/// </summary>
	public void update_pet_slot()
	{
		int idx = 1;
		if(idx < 1 || m_stageInfo.disablePet)
		{
			Transform lock_pet = m_petSlot.Find("lock");
			if (lock_pet != null)
				lock_pet.gameObject.SetActive(true);

			var imgIcon = m_petSlot.Find("Raw_Icon");
			if (imgIcon != null)
				imgIcon.gameObject.SetActive(false);

			var objLevel = m_petSlot.Find("Image_Level");
			objLevel.gameObject.SetActive(false);

			var imgSlider = m_petSlot.Find("Slider_Exp").GetComponent<Slider>();
			if (imgSlider != null)
				imgSlider.gameObject.SetActive(false);

			return;
		}

		UnitUserData data = DataManager.instance().get_unit_user_data(idx, "Pet", false);
		Transform pet = m_petSlot;
		RawImage imgIcon_;
		Slider imgSlider_;
		var lock_pet_ = pet.Find("lock");
		if (lock_pet_ != null)
			lock_pet_.gameObject.SetActive(false);

		imgIcon_ = pet.Find("Raw_Icon").GetComponent<RawImage>();
		if (imgIcon_ != null)
		{
			imgIcon_.gameObject.SetActive(true);
			imgIcon_.texture = BundleManager.instance().load_resource<Texture>("image", $"Icon_pet{idx}", "/Picture/");
		}

		var objLevel_ = pet.Find("Image_Level");
		objLevel_.gameObject.SetActive(true);
		Text txtLevel = objLevel_.Find("Text").GetComponent<Text>();
		if (txtLevel != null)
			txtLevel.text = $"Lv.{data.gLv}";

		imgSlider_ = pet.Find("Slider_Exp").GetComponent<Slider>();
		if (imgSlider_ != null)
		{
			imgSlider_.gameObject.SetActive(true);

			int prevExp = 0;
			if (data.gLv > 0)
				prevExp = PopupHeroRoom.s_expPerPetLevel[data.gLv - 1];
			float currentExp = data.gExp - prevExp;
			if (PopupHeroRoom.s_expGapPerPetLevel.Length > data.gLv)
				imgSlider_.value = currentExp / PopupHeroRoom.s_expGapPerPetLevel[data.gLv];
			else
				imgSlider_.value = 1.0f;
		}
	}

	/// <summary>
	/// The hon button is clickable unless the stage disables hon; disabling also shows the lock and
	/// hides the icon, and enabling reverses both.
	/// </summary>
	public void update_hon_slot()
	{
		m_honSlot.GetComponent<Button>().interactable = (false == m_stageInfo.disableHon);
		if (m_stageInfo.disableHon)
		{
			Transform lock_hon_ = m_honSlot.Find("lock");
			if (lock_hon_ != null)
				lock_hon_.gameObject.SetActive(true);

			var imgIcon = m_honSlot.Find("Raw_Icon");
			if (imgIcon != null)
				imgIcon.gameObject.SetActive(false);

			return;
		}

		Transform lock_hon = m_honSlot.Find("lock");
		if (lock_hon != null)
			lock_hon.gameObject.SetActive(false);

		var imgIcon_ = m_honSlot.Find("Raw_Icon").GetComponent<RawImage>();
		if (imgIcon_ != null)
			imgIcon_.gameObject.SetActive(true);
	}

	/// <summary>
	/// Same rules as update_hero_slot, applied to the change-view slots. Filled slots do not touch
	/// the button, and trailing slots get the lock without lock_hero's button change.
	/// </summary>
	void update_hero_2()
	{
		m_selectedHeroIndex[0] = Globals.instance().firstHeroIndex;
		m_selectedHeroIndex[1] = Globals.instance().secondHeroIndex;

		int idx = 0;
		for (; idx < m_selectedHeroIndex.Count; ++idx)
		{
			if (m_selectHeroSlot2.Length <= idx)
				continue;

			if (0 == idx && m_stageInfo.disableHero1)
			{
				lock_hero(m_selectHeroSlot2[idx]);
				continue;
			}
			else if (1 == idx)
			{
				if ((m_stageInfo.disableHero2 || 2 == m_difficulty))
				{
					lock_hero(m_selectHeroSlot2[idx]);
					continue;
				}
			}

			int heroIdx = m_selectedHeroIndex[idx];
			if (heroIdx < 1)
			{
				unselect_hero(m_selectHeroSlot2[idx]);
				continue;
			}

			UnitUserData heroData = DataManager.instance().get_unit_user_data(heroIdx, "Hero", false);
			if (null == heroData)
			{
				unselect_hero(m_selectHeroSlot2[idx]);
				continue;
			}

			Transform select = m_selectHeroSlot2[idx];

			RawImage imgIcon;
			Slider imgSlider;
			Transform lockTrans = select.Find("lock");
			if (lockTrans != null)
				lockTrans.gameObject.SetActive(false);

			imgIcon = select.Find("Raw_Icon").GetComponent<RawImage>();
			if (imgIcon != null)
			{
				imgIcon.gameObject.SetActive(true);
				imgIcon.texture = BundleManager.instance().load_resource<Texture>("image", $"Icon_Hero_{heroIdx}", "/Picture/");
				imgIcon.SetNativeSize();
			}

			var objLevel = select.Find("Image_Level");
			objLevel.gameObject.SetActive(true);
			Text txtLevel = objLevel.Find("Text").GetComponent<Text>();
			if (txtLevel != null)
				txtLevel.text = $"Lv.{heroData.gLv + 1}";

			imgSlider = select.Find("Slider_Exp").GetComponent<Slider>();
			if (imgSlider != null)
			{
				imgSlider.gameObject.SetActive(true);

				int prevExp = 0;
				if (heroData.gLv > 0)
					prevExp = PopupHeroRoom.s_expPerLevel[heroData.gLv - 1];
				float currentExp = heroData.gExp - prevExp;
				if (PopupHeroRoom.s_expGapPerLevel.Length > heroData.gLv)
					imgSlider.value = currentExp / PopupHeroRoom.s_expGapPerLevel[heroData.gLv];
				else
					imgSlider.value = 1.0f;
			}
		}

		for (; idx < m_selectHeroSlot2.Length; ++idx)
		{
			Transform select = m_selectHeroSlot2[idx];
			Transform imgIcon;
			Slider imgSlider;
			var lockTrans = select.Find("lock");
			if (lockTrans != null)
				lockTrans.gameObject.SetActive(true);

			imgIcon = select.Find("Raw_Icon");
			if (imgIcon != null)
				imgIcon.gameObject.SetActive(false);

			var objLevel = select.Find("Image_Level");
			objLevel.gameObject.SetActive(false);

			imgSlider = select.Find("Slider_Exp").GetComponent<Slider>();
			if (imgSlider != null)
				imgSlider.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Refreshes every hero toggle. For a hero without saved data, the child's position is compared
	/// with m_heroLimit: a position below the limit shows the lock, and a position at or past it
	/// shows Raw_Icon instead. Owned heroes show their spine, name, one-based level and exp bar.
	/// The lock state set here is what on_btn_select_hero checks to refuse a pick.
	/// </summary>
	public void update_hero_scroll()
	{
		int heroCount = m_tgHeroList.transform.childCount;
		for (int i = 0; i < heroCount; ++i)
		{
			Transform child = m_tgHeroList.transform.GetChild(i);
			int heroID = int.Parse(child.name);
			UnitUserData userData = DataManager.instance().get_unit_user_data(heroID, "Hero", false);
			if (null == userData)
			{
				if (Globals.instance().m_heroLimit <= i)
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

				Text textName = child.Find("Text_Name").GetComponent<Text>();
				textName.gameObject.SetActive(false);

				var objLevel = child.Find("Image_Level");
				if (objLevel != null)
					objLevel.gameObject.SetActive(false);

				Slider imgSlider = child.Find("Slider_Exp").GetComponent<Slider>();
				if (imgSlider != null)
					imgSlider.gameObject.SetActive(false);
			}
			else
			{
				child.Find("lock").gameObject.SetActive(false);
				child.Find("Raw_Icon").gameObject.SetActive(false);
				child.Find("spineShadow").gameObject.SetActive(true);
				child.Find("spineHero").gameObject.SetActive(true);

				var objLevel = child.Find("Image_Level");
				if (objLevel != null)
				{
					objLevel.gameObject.SetActive(true);
					Text txtLevel = objLevel.Find("Text").GetComponent<Text>();
					if (txtLevel != null)
						txtLevel.text = $"Lv.{userData.gLv + 1}";
				}

				Text textName = child.Find("Text_Name").GetComponent<Text>();
				textName.gameObject.SetActive(true);

				Slider imgSlider = child.Find("Slider_Exp").GetComponent<Slider>();
				if (imgSlider != null)
				{
					imgSlider.gameObject.SetActive(true);

					int prevExp = 0;
					if (userData.gLv > 0)
						prevExp = PopupHeroRoom.s_expPerLevel[userData.gLv - 1];
					float currentExp = userData.gExp - prevExp;
					if (PopupHeroRoom.s_expGapPerLevel.Length > userData.gLv)
						imgSlider.value = currentExp / PopupHeroRoom.s_expGapPerLevel[userData.gLv];
					else
						imgSlider.value = 1.0f;
				}
			}
		}
	}

	/// <summary>
	/// Same rules as update_mercenary_slot, applied to the slot in the change-mercenary view.
	/// </summary>
	private void update_mercenary_2()
	{
		int idx = Globals.instance().firstMercenaryIndex;
		if (idx < 1 || m_stageInfo.disableSummon)
		{
			lock_mercenary(m_mercenarySlot2, true);
			return;
		}

		UnitUserData data = DataManager.instance().get_unit_user_data(idx, "Mercenary", false);
		if (null == data)
		{
			lock_mercenary(m_mercenarySlot2, false);
			return;
		}

		Transform mercenary = m_mercenarySlot2;
		RawImage imgIcon;
		Slider imgSlider;
		var lockTrans = mercenary.Find("lock");
		if (lockTrans != null)
			lockTrans.gameObject.SetActive(false);

		imgIcon = mercenary.Find("Raw_Icon").GetComponent<RawImage>();
		if (imgIcon != null)
		{
			imgIcon.gameObject.SetActive(true);
			imgIcon.texture = BundleManager.instance().load_resource<Texture>("image", $"Icon_Mercenary{idx}", "/Picture/");
		}

		var objLevel = mercenary.Find("Image_Level");
		objLevel.gameObject.SetActive(true);
		Text txtLevel = objLevel.Find("Text").GetComponent<Text>();
		if (txtLevel != null)
			txtLevel.text = $"Lv.{data.gLv}";

		imgSlider = mercenary.Find("Slider_Exp").GetComponent<Slider>();
		if (imgSlider != null)
		{
			imgSlider.gameObject.SetActive(true);
			imgSlider.value = (int)data.gLv / 10f;

		}
	}

	/// <summary>
	/// Hides the mercenary's icon, level and bar behind the lock; _lockButton decides whether the
	/// button is disabled as well.
	/// </summary>
	void lock_mercenary(Transform mercenary, bool _lockButton)
	{
		Transform imgIcon;
		Slider imgSlider;
		var lockTrans = mercenary.Find("lock");
		if (lockTrans != null)
			lockTrans.gameObject.SetActive(true);

		imgIcon = mercenary.Find("Raw_Icon");
		if (imgIcon != null)
			imgIcon.gameObject.SetActive(false);

		var objLevel = mercenary.Find("Image_Level");
		objLevel.gameObject.SetActive(false);

		imgSlider = mercenary.Find("Slider_Exp").GetComponent<Slider>();
		if (imgSlider != null)
			imgSlider.gameObject.SetActive(false);

		if(_lockButton)
		{
			var select = mercenary.GetComponent<Button>();
			if (null != select)
				select.interactable = false;
		}
	}

	/// <summary>
	/// Marks each mercenary toggle as owned (saved data with gLv of at least 1) or not, styles it
	/// as update_hero_scroll does, then lays the children out in a row 200 units apart. Owned ones
	/// come first, others after, each group in child order.
	/// </summary>
	public void update_mercenary_scroll()
	{
		List<int> listValidMercenaryIndex = new List<int>();
		List<int> listInvalidMercenaryIndex = new List<int>();

		int mercenaryCount = m_tgMercenaryList.transform.childCount;
		for (int i = 0; i < mercenaryCount; ++i)
		{
			Transform child = m_tgMercenaryList.transform.GetChild(i);
			int mercenaryID = int.Parse(child.name);
			// Counts the owned mercenaries already seen at the selected one's position; the
			// selected one is not included even if it is owned.
			if (mercenaryID == Globals.instance().firstMercenaryIndex)
				m_selectedMercenaryPos = listValidMercenaryIndex.Count;

			UnitUserData userData = DataManager.instance().get_unit_user_data(mercenaryID, "Mercenary", false);
			if (null == userData || userData.gLv < 1)
			{
				if (Globals.instance().m_mercenaryLimit <= i)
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

				Text textName = child.Find("Text_Name").GetComponent<Text>();
				textName.gameObject.SetActive(false);

				var objLevel = child.Find("Image_Level");
				if (objLevel != null)
					objLevel.gameObject.SetActive(false);

				Slider imgSlider = child.Find("Slider_Exp").GetComponent<Slider>();
				if (imgSlider != null)
					imgSlider.gameObject.SetActive(false);

				listInvalidMercenaryIndex.Add(i);
			}
			else
			{
				listValidMercenaryIndex.Add(i);

				child.Find("lock").gameObject.SetActive(false);
				child.Find("Raw_Icon").gameObject.SetActive(false);
				child.Find("spineShadow").gameObject.SetActive(true);
				child.Find("spineHero").gameObject.SetActive(true);

				var objLevel = child.Find("Image_Level");
				if (objLevel != null)
				{
					objLevel.gameObject.SetActive(true);
					Text txtLevel = objLevel.Find("Text").GetComponent<Text>();
					if (txtLevel != null)
						txtLevel.text = $"Lv.{userData.gLv}";
				}

				Text textName = child.Find("Text_Name").GetComponent<Text>();
				textName.gameObject.SetActive(true);

				Slider imgSlider = child.Find("Slider_Exp").GetComponent<Slider>();
				if (imgSlider != null)
				{
					imgSlider.gameObject.SetActive(true);
					imgSlider.value = (int)userData.gLv / 10f;
				}
			}
		}

		// The row is centred on 0: with 5 children x starts at -5 * 200 / 2 + 100 = -400, giving
		// positions -400, -200, 0, 200 and 400.
		int x = (int)(-m_tgMercenaryList.transform.childCount * 200 / 2.0f + 100);
		int viewIndex = 0;

		for (int i = 0; i < listValidMercenaryIndex.Count; ++i)
		{
			m_tgMercenaryList.transform.GetChild(listValidMercenaryIndex[i]).localPosition = new Vector3(x + 200 * viewIndex, 0);
			++viewIndex;
		}

		for (int i = 0; i < listInvalidMercenaryIndex.Count; ++i)
		{
			m_tgMercenaryList.transform.GetChild(listInvalidMercenaryIndex[i]).localPosition = new Vector3(x + 200 * viewIndex, 0);
			++viewIndex;
		}
	}

	/// <summary>
	/// Draws the hon slots from Globals.get_hon_index. An empty index, or a hon not owned (no data
	/// or gLv below 1), shows the question mark; an owned hon shows its icon at 100 x 100, its
	/// level as stored, and a clickable button.
	/// </summary>
	private void update_hon_2()
	{
		int idx = 0;
		// Fills at most four hon slots, as many as m_honSoltCount allows. The remaining slots are
		// locked.
		for (; idx < m_honSoltCount && idx < 4; ++idx)
		{
			int honIdx = Globals.instance().get_hon_index(idx);
			if (honIdx < 1)
			{
				unselect_hon_slot(idx);
				continue;
			}

			UnitUserData honData = DataManager.instance().get_unit_user_data(honIdx, "Hon", false);
			if (null == honData || honData.gLv < 1)
			{
				unselect_hon_slot(idx);
				continue;
			}

			Transform select = m_selectHonSlot2[idx];
			RawImage imgIcon;
			Transform lockTrans = select.Find("lock");
			if (lockTrans != null)
				lockTrans.gameObject.SetActive(false);

			imgIcon = select.Find("Raw_Icon").GetComponent<RawImage>();
			if (imgIcon != null)
			{
				imgIcon.gameObject.SetActive(true);
				imgIcon.texture = BundleManager.instance().load_resource<Texture>("image", $"Icon_mon{honIdx}", "/Picture/");
				imgIcon.rectTransform.sizeDelta = new Vector2(100, 100);
			}

			var objLevel = select.Find("Image_Level");
			objLevel.gameObject.SetActive(true);
			Text txtLevel = objLevel.Find("Text").GetComponent<Text>();
			if (txtLevel != null)
				txtLevel.text = $"Lv.{honData.gLv}";

			var btnSelect = select.GetComponent<Button>();
			if (btnSelect != null)
				btnSelect.interactable = true;
		}

		// Slots beyond the allowed count, or beyond four, are locked.
		for (; idx < m_selectHonSlot2.Length; ++idx)
			lock_hon_slot(idx);
	}

	/// <summary>
	/// Locked hon slot: lock shown, icon and level hidden, button disabled.
	/// </summary>
	private void lock_hon_slot(int index)
	{
		Transform select = m_selectHonSlot2[index];
		Transform imgIcon;
		var lockTrans = select.Find("lock");
		if (lockTrans != null)
			lockTrans.gameObject.SetActive(true);

		imgIcon = select.Find("Raw_Icon");
		if (imgIcon != null)
			imgIcon.gameObject.SetActive(false);

		var objLevel = select.Find("Image_Level");
		objLevel.gameObject.SetActive(false);

		var btnSelect = select.GetComponent<Button>();
		if (btnSelect != null)
			btnSelect.interactable = false;
	}

	/// <summary>
	/// Empty hon slot that can still be filled: question-mark icon at native size, no level, button
	/// clickable.
	/// </summary>
	private void unselect_hon_slot(int index)
	{
		Transform select = m_selectHonSlot2[index];
		Transform imgIcon;
		var lockTrans = select.Find("lock");
		if (lockTrans != null)
			lockTrans.gameObject.SetActive(false);

		imgIcon = select.Find("Raw_Icon");
		if (imgIcon != null)
		{
			imgIcon.gameObject.SetActive(true);
			imgIcon.GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "UI_Question", "/04_UI/");
			imgIcon.GetComponent<RawImage>().SetNativeSize();
		}

		var objLevel = select.Find("Image_Level");
		objLevel.gameObject.SetActive(false);

		var btnSelect = select.GetComponent<Button>();
		if (btnSelect != null)
			btnSelect.interactable = true;
	}

	/// <summary>
	/// Rebuilds the hon list with one item per s_honList entry. Each card is filled from the hon's
	/// user data, and its button calls on_click_hon_list with a copied index. The data from
	/// get_unit_user_data is used without a null test, so it must be returned for every listed hon.
	/// </summary>
	private void refresh_hon_list()
	{
		m_honList.m_noOfItems
		= PopupHeroRoom.s_honList.Length;
		m_honList.initialize_list(true);

		Transform viewRoot = m_honList.m_scrollContent.transform;
		for (int i = 0; i < viewRoot.childCount; ++i)
		{
			ScrollViewItem viewItem = viewRoot.GetChild(i).GetComponent<ScrollViewItem>();
			if (null == viewItem) continue;

			ObscuredInt honID = PopupHeroRoom.s_honList[i];
			UnitUserData userData = DataManager.instance().get_unit_user_data(honID, "Hon", true);
			viewItem.m_index = i;

			_ItemInfo pItemInfo = ItemInfoLoader.instance().find_item_by_id(userData.id, "Hon");
			// A hon whose item lookup returns an id of 0 or less is skipped before its button is
			// wired, so clicking that card does nothing.
			if (pItemInfo.id <= 0)
				continue;

			Transform card = viewItem.transform.Find("Image_Card");
			if (null != card)
			{
				var itemCard = card.GetComponent<ItemCard>();
				if (itemCard != null)
				{
					ObscuredInt level = userData.gLv;
					itemCard.init_hon_with_name(userData);
				}

				Button btn = card.GetComponent<Button>();
				if (null != btn)
				{
					int index = i;

					btn.onClick.RemoveAllListeners();
					btn.onClick.AddListener(() =>
					{
						on_click_hon_list(index);
					});
				}
			}

			// The hon's exp is kept as the view item's count.
			viewItem.m_count = userData.gExp;
		}
	}
}
