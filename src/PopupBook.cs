/*
 * Drives a two-tab encyclopedia popup that shows details for monsters and towers. Clicking a card
 * in the monster scroll list or the tower list stores a one-based index and calls the matching
 * update pair. That pair loads the Spine skeleton or tower prefab, the localized text and the
 * computed stats for the index. Both list coroutines fill one card per frame. The monster list is
 * rebuilt on Start and on each OnEnable, while the tower list is filled once, guarded by
 * m_completeTower. m_curMonsterIndex and m_curTowerIndex are shared by the click handlers, the
 * highlight toggling and the update methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Spine;
using Spine.Unity;
using AnimationState = Spine.AnimationState;

public class PopupBook : PopupBase
{
    public RawImage m_rawMonsterBG;
    public SkeletonGraphic m_spineMonster;
    public Text m_monsterName;
    public Text m_monsterDescription;
    public Text m_monsterLife;

    public Transform m_iconBarrack;
    public Transform m_iconArcher;
    public Transform m_iconCannon;
    public Transform m_iconMagic;

    public GameObject[] m_monsterStars;

    public Text m_monsterHp;
    public Text m_monsterAttack;
    public GameObject m_monsterBow;
    public Text m_monsterAttackBow;
    public Text m_monsterDefence;
    public Text m_monsterMagicDefence;
    public Text m_monsterMobility;

    public DynamicScrollView m_monsterList;
    public Transform m_towerAvatar;
    public Text m_towerName;
    public Text m_towerDescription;
    public Text m_towerLevel;
    public Text m_towerInfo;

    public Transform m_iconBarrackTower;
    public Transform m_iconArcherTower;
    public Transform m_iconCannonTower;
    public Transform m_iconMagicTower;

    public Transform m_towerList;

    /// <summary>
    /// Set after every tower card has been initialized, so later OnEnable calls skip the tower list
    /// pass.
    /// </summary>
    bool m_completeTower = false;

    Toggle m_curMonster;
    /// <summary>
    /// One-based index of the monster shown. Scroll child i holds monster i+1, so the highlighted
    /// child is this value minus one.
    /// </summary>
    int m_curMonsterIndex = 1;
    /// <summary>
    /// Animation names that the monster button may play, rebuilt by update_monster from the loaded
    /// skeleton with idle, death and revive animations left out.
    /// </summary>
    List<string> m_listmonsterMotion = new List<string>();

    void Start () 
    {
        StartCoroutine(co_refresh_monster_list());
	}

    int m_curTowerIndex = 1;
    int m_type = 1;

    /// <summary>
    /// Source avatar numbers for monster indices 37 to 40: index 37 reads entry 0 and loads M02,
    /// and index 40 reads entry 3 and loads M32.
    /// </summary>
    int[] m_monID = { 2, 7, 23, 32 };

    //--------------------------------------------------------------------
    public void OnEnable()
    {
        // Marks the first tower card as selected. GetChild(0) throws in Unity when the list has no
        // children.
        Transform tf = m_towerList.GetChild(0);
        if (tf)
        {
            TowerCard card = tf.GetComponent<TowerCard>();
            card.m_select.gameObject.SetActive(true);
        }
        StartCoroutine(co_refresh_tower_list());
        // True destroys and rebuilds the tower avatar for m_curTowerIndex. The update_tower_ui
        // call below refreshes only the text.
        update_tower(true);
        // A verticalNormalizedPosition of 1 scrolls the ScrollRect to its top edge.
        m_towerList.parent.GetComponent<UnityEngine.UI.ScrollRect>().verticalNormalizedPosition = 1;
        update_monster_ui();
        update_tower_ui();
        // Rebuilt on every open, so each card's highlight and unlock state follow the current
        // data.
        StartCoroutine(co_refresh_monster_list());
    }

    //--------------------------------------------------------------------
    public void OnDisable()
    {
    }

    public void on_click_monster_list(ScrollViewItem item)
    {
        if (null == item)
            return;

        // Clears the highlight on the card of the monster shown now before the new card is marked.
        Transform tf = m_monsterList.m_scrollContent.transform.GetChild(m_curMonsterIndex - 1);
        if (tf)
        {
            Transform tfSelect = tf.Find("Image_Card/Image_Select");
            if (tfSelect)
            {
                tfSelect.gameObject.SetActive(false);
            }
        }

        int index = item.m_index + 1;
        Transform selcect = item.transform.Find("Image_Card/Image_Select");
        // The highlight appears only when the monster's showMonsterInfo flag isn't "0", but the
        // details below update for any card clicked.
        if (selcect && Globals.instance().get_showMonsterInfo("mon" + index) != "0")
        {
            selcect.gameObject.SetActive(true);
        }
        update_monster_ui(item.m_index + 1);
    }

    public void on_btn_monster_clicked()
    {
        // The int overload of Random.Range excludes the upper bound, so any entry can be picked.
        // An empty motion list makes the indexer throw.
        int index = UnityEngine.Random.Range(0, m_listmonsterMotion.Count);
        m_spineMonster.AnimationState.SetAnimation(0, m_listmonsterMotion[index], false);
        // Queues idle on the same track with no delay, so the monster loops idle once the one-shot
        // motion ends.
        m_spineMonster.AnimationState.AddAnimation(0, "idle", true, 0);
    }

    public void on_click_tower_list(TowerCard item)
    {
        if (item == null)
            return;

        // Turns off the highlight of the tower shown now, using the one-based index minus one as
        // the child index.
        Transform tf = m_towerList.GetChild(m_curTowerIndex - 1);
        if (tf)
        {
            TowerCard card = tf.GetComponent<TowerCard>();
            card.m_select.gameObject.SetActive(false);
        }

        item.m_select.gameObject.SetActive(true);
        // TowerCard.m_index is zero-based, as set by co_refresh_tower_list, so one is added to get
        // the tower id.
        update_tower_ui(item.m_index + 1);
    }

    void update_monster_ui(int _index)
    {
        m_curMonsterIndex = _index;
        update_monster();
        update_monster_info();
    }

    void update_monster_ui()
    {
        update_monster();
        update_monster_info();
    }

    void update_tower_ui(int _index)
    {
        // The avatar prefab is rebuilt only when a different tower is chosen. Clicking the
        // selected card again refreshes only the text.
        bool del = (m_curTowerIndex != _index);
        m_curTowerIndex = _index;
        update_tower(del);
    }

    void update_tower_ui()
    {
        update_tower(false);
    }

    void update_monster()
    {
        int nIndex = m_curMonsterIndex;

        // Scale resets to 1 on each call and rises to 1.5 only for the extended indices below.
        m_spineMonster.transform.localScale = Vector3.one;

        string key = "mon" + nIndex;
        // Avatar name is M plus the index padded to two digits: index 5 gives "M05" and index 23
        // gives "M23".
        string avatar = string.Format("M{0:D2}", nIndex);
        // Indices above 36 reuse another skeleton at 1.5 scale. Index 38 gives extend 1, and
        // m_monID[1] is 7, so M07 is loaded. An index above 40 keeps its own M number at normal
        // scale.
        if (nIndex > 36) {
            int extend = nIndex - 37;
            if (extend < m_monID.Length) {
                m_spineMonster.transform.localScale = new Vector3(1.5f, 1.5f);
                avatar = string.Format("M{0:D2}", m_monID[extend]);
            }
        }
        m_spineMonster.skeletonDataAsset = BundleManager.instance().load_resource<SkeletonDataAsset>("sp_avatar", avatar, "/Monster/");
        // Rebuilds the graphic from the newly assigned skeleton data, which has to happen before
        // SkeletonData and AnimationState are read below.
        m_spineMonster.Initialize(true);

        // Index 18 is the only monster moved, 100 units down; every other monster is centered.
        if (nIndex == 18)
            m_spineMonster.transform.localPosition = new Vector3(0, -100);
        else
            m_spineMonster.transform.localPosition = Vector3.zero;
        
        // Cleared before refilling, so motions of the previous monster can't be played.
        m_listmonsterMotion.Clear();

        ExposedList<Animation> animationList = m_spineMonster.SkeletonData.Animations;
        for (int i = 0; i < animationList.Count; ++i)
        {
            Animation ani = animationList.Items[i];

            if (ani.Name != "idle" && ani.Name != "death" && ani.Name != "death_end" && ani.Name != "death_idle" && ani.Name != "revive")
            {
                m_listmonsterMotion.Add(ani.Name);
            }
        }

        // Starts idle looping on track 0 and replaces anything the button had queued.
        m_spineMonster.AnimationState.SetAnimation(0, "idle", true);
        m_monsterName.text = LocalTextLoader.instance().get_string(key + ".name");
        m_monsterDescription.text = LocalTextLoader.instance().get_string(key + ".desc");        
    }

    void update_monster_info()
    {
        int nIndex = m_curMonsterIndex;
        string key = "mon" + nIndex;

        _Fighter fighter = FighterInfoLoader.instance().get_data(key);
        _UnitStat power = new _UnitStat();
        // power is filled in place through ref. Every stat shown below is read from its arrays,
        // except the life count, which comes from fighter.
        fighter.add_growth_data(ref power, 0, 1);

        m_monsterLife.text = "x" + fighter.nLife;

        // All four weakness icons are dimmed to half opacity first, and the one that matches
        // weak_tower is then raised to full. Without a weak_tower entry all four stay dimmed.
        Helper.set_cascade_opacity(m_iconBarrack, 0.5f);
        Helper.set_cascade_opacity(m_iconArcher, 0.5f);
        Helper.set_cascade_opacity(m_iconCannon, 0.5f);
        Helper.set_cascade_opacity(m_iconMagic, 0.5f);

        if (fighter.info.dicInfo.ContainsKey("weak_tower"))
        {
            if (fighter.info.dicInfo["weak_tower"] == "Barrack")
            {
                Helper.set_cascade_opacity(m_iconBarrack, 1f);
            }
            else if (fighter.info.dicInfo["weak_tower"] == "Archer")
            {
                Helper.set_cascade_opacity(m_iconArcher, 1f);
            }
            else if (fighter.info.dicInfo["weak_tower"] == "Cannon")
            {
                Helper.set_cascade_opacity(m_iconCannon, 1f);
            }
            else
            {
                Helper.set_cascade_opacity(m_iconMagic, 1f);
            }
        }

        // Every stat below reads grade 0 of its array.
        int nGrade = 0;
        if (nGrade >= power.fHp.Length) nGrade = power.fHp.Length - 1;
        int iHP = (int)power.fHp[nGrade];
        m_monsterHp.text = "" + iHP;

        // The magic attack range is used when fMapMax is set; otherwise the physical fAp and
        // fApMax range is shown. Values 12 and 18 display as "12~18".
        if (power.fMapMax != null)
        {
            nGrade = 0;
            if (nGrade >= power.fMap.Length) nGrade = power.fMap.Length - 1;
            int iattack = (int)power.fMap[nGrade];
            int iattackMax = (int)power.fMapMax[nGrade];

            m_monsterAttack.text = "" + iattack + "~" + iattackMax;
        }
        else
        {
            nGrade = 0;
            if (nGrade >= power.fMap.Length) nGrade = power.fMap.Length - 1;
            int iattack = (int)power.fAp[nGrade];
            int iattackMax = (int)power.fApMax[nGrade];

            m_monsterAttack.text = "" + iattack + "~" + iattackMax;
        }

        // The bow row appears only when the second skill uses the Arrow weapon and its bullet key
        // has a function entry.
        if (fighter.info.arrSkills.Length > 1)
        {
            if (fighter.info.arrSkills[1].weapon == "Arrow" && fighter.info.arrSkills[1].funcs.ContainsKey(fighter.info.arrSkills[1].bullet))
            {
                _FuncParam func = fighter.info.arrSkills[1].funcs[fighter.info.arrSkills[1].bullet];

                int growth = 0;
                // The first ap growth value is added to both ends of the range: ap 10, ap_max 15
                // and growth 2 show "12~17".
                if (fighter.info.arrSkills[1].growth.ContainsKey("ap"))
                    growth = (int)fighter.info.arrSkills[1].growth["ap"][0];

                // int.Parse throws when the ap or ap_max parameter isn't numeric.
                int ap = int.Parse(func.param["ap"][0]) + growth;
                int ap_max = int.Parse(func.param["ap_max"][0]) + growth;

                m_monsterAttackBow.text = "" + ap + "~" + ap_max;
                m_monsterBow.SetActive(true);
            }
            else
            {
                m_monsterBow.SetActive(false);
            }
        }
        else
        {
            m_monsterBow.SetActive(false);
        }

        nGrade = 0;
        if (nGrade >= power.fDp.Length) nGrade = power.fDp.Length - 1;
        // Turns the armor value into a truncated reduction percentage, 100 - 10000/(100 + dp). dp
        // 0 gives 0%, dp 100 gives 50% and dp 300 gives 75%.
        int iDefence = (int)(100f - (10000f / (100f + power.fDp[nGrade])));
        m_monsterDefence.text = iDefence + "%";

        nGrade = 0;
        if (nGrade >= power.fMdp.Length) nGrade = power.fMdp.Length - 1;
        // The same formula converts magic armor.
        iDefence = (int)(100f - (10000f / (100f + power.fMdp[nGrade])));
        m_monsterMagicDefence.text = iDefence + "%";

        nGrade = 0;
        if (nGrade >= power.fSpeed.Length) nGrade = power.fSpeed.Length - 1;
        // Speed is truncated to an int for display.
        int iMobility = (int)(power.fSpeed[nGrade]);
        m_monsterMobility.text = "" + iMobility;
    }

    IEnumerator co_refresh_monster_list()
    {
        // The list is sized to 40 entries and initialized before its content children are walked.
        m_monsterList.m_noOfItems = 40;
        m_monsterList.initialize_list(true);

        Transform viewRoot = m_monsterList.m_scrollContent.transform;
        for (int i = 0; i < viewRoot.childCount; ++i)
        {
            ScrollViewItem item = viewRoot.GetChild(i).GetComponent<ScrollViewItem>();

            if (null == item)
                continue;

            int idx = i + 1;
            // m_index is stored zero-based, while card ids and showMonsterInfo keys are one-based:
            // child 0 maps to mon1.
            item.m_index = i;

            Transform selectTf = item.transform.Find("Image_Card/Image_Select");
            if (null != selectTf)
            {
                // A "0" flag keeps the highlight off; otherwise only the card matching
                // m_curMonsterIndex is highlighted.
                if (Globals.instance().get_showMonsterInfo("mon" + idx) == "0")
                {
                    selectTf.gameObject.SetActive(false);
                }
                else
                {
                    selectTf.gameObject.SetActive(m_curMonsterIndex == idx);
                }
            }

            Transform card = item.transform.Find("Image_Card");
            if (null != card)
            {
                ItemCard itemCard = card.GetComponent<ItemCard>();
                if (itemCard)
                    itemCard.init(idx, "Monster");
            }

            // Initializes one card per frame to spread the work over several frames.
            yield return null;
        }
    }

    IEnumerator co_refresh_tower_list()
    {
        // Exits at once after the first complete pass, so tower cards are initialized only once.
        if (m_completeTower)
            yield break;

        Transform viewRoot = m_towerList;
        for (int i = 0; i < viewRoot.childCount; ++i)
        {
            TowerCard item = viewRoot.GetChild(i).GetComponent<TowerCard>();

            if (null == item)
                continue;

            item.m_index = i;
            item.init(i + 1, "Tower");

            yield return null;
        }

        // Set only after the loop ends. If the object is disabled mid-loop, Unity stops the
        // coroutine, and the next OnEnable starts again from the first card.
        m_completeTower = true;
    }

    void update_tower(bool _delete)
    {
        int nIndex = m_curTowerIndex;
        // Tower ids are the one-based index within the Tower item category. The item's tower stat
        // is the key for the prefab, the data and the text.
        _ItemInfo info = ItemInfoLoader.instance().find_item_by_id(nIndex, "Tower");

        if (_delete == true)
        {
            // Destroy defers removal to the end of the frame, so childCount stays stable while
            // this loop runs.
            for (int i = 0; i < m_towerAvatar.childCount; ++i)
            {
                Destroy(m_towerAvatar.GetChild(i).gameObject);
            }

            // The prefab name is S followed by the tower key.
            GameObject newObject = BundleManager.instance().instantiate_resource<GameObject>("tower", "S" + info.dicStat["tower"], null);
            // Passing false keeps local values, so the prefab sits at the avatar anchor.
            newObject.transform.SetParent(m_towerAvatar, false);
            newObject.transform.localPosition = new Vector3(0, 0);
            newObject.SetActive(true);
        }

        string key = info.dicStat["tower"];
        _TowerData data = TowerInfoLoader.instance().get_data(key);
        m_towerLevel.text = "Lv." + data.nTier;
        m_towerName.text = LocalTextLoader.instance().get_string("tower_" + key + ".name");
        m_towerDescription.text = LocalTextLoader.instance().get_string("tower_" + key + ".desc");

        Helper.set_cascade_opacity(m_iconBarrackTower, 0.5f);
        Helper.set_cascade_opacity(m_iconArcherTower, 0.5f);
        Helper.set_cascade_opacity(m_iconCannonTower, 0.5f);
        Helper.set_cascade_opacity(m_iconMagicTower, 0.5f);

        if (data.info.weapon == "Barrack")
        {
            Helper.set_cascade_opacity(m_iconBarrackTower, 1f);
        }
        else if (data.info.weapon == "Archer")
        {
            Helper.set_cascade_opacity(m_iconArcherTower, 1f);
        }
        else if (data.info.weapon == "Cannon")
        {
            Helper.set_cascade_opacity(m_iconCannonTower, 1f);
        }
        else
        {
            Helper.set_cascade_opacity(m_iconMagicTower, 1f);
        }

        string strContent = LocalTextLoader.instance().get_string("tower_" + key + ".info");
        // The first two characters of the key pick which values fill the localized info format
        // string. Any other prefix leaves m_towerInfo unchanged.
        string towerClass = key.Substring(0, 2);
        if (towerClass == "AT")
        {
            m_towerInfo.text = string.Format(strContent, data.stat.fAp[0], data.info.arrSkills[0].fCoolTime);
        }
        else if (towerClass == "BT")
        {
            // Barrack towers describe the soldier they spawn, read from war plus the tower grade:
            // grade 2 reads war2.
            _Fighter fighter = FighterInfoLoader.instance().get_data("war" + data.nGrade);
            m_towerInfo.text = string.Format(strContent, fighter.stat.fHp[0], fighter.stat.fAp[0], fighter.stat.fDp[0]);
        }
        else if (towerClass == "CT")
        {
            string strRange = "0";

            // With no bullet, cannon range is the main target's first fRx value. Otherwise it is
            // the first radius parameter of the bullet function.
            if (data.info.arrSkills[0].bullet == null)
            {
                strRange = data.info.arrSkills[0].mainTarget.fRx[0].ToString();
            }
            else
            {
                strRange = data.info.arrSkills[0].funcs[data.info.arrSkills[0].bullet].param["radius"][0];
            }

            m_towerInfo.text = string.Format(strContent, data.stat.fAp[0], data.info.arrSkills[0].fCoolTime, strRange);
        }
        else if (towerClass == "MT")
        {
            m_towerInfo.text = string.Format(strContent, data.stat.fMap[0], data.info.arrSkills[0].fCoolTime);
        }
    }
}
