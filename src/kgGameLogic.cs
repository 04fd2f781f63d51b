/*
 * Runs one battle scene of a tower-defence game. Start waits for DataManager to load, then builds
 * the map, prefab pools, upgrade buffs, heroes, path buttons and portals, and finally resumes
 * play. start_wave schedules each monster spawn as a DOTween delayed call tagged m_tagCallMon, and
 * co_wave_end either shows the next wave or polls check_game_end, which awards stars and rewards.
 * Game speed, pause and game-over state are static and shared with other classes; co_wait_for_time
 * gives coroutines delays that honour both speed and pause. Taps are routed by m_touchMode to
 * skills, hero moves and in-game items, which spend stored items and report their use.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using Spine.Unity;
using UnityEngine.Purchasing;
using UnityEngine.SocialPlatforms;
using CodeStage.AntiCheat.Storage;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Scene-wide singleton: Awake stores the instance and OnDestroy clears it, so instance() returns
/// null before Awake and after the scene is torn down. The static flags below outlive the scene,
/// which is why Start resets s_curGameTime, s_isGameStarted, s_isGameOver and s_continueCount every
/// time a battle loads.
/// </summary>
public class KgGameLogic : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so other components may only use instance() from their own Start or later;
    /// OnDestroy sets it back to null.
    /// </summary>
    static KgGameLogic s_instance = null;

    public static KgGameLogic instance()
    {
        return s_instance;
    }

    /// <summary>
    /// Counter behind generate_tween_tag. It is pre-incremented, so the first tag handed out is
    /// 1001. Each call returns a new value, and the tags are used as DOTween ids so that a whole
    /// group of tweens can be rescaled or killed together.
    /// </summary>
    static int s_nTweenTag = 1000;
    public static int generate_tween_tag()
    {
        return (++s_nTweenTag);
    }

    /// <summary>
    /// Tuning values exposed to the Inspector; the Obscured types from the anti-cheat library keep
    /// them encoded in memory. MASS_ARCHER_TIME, _DAMAGE and _RADIUS drive co_fire_mass_archers.
    /// BOMB_AFFECT_RADIUS is the default blast range in finalize_bomb and finalize_bullet and the
    /// fixed range in finalize_skill.
    /// </summary>
    public ObscuredFloat REINFORCE_DELAY = 15;
    public ObscuredInt NUM_REINFORCE = 2;
    public ObscuredFloat MASS_ARCHER_DELAY = 30;
    public ObscuredFloat MASS_ARCHER_TIME = 3;
    public ObscuredFloat MASS_ARCHER_DAMAGE = 50;
    public ObscuredFloat MASS_ARCHER_RADIUS = 40;
    public int MAX_SPEED_X = 2;
    public int MAX_STAR = 5;
    public ObscuredFloat BOMB_AFFECT_RADIUS = 100;

    /// <summary>
    /// m_killedLife sums the nLife of every monster killed in co_monster_killed, and record_wave
    /// stores it as the mode score. Start resets m_honSoltCount to 1 and then adds each HonSlot
    /// buff's "count". co_finalize_game_play sets m_rewardRate from the star result, and the random
    /// rewards are scaled by it.
    /// </summary>
    [HideInInspector] public ObscuredInt m_killedLife = 0;
    [HideInInspector] public ObscuredInt m_honSoltCount = 1;
    [HideInInspector] public ObscuredFloat m_rewardRate = 1;

    public ScenePlay m_scenePlay;
    public Transform m_scene;
    public Transform m_sceneRoot;
    public Transform m_btnStart;
    public Transform m_boundary;
    public Image m_lifeWarning;
    public Image m_iceBG;
    public GameObject m_snowParticle;
    /// <summary>
    /// Start fills these lists while it scans the map paths. m_listPortal and m_listStart get an
    /// entry for each path start, and a start marked with a portal id reuses an earlier entry.
    /// m_listEnd gets one button for each group of paths that share an end.
    /// </summary>
    [HideInInspector] public List<GameObject> m_listPortal;
    [HideInInspector] public List<FollowButton> m_listStart;
    [HideInInspector] public List<FollowButton> m_listEnd;
    /// <summary>
    /// Maps an end-group key to the 0-based indices of the paths that finish there. The key is the
    /// PathEnd.m_id when the end object has that component, and the path's own index otherwise.
    /// on_start_hon_monster and co_continue_game read it.
    /// </summary>
    Dictionary<int, List<int>> m_listEndPath = new Dictionary<int, List<int>>();
    /// <summary>
    /// Hero active-skill times: the base "active_time" from the hero's unit info plus the growth
    /// value for its grade level. Each is set only when that hero is actually spawned in Start.
    /// </summary>
    [HideInInspector] public ObscuredInt m_activeTime1 = 0;
    [HideInInspector] public ObscuredInt m_activeTime2 = 0;
    /// <summary>
    /// Collects every mercenary GameObject created by summon_warrior.
    /// </summary>
    List<GameObject> m_listDeathAngels = new List<GameObject>();

    /// <summary>
    /// Built once in Start from the player's upgrade levels. It maps a buff target name (for
    /// example "Meteor" or "HonSlot") to every buff that applies to it, and one buff appears under
    /// each of its targets.
    /// </summary>
    [HideInInspector] public Dictionary<string, List<_UpgradeBuff>> m_dicUpgradeBuff;

    public Transform[] m_goldPath;
    public Transform m_iconGold;
    public Text m_textGold;
    public Transform m_finalWave;
    public Transform m_btnMegaBomb;
    public NewMonList m_newMonList;

    [HideInInspector] public Transform m_rootBattle;
    [HideInInspector] public Transform m_rootTouch;
    [HideInInspector] public GameObject m_mapCanvas;
    [HideInInspector] public Vector2 m_mapPixelSize;

    /// <summary>
    /// Hon monsters queued for the next summon: monster name to how many times it was picked.
    /// on_start_hon_monster spawns them and clears the map, and stop_hon_monster clears it without
    /// spawning.
    /// </summary>
    [HideInInspector] public Dictionary<string, int> m_selectedHon = new Dictionary<string, int>();

    /// <summary>
    /// m_idCurWave counts the waves started so far, from 1, and stays 0 before the first wave.
    /// m_idxCurWave is the 0-based index into listWaves; trigger_wave derives it, wrapping it in
    /// non-story modes. m_waveCount is listWaves.Count.
    /// </summary>
    [HideInInspector] public ObscuredInt m_idxCurWave;
    [HideInInspector] public ObscuredInt m_idCurWave;
    [HideInInspector] public ObscuredInt m_waveCount;
    [HideInInspector] public ObscuredInt m_curGameLife;
    ObscuredInt m_idStageLevel;
    [HideInInspector] public ObscuredInt m_cntClearStar;
    [HideInInspector] public ObscuredInt m_prevClearStar;

    /// <summary>
    /// Per-item use counters, numbered by the InGame item id consumed in onTouchEnded (1 gold, 2
    /// life, 3 freeze, 4 big bomb, 5 super bomb, 6 mega bomb, 7 small bomb). co_init_step1 resets
    /// them to 0.
    /// </summary>
    [HideInInspector] public int m_usedItem1;
    [HideInInspector] public int m_usedItem2;
    [HideInInspector] public int m_usedItem3;
    [HideInInspector] public int m_usedItem4;
    [HideInInspector] public int m_usedItem5;
    [HideInInspector] public int m_usedItem6;
    [HideInInspector] public int m_usedItem7;

    ObscuredInt m_curGameGold;

    [HideInInspector] public bool m_isItemWorking;

    [HideInInspector] public _StageLevel m_curLevelData;

    public GameObject m_curTower { get; set; }
    public GameObject m_curHero { get; set; }
    public GameObject m_curHero2 { get; set; }
    public GameObject m_curPet { get; set; }

    /// <summary>
    /// Start sums these from upgrade buffs. Each "A" field is a flat bonus and each "P" field is a
    /// fraction (a percentage divided by 100). co_fire_thunderbolt applies the meteor damage, range
    /// and stun values. The cooldown values are only stored here.
    /// </summary>
    [HideInInspector] public float m_meteorDamageA;
    [HideInInspector] public float m_meteorDamageP;
    [HideInInspector] public float m_meteorRangeA;
    [HideInInspector] public float m_meteorRangeP;
    [HideInInspector] public float m_meteorCooltimeA;
    [HideInInspector] public float m_meteorCooltimeP;
    [HideInInspector] public float m_meteorStun;
    [HideInInspector] public float m_honEnergyCooltimeA;
    [HideInInspector] public float m_honEnergyCooltimeP;

    /// <summary>
    /// Rewards granted at the end of a win, kept so the win popup can show them. In
    /// co_finalize_game_play exactly one of m_firstRewards and m_defaultRewards is non-null.
    /// </summary>
    [HideInInspector] public List<ItemUserData> m_firstRewards;
    [HideInInspector] public List<ItemUserData> m_defaultRewards;
    [HideInInspector] public List<ItemUserData> m_randomRewards;

    /// <summary>
    /// Last position of the path-preview effect; update_dir_path compares against it to turn the
    /// sprite along its motion.
    /// </summary>
    Vector3 m_prevPos;

    public ObscuredInt get_stage_level()
    {
        return m_idStageLevel;
    }

    public ObscuredInt get_game_gold()
    {
        return m_curGameGold;
    }

    /// <summary>
    /// Battle time that advances only while not paused; Start resets it to 0.
    /// </summary>
    static float s_curGameTime = 0;

    /// <summary>
    /// Speed index 1 to 3. set_game_speed turns it into a multiplier of 1, 1.75 or 2.5 and stores
    /// that in s_curGameSpeed.
    /// </summary>
    public static int s_curGameSpeedIndex = 1;
    static float s_curGameSpeed = 1f;
    static bool s_isGamePaused = false;
    public static bool s_isGameOver = false;
    public static bool s_isGameStarted = false;

    static Color[] s_colorPath = {
        Color.red,
        Color.green,
        Color.blue,
        Color.cyan,
        Color.magenta,
        new Color(1, 1, 0),
        Color.white,
        Color.grey,
        Color.black,
    };

    /// <summary>
    /// Becomes true at the very end of Start's setup, after the raycasters are re-enabled and the
    /// game is resumed.
    /// </summary>
    [HideInInspector] public bool m_bAwakeFinished = false;

    void Awake()
    {
        s_instance = this;
    }

    /// <summary>
    /// Runs as a coroutine so loading can span frames. The steps must run in this order: wait for
    /// data, load level data (co_init_step1), configure the slots, build the map and pools, compute
    /// the buffs, spawn the heroes, then scan the paths. Each later step reads fields that an
    /// earlier one set.
    /// </summary>
    IEnumerator Start()
    {
        Debug.Log("Start...");

        // Level numbers start at 1; anything lower is raised so stage lookups and reports get a
        // valid level.
        if (Globals.instance().m_level < 1)
            Globals.instance().m_level = 1;

        // Every later step reads DataManager content, so the coroutine yields one frame at a time
        // until the loader reports it is done.
        while (DataManager.instance().m_isLoaded == false)
        {
            yield return null;
        }

        s_curGameTime = 0;

        Globals.instance().m_isBattle = true;
        Globals.instance().m_isWinBattle = false;

        s_isGameStarted = false;

        SoundPool.instance().load_audio_clip("ingame_item_3", "s_play/Sounds");
        SoundPool.instance().load_audio_clip("ingame_item_4", "s_play/Sounds");
        SoundPool.instance().load_audio_clip("ingame_item_5", "s_play/Sounds");

        // co_init_step1 must run before init_slots because init_slots reads m_curLevelData.
        // co_init_step2_stage needs m_idStageLevel to pick the map, and it is awaited so that
        // m_mapCanvas exists before the heroes are placed.
        co_init_step1();
        init_slots();
        yield return StartCoroutine(co_init_step2_stage());

        // The first four names are tower upgrades, looked up in m_upgradeTower, and the last two
        // are unit upgrades, looked up in m_upgradeUnit; the i < 4 test below relies on this
        // order.
        List<string> upgrade = new List<string>{ "Barrack", "Archer", "Cannon", "Magic", "Hon", "Meteor" };
        m_dicUpgradeBuff = new Dictionary<string, List<_UpgradeBuff>>();
        for (int i = 0; i < upgrade.Count; i++)
        {
            _UpgradeInfo info;
            if (i < 4)
                info = UpgradeInfoLoader.instance().m_upgradeTower[upgrade[i]];
            else
                info = UpgradeInfoLoader.instance().m_upgradeUnit[upgrade[i]];
            for (int iSkill = 0; iSkill < info.skills.Count; iSkill++)
            {
                UpgradeUserData data = DataManager.instance().get_upgrade_user_data(iSkill, upgrade[i]);
                if (data == null || data.lv <= 0)
                    continue;
                _UpgradeSkill skill = info.skills[iSkill];
                // A skill at user level lv contributes the buffs of every level from 0 to lv-1, so
                // a level-2 skill adds both level 0's and level 1's buffs. The loop is also capped
                // at the number of defined levels, in case the saved level is higher.
                for (int iLevel = 0; iLevel < (int)data.lv && iLevel < skill.levels.Count; iLevel++)
                {
                    _UpgradeLevel level = skill.levels[iLevel];
                    for (int iBuff = 0; iBuff < level.buffs.Count; iBuff++)
                    {
                        _UpgradeBuff buff = level.buffs[iBuff];
                        for (int j = 0; j < buff.target.Length; j++)
                        {
                            if (m_dicUpgradeBuff.ContainsKey(buff.target[j]) == false)
                                m_dicUpgradeBuff[buff.target[j]] = new List<_UpgradeBuff>();
                            m_dicUpgradeBuff[buff.target[j]].Add(buff);
                        }
                    }
                }
            }
        }
        yield return null;

        // Only the first matching stat key in each buff counts, because of the else-if chain.
        // Percentage stats are divided by 100, so an "ap_p" of 20 adds 0.2 to m_meteorDamageP.
        m_meteorDamageA = 0;
        m_meteorDamageP = 0;
        m_meteorRangeA = 0;
        m_meteorRangeP = 0;
        if (instance().m_dicUpgradeBuff.ContainsKey("Meteor") == true)
        {
            List<_UpgradeBuff> list = instance().m_dicUpgradeBuff["Meteor"];
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].dicStat.ContainsKey("ap"))
                    m_meteorDamageA += float.Parse(list[i].dicStat["ap"][0]);
                else if (list[i].dicStat.ContainsKey("ap_p"))
                    m_meteorDamageP += float.Parse(list[i].dicStat["ap_p"][0]) * 0.01f;
                else if (list[i].dicStat.ContainsKey("arx"))
                    m_meteorRangeA += float.Parse(list[i].dicStat["arx"][0]);
                else if (list[i].dicStat.ContainsKey("arx_p"))
                    m_meteorRangeP += float.Parse(list[i].dicStat["arx_p"][0]) * 0.01f;
            }
        }

        m_meteorCooltimeA = 0;
        m_meteorCooltimeP = 0;
        if (instance().m_dicUpgradeBuff.ContainsKey("MeteorCooltime") == true)
        {
            List<_UpgradeBuff> list = instance().m_dicUpgradeBuff["MeteorCooltime"];
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].dicStat.ContainsKey("cooltime"))
                    m_meteorCooltimeA += float.Parse(list[i].dicStat["cooltime"][0]);
                else if (list[i].dicStat.ContainsKey("cooltime_p"))
                    m_meteorCooltimeP += float.Parse(list[i].dicStat["cooltime_p"][0]) * 0.01f;
            }
        }

        m_meteorStun = 0;
        if (instance().m_dicUpgradeBuff.ContainsKey("MeteorTarget") == true)
        {
            List<_UpgradeBuff> list = instance().m_dicUpgradeBuff["MeteorTarget"];
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].dicStat.ContainsKey("stun"))
                    m_meteorStun += float.Parse(list[i].dicStat["stun"][0]);
            }
        }

        m_honEnergyCooltimeA = 0;
        m_honEnergyCooltimeP = 0;
        if (instance().m_dicUpgradeBuff.ContainsKey("HonEnergy") == true)
        {
            List<_UpgradeBuff> list = instance().m_dicUpgradeBuff["HonEnergy"];
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].dicStat.ContainsKey("cooltime"))
                    m_honEnergyCooltimeA += float.Parse(list[i].dicStat["cooltime"][0]);
                else if (list[i].dicStat.ContainsKey("cooltime_p"))
                    m_honEnergyCooltimeP += float.Parse(list[i].dicStat["cooltime_p"][0]) * 0.01f;
            }
        }

        // One hon slot is always available; each HonSlot buff's "count" adds more. For example,
        // two buffs with count 1 give 3 slots.
        m_honSoltCount = 1; // default value
        if (instance().m_dicUpgradeBuff.ContainsKey("HonSlot") == true)
        {
            List<_UpgradeBuff> list = instance().m_dicUpgradeBuff["HonSlot"];
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].dicStat.ContainsKey("count"))
                    m_honSoltCount += int.Parse(list[i].dicStat["count"][0]);
            }
        }

        yield return null;

        // GetComponentsInChildren also returns the heroPos transform itself at index 0, so index 1
        // is the first marker child and index 2 is the second. The 1.25 factor converts map
        // coordinates to the scaled battle space, the same factor applied to m_mapPixelSize.
        Transform[] heroPos = m_mapCanvas.transform.Find("heroPos").GetComponentsInChildren<Transform>();
        Vector3 posHero = Vector3.zero;
        if (heroPos.Length > 1)
        {
            posHero = heroPos[1].localPosition * 1.25f;
        }
        GameObject hero = null;
        // The first hero is spawned only if the level allows it and a hero is selected; an index
        // of 0 means no hero. If the player has no unit data for the index, only the button icons
        // below are set.
        if (m_curLevelData.disableHero1 == false && Globals.instance().firstHeroIndex > 0)
        {
            UnitUserData heroData = DataManager.instance().get_unit_user_data(Globals.instance().firstHeroIndex, "Hero", false);
            if (heroData != null)
            {
                m_scenePlay.m_btnHero1.parent.gameObject.SetActive(true);
                string id = "hero" + Globals.instance().firstHeroIndex;
                hero = BundleManager.instance().instantiate_resource<GameObject>("avatar", id, "/Warrior/");
                hero.transform.SetParent(m_rootTouch, false);
                HeroProc heroProc = hero.GetComponent<HeroProc>();
                heroProc.init(posHero, FighterInfoLoader.instance().get_data(id), (int)heroData.gLv);
                heroProc.m_skeletonSelect.gameObject.SetActive(true);
                // The hero starts on the "revive" animation. m_posIndex, the UI buttons and the
                // AStar init are set before the hero is stored in m_curHero.
                heroProc.m_skeletonUnit.state.SetAnimation(0, "revive", false);
                heroProc.m_posIndex = 5;
                heroProc.m_btnUI = m_scenePlay.m_btnHero1.GetComponent<Button>();
                heroProc.m_btnActiveUI = m_scenePlay.m_btnActive1.GetComponent<Button>();
                hero.GetComponent<AStar>().init();
                m_curHero = hero;

                Button btn = hero.transform.Find("btnSelect").GetComponent<Button>();
                btn.onClick.RemoveAllListeners();
                // Existing listeners are removed first so a reused prefab cannot stack handlers.
                // The move command only starts when no other touch mode is active, and it is
                // invoked 0.1 s later.
                btn.onClick.AddListener(() =>
                {
                    if (get_touch_mode() == E_WAIT_TOUCH.EWAIT_NONE)
                        m_scenePlay.Invoke("on_btn_hero_move", 0.1f);
                });

                Transform btnHero1LabelLevel = m_scenePlay.m_btnHero1.Find("Text_Level");
                if (btnHero1LabelLevel)
                    heroProc.m_textLevel = btnHero1LabelLevel.GetComponent<Text>();

                Transform btnHero1LabelGLevel = m_scenePlay.m_btnHero1.Find("Text_GLevel");
                if (btnHero1LabelGLevel)
                    btnHero1LabelGLevel.GetComponent<Text>().text = "Lv." + ((int)heroData.gLv + 1);

                // Active time is the base "active_time" from unit info plus the growth entry at
                // the hero's grade. A base of 20 with a growth of 3 at that grade gives 23.
                m_activeTime1 = int.Parse(heroProc.m_unitInfo.dicInfo["active_time"]);
                if (heroProc.m_data.growth.ContainsKey("active_time"))
                    m_activeTime1 += (int)heroProc.m_data.growth["active_time"][(int)heroData.gLv];
            }

            Transform icon1 = m_scenePlay.m_btnHero1.Find("RawIconBG/RawIcon");
            if (icon1)
                icon1.GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Hero_R_" + Globals.instance().firstHeroIndex, "/Picture/");
            m_scenePlay.m_btnActive1.GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "icon_skill_hero" + Globals.instance().firstHeroIndex + "_1", "/03_Skill/");

            yield return null;
        }

        // The second hero has the same conditions as the first plus one more: it is never spawned
        // on Hard difficulty, which matches the button hiding in co_init_step1 and init_slots.
        if (m_curLevelData.disableHero2 == false
            && Globals.instance().secondHeroIndex > 0
            && Globals.instance().m_eDifficulty != Globals.DIFFICULTY.Hard)
        {
            // The second hero uses the second marker when the map has one; otherwise it keeps the
            // first hero's position.
            if (heroPos.Length > 2)
            {
                posHero = heroPos[2].localPosition * 1.25f;
            }

            UnitUserData heroData = DataManager.instance().get_unit_user_data(Globals.instance().secondHeroIndex, "Hero", false);
            if (heroData != null)
            {
                m_scenePlay.m_btnHero2.parent.gameObject.SetActive(true);
                string id = "hero" + Globals.instance().secondHeroIndex;
                GameObject hero2 = BundleManager.instance().instantiate_resource<GameObject>("avatar", id, "/Warrior/");
                hero2.transform.SetParent(m_rootTouch, false);
                HeroProc heroProc = hero2.GetComponent<HeroProc>();
                heroProc.init(posHero, FighterInfoLoader.instance().get_data(id), (int)heroData.gLv);
                heroProc.m_skeletonSelect.gameObject.SetActive(true);
                heroProc.m_skeletonUnit.state.SetAnimation(0, "revive", false);
                heroProc.m_posIndex = 5;
                heroProc.m_btnUI = m_scenePlay.m_btnHero2.GetComponent<Button>();
                heroProc.m_btnActiveUI = m_scenePlay.m_btnActive2.GetComponent<Button>();
                hero2.GetComponent<AStar>().init();
                m_curHero2 = hero2;

                Button btn = hero2.transform.Find("btnSelect").GetComponent<Button>();
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(() =>
                {
                    if (get_touch_mode() == E_WAIT_TOUCH.EWAIT_NONE)
                        m_scenePlay.Invoke("on_btn_hero2_move", 0.1f);
                });

                Transform btnHero2LabelLevel = m_scenePlay.m_btnHero2.Find("Text_Level");
                if (btnHero2LabelLevel)
                    heroProc.m_textLevel = btnHero2LabelLevel.GetComponent<Text>();

                Transform btnHero2LabelGLevel = m_scenePlay.m_btnHero2.Find("Text_GLevel");
                if (btnHero2LabelGLevel)
                    btnHero2LabelGLevel.GetComponent<Text>().text = "Lv." + ((int)heroData.gLv + 1);

                m_activeTime2 = int.Parse(heroProc.m_unitInfo.dicInfo["active_time"]);
                if (heroProc.m_data.growth.ContainsKey("active_time"))
                    m_activeTime2 += (int)heroProc.m_data.growth["active_time"][(int)heroData.gLv];
            }

            Transform icon2 = m_scenePlay.m_btnHero2.Find("RawIconBG/RawIcon");
            if (icon2)
                icon2.GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Hero_R_" + Globals.instance().secondHeroIndex, "/Picture/");
            m_scenePlay.m_btnActive2.GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "icon_skill_hero" + Globals.instance().secondHeroIndex + "_1", "/03_Skill/");

            yield return null;
        }

        // The zoom limits are refreshed for the newly sized map first. When a first hero exists,
        // the view is positioned from the negated hero position.
        PinchZoom pinchZoom = m_sceneRoot.GetComponent<PinchZoom>();
        pinchZoom.on_update_min();
        if (hero)
            pinchZoom.set_pos(pinchZoom.transform.parent.InverseTransformPoint(hero.transform.position * -1));

        // Plain WaitForSeconds, not co_wait_for_time, because the game is still paused at this
        // point.
        yield return new WaitForSeconds(1.25f);

        Vector3 movePos = pinchZoom.transform.localPosition;

        // Each child of imgBG is one path group. Its last child marks the end of the path and its
        // first child marks the start. m_listEndPath is cleared so that the group indices match
        // this scan.
        m_listEnd = new List<FollowButton>();
        m_listEndPath.Clear();
        Transform rootPath = m_mapCanvas.transform.Find("imgBG");
        for (int i = 0; i < rootPath.childCount; i++)
        {
            // One frame per path group, so that instantiating the buttons and portals is spread
            // across frames.
            yield return null;

            Transform pathGroup = rootPath.GetChild(i);
            if (pathGroup.childCount > 0)
            {
                Transform pathEndGrp = pathGroup.GetChild(pathGroup.childCount - 1);
                GameObject prefab = BundleManager.instance().instantiate_resource<GameObject>("s_play", "Button_HonPath", "/Prefabs/");
                FollowButton endBtn = prefab.GetComponent<FollowButton>();
                endBtn.transform.SetParent(m_boundary, false);
                endBtn.transform.position = pathEndGrp.position;
                endBtn.gameObject.SetActive(false);
                endBtn.m_rectBoundry = (RectTransform)m_boundary;
                endBtn.m_startPos = pathEndGrp;
                endBtn.transform.DOKill(false);
                // Any previous tween on the end button is killed first; then the button pulses
                // between scale 1 and 1.125 in an endless yoyo loop.
                endBtn.transform.DOScale(1.125f, 0.625f).SetEase(Ease.OutBack).SetLoops(-1, LoopType.Yoyo);
                PathEnd pe = pathEndGrp.GetComponent<PathEnd>();
                if (pe)
                {
                    if (!m_listEndPath.ContainsKey(pe.m_id))
                        m_listEndPath[pe.m_id] = new List<int>();
                    m_listEndPath[pe.m_id].Add(i);

                    // Several paths can share one PathEnd id. Only the first of them gets a click
                    // listener and a place in m_listEnd, so each shared end shows one button. The
                    // path index is copied into a local so that each lambda captures its own
                    // value.
                    if (m_listEndPath[pe.m_id].Count == 1)
                    {
                        int pathID = pe.m_id;
                        endBtn.GetComponent<Button>().onClick.AddListener(() =>
                        {
                            on_start_hon_monster(pathID);
                        });
                        m_listEnd.Add(endBtn);
                    }
                }
                else
                {
                    // An end without a PathEnd forms its own group keyed by the path index, so it
                    // always gets a button.
                    if (!m_listEndPath.ContainsKey(i))
                        m_listEndPath[i] = new List<int>();
                    m_listEndPath[i].Add(i);

                    int pathID = i;
                    endBtn.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        on_start_hon_monster(pathID);
                    });
                    m_listEnd.Add(endBtn);
                }

                // A start group whose first child exists names an existing portal by a 1-based id.
                // That portal and its start button are appended again, so the lists gain an entry
                // for this path without creating a new portal.
                Transform pathStartGrp = pathGroup.GetChild(0);
                if (pathStartGrp.childCount > 0)
                {
                    int portalId = int.Parse(pathStartGrp.GetChild(0).name);
                    if (m_listPortal.Count >= portalId)
                    {
                        m_listPortal.Add(m_listPortal[portalId - 1]);
                        m_listStart.Add(m_listStart[portalId - 1]);
                    }
                }
                else
                {
                    GameObject portal = BundleManager.instance().instantiate_resource<GameObject>("s_play", "portal", "/Prefabs/");
                    portal.transform.SetParent(m_rootBattle, false);
                    portal.transform.position = pathStartGrp.position;
                    portal.SetActive(false);
                    m_listPortal.Add(portal);
                    // Only the first path's start sets the camera target, clamped by
                    // get_available_pos; the view slides there after the scan.
                    if (i == 0)
                    {
                        movePos = pinchZoom.get_available_pos(pinchZoom.transform.parent.InverseTransformPoint(pathStartGrp.position * -1));
                    }

                    prefab = BundleManager.instance().instantiate_resource<GameObject>("s_play", "Button_FollowStart", "/Prefabs/");
                    FollowButton startBtn = prefab.GetComponent<FollowButton>();
                    startBtn.transform.SetParent(m_boundary, false);
                    startBtn.transform.position = pathStartGrp.position;
                    startBtn.gameObject.SetActive(false);
                    startBtn.m_rectBoundry = (RectTransform)m_boundary;
                    startBtn.m_startPos = portal.transform;
                    // Every start button begins the next wave early through
                    // ScenePlay.on_btn_start_wave(true).
                    startBtn.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        m_scenePlay.on_btn_start_wave(true);
                    });
                    m_listStart.Add(startBtn);
                }
            }
        }
        pinchZoom.transform.DOLocalMove(movePos, 0.5f, false);
        yield return new WaitForSeconds(0.5f);

        // Shows the progress indicator for the first wave. m_idxCurWave is still 0 here.
        m_scenePlay.show_next_wave_prog(m_curLevelData.listWaves[m_idxCurWave], true);

        // The raycasters were disabled in co_init_step2_stage, so no input reaches the map until
        // setup has finished.
        m_scene.GetComponent<GraphicRaycaster>().enabled = true;
        m_mapCanvas.GetComponent<GraphicRaycaster>().enabled = true;
        s_isGameOver = false;
        s_continueCount = 0;

        // Applies the current game speed to every subsystem and clears the static pause flag.
        resume();

        m_bAwakeFinished = true;

        Debug.Log("Start end");
        // The path preview loops until the first wave sets s_isGameStarted.
        StartCoroutine(co_navigate_path());
        enable_ui_touch_for_skill(true);

        yield return null;

        // An empty m_mode means a regular story level; only those report level entry through
        // FacebookManager.
        if (Globals.instance().m_mode == "")
        {
            FacebookManager.instance().ReportEnterLevel(Globals.instance().get_difficulty_string(), Globals.instance().m_level);
        }
    }

    /// <summary>
    /// Kills the tweens tagged with this instance's ids, so that no delayed monster spawn or freeze
    /// callback runs after the scene is gone.
    /// </summary>
    void OnDestroy()
    {
        Debug.Log("info : game logic destroyed.....");

        DOTween.Kill(m_tagMenu);
        DOTween.Kill(m_tagCallMon);
        s_instance = null;
    }

    /// <summary>
    /// Loads the stage data and resets the per-battle counters. An empty m_mode means a story level
    /// numbered by Globals.m_level; any other mode uses the same loaded stage, and only the log
    /// text differs.
    /// </summary>
    void co_init_step1()
    {
        if (Globals.instance().m_mode == "")
        {
            m_idStageLevel = Globals.instance().m_level;
            m_curLevelData = StageInfoLoader.instance().m_stage;
            Debug.Log(string.Format("Loaded Level {0} successed.", m_idStageLevel));
        }
        else
        {
            m_curLevelData = StageInfoLoader.instance().m_stage;
            Debug.Log(string.Format("Loaded Level {0} successed.", Globals.instance().m_mode));
        }

        // The second hero's buttons are hidden when the level disables them, when no second hero
        // is chosen, or on Hard difficulty.
        if (m_curLevelData.disableHero2 || Globals.instance().secondHeroIndex == 0 || Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Hard)
        {
            m_scenePlay.m_btnHero2.gameObject.SetActive(false);
            m_scenePlay.m_btnActive2Root.gameObject.SetActive(false);
        }
        else
        {
            m_scenePlay.m_btnHero2.gameObject.SetActive(true);
            m_scenePlay.m_btnActive2Root.gameObject.SetActive(true);
        }

        m_idCurWave = 0;
        m_idxCurWave = 0;

        m_waveCount = m_curLevelData.listWaves.Count;
        m_curGameLife = m_curLevelData.nLife;
        m_killedLife = 0;
        m_usedItem1 = 0;
        m_usedItem2 = 0;
        m_usedItem3 = 0;
        m_usedItem4 = 0;
        m_usedItem5 = 0;
        m_usedItem6 = 0;
        m_usedItem7 = 0;

        // Starting gold comes from the level data. update_gold returns without refreshing the UI
        // if the level's gold equals the current value.
        update_gold(m_curLevelData.nGold);
    }

    /// <summary>
    /// Builds the scene from the level's map canvas: sizes the root, sets up the tower sites, sorts
    /// the scenery, registers paths with AMap and fills the prefab pools. Input raycasts stay off
    /// until Start turns them back on.
    /// </summary>
    IEnumerator co_init_step2_stage()
    {
        Debug.Log("co_init_step2_stage start:" + Globals.instance().m_mode);

        m_rootBattle = m_sceneRoot.Find("battle");
        m_rootTouch = m_sceneRoot.Find("touch");

        if (Globals.instance().m_mode == "")
        {
            m_mapCanvas = BundleManager.instance().stage_resource<GameObject>("CanvasLevel_" + m_idStageLevel);
        }
        else
        {
            m_mapCanvas = BundleManager.instance().stage_resource<GameObject>("CanvasLevel_" + Globals.instance().m_mode);
        }

        // The map is enlarged by 1.25. The same factor is applied to every path point read from
        // the map elsewhere in this class.
        m_mapPixelSize = m_mapCanvas.GetComponent<RectTransform>().sizeDelta * 1.25f;
        m_sceneRoot.GetComponent<RectTransform>().sizeDelta = m_mapPixelSize;
        m_mapCanvas.GetComponent<Canvas>().worldCamera = Camera.main;
        m_mapCanvas.transform.SetParent(m_sceneRoot, false);

        m_scene.GetComponent<GraphicRaycaster>().enabled = false;
        m_mapCanvas.GetComponent<GraphicRaycaster>().enabled = false;

        Helper.alloc_callback(m_mapCanvas.transform.Find("btnSites").gameObject, m_scenePlay.menu_callback);
        m_arrBtnSites = m_mapCanvas.transform.Find("btnSites").gameObject.GetComponentsInChildren<Button>(true);

		// Every site starts open. Closed sites from the level data are then switched off by their
		// 1-based id: a site with a price keeps a button that PopupTowerRepair.on_site_off
		// reworks, and a free one is hidden.
		PopupTowerRepair.s_openedSite = new bool[m_arrBtnSites.Length];
		for (int i = 0; i < PopupTowerRepair.s_openedSite.Length; i++)
		{
			PopupTowerRepair.s_openedSite[i] = true;
		}

        if (m_curLevelData.closedSite != null)
        {
            for (int i = 0; i < m_curLevelData.closedSite.Count; i++)
            {
                _StageClosedSite site = m_curLevelData.closedSite[i];
				// The id check keeps the 1-based id within the number of site buttons.
				if (site.id <= PopupTowerRepair.s_openedSite.Length)
				{
					PopupTowerRepair.s_openedSite[site.id - 1] = false;

                    if (site.price > 0)
                    {
                        PopupTowerRepair.on_site_off(m_arrBtnSites[site.id - 1].transform);
                    }
                    else
                    {
                        m_arrBtnSites[site.id - 1].gameObject.SetActive(false);
                    }
				}
            }
        }

        SpriteRenderer[] trees = m_mapCanvas.transform.Find("Tree").GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < trees.Length; i++)
        {
            // Lower objects draw in front: the sort order is 480 minus the rounded local y. A tree
            // at y = 100.3 gets 480 - 100 = 380, and one at y = 50 gets 430.
            trees[i].sortingOrder = 480 - ((int)(local_position(trees[i].transform.position).y + 0.5f));
        }

        SpriteRenderer[] lamps = m_mapCanvas.transform.Find("Goal").GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < lamps.Length; i++)
        {
            lamps[i].sortingOrder = 480 - ((int)(local_position(lamps[i].transform.position).y + 0.5f));

            var flames = lamps[i].transform.GetComponentsInChildren<ParticleSystemRenderer>(true);
            for (int j = 0; j < flames.Length; j++)
            {
                // Each lamp's particle flames draw one step above their lamp, so they stay on top
                // of it at any height.
                flames[j].sortingOrder = lamps[i].sortingOrder + 1;
            }
        }

        Transform zone = m_mapCanvas.transform.Find("Zone");
        if (zone != null)
        {
            m_scenePlay.m_collider = zone.GetComponent<Collider2DRaycastFilter>();
        }

        yield return null;

        AMap.instance().set_map_path(m_mapCanvas.transform);

        yield return null;

        // The spawn points for the mass-archer volley, read from the pointMassArcher child of this
        // object.
        int cnt = this.transform.Find("pointMassArcher").transform.childCount;
        m_massArcherPoints = new Transform[cnt];
        for (int i = 0; i < cnt; i++)
        {
            m_massArcherPoints[i] = this.transform.Find("pointMassArcher").transform.GetChild(i);
        }

        m_cntClearStar = 0;
        m_curTower = null;
        m_isItemWorking = false;

        // Fresh tween ids for this battle. m_tagMenu groups item and menu tweens; m_tagCallMon
        // groups the wave spawn timers, which freezing slows.
        m_tagMenu = generate_tween_tag();
        m_tagCallMon = generate_tween_tag();

        // One small pool for every monster name in the stage. mon11 also pools mon12. The name
        // table is cleared afterwards so that it does not carry over to the next stage.
        foreach (var item in StageInfoLoader.instance().m_dicName)
        {
            PrefabPool.instance().init_pool(item.Key, 3, 3, "avatar", "/Monster/");
            if (item.Key == "mon11")
            {
                PrefabPool.instance().init_pool("mon12", 3, 3, "avatar", "/Monster/");
            }
        }
        StageInfoLoader.instance().m_dicName.Clear();

        // The tower pools add up: a level with nMaxTowerGrade 3 pools grades 1, 2 and 3. Each
        // grade brings its four tower types and the bullets or warriors that grade uses.
        if (1 <= m_curLevelData.nMaxTowerGrade)
        {
            PrefabPool.instance().init_pool("AT_1", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_arrow_1", 3, 3, "prefab", "/Bullet/");
            PrefabPool.instance().init_pool("BT_1", 1, 3, "tower");
            PrefabPool.instance().init_pool("war1", 3, 3, "avatar", "/Warrior/");
            PrefabPool.instance().init_pool("CT_1", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_bomb_1", 3, 3, "prefab", "/Bullet/");
            PrefabPool.instance().init_pool("MT_1", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_magic_1", 3, 3, "prefab", "/Bullet/");
        }
        if (2 <= m_curLevelData.nMaxTowerGrade)
        {
            PrefabPool.instance().init_pool("AT_2", 1, 3, "tower");
            PrefabPool.instance().init_pool("BT_2", 1, 3, "tower");
            PrefabPool.instance().init_pool("war2", 3, 3, "avatar", "/Warrior/");
            PrefabPool.instance().init_pool("CT_2", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_bomb_2", 3, 3, "prefab", "/Bullet/");
            PrefabPool.instance().init_pool("MT_2", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_magic_2", 3, 3, "prefab", "/Bullet/");
        }
        if (3 <= m_curLevelData.nMaxTowerGrade)
        {
            PrefabPool.instance().init_pool("AT_3", 1, 3, "tower");
            PrefabPool.instance().init_pool("BT_3", 1, 3, "tower");
            PrefabPool.instance().init_pool("war3", 3, 3, "avatar", "/Warrior/");
            PrefabPool.instance().init_pool("blt_spear1", 3, 3, "prefab", "/Bullet/");
            PrefabPool.instance().init_pool("CT_3", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_bomb_3", 3, 3, "prefab", "/Bullet/");
            PrefabPool.instance().init_pool("MT_3", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_magic_3", 3, 3, "prefab", "/Bullet/");
        }
        if (4 <= m_curLevelData.nMaxTowerGrade)
        {
            PrefabPool.instance().init_pool("AT_4", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_arrow_4", 3, 3, "prefab", "/Bullet/");
            PrefabPool.instance().init_pool("BT_4", 1, 3, "tower");
            PrefabPool.instance().init_pool("war4", 3, 3, "avatar", "/Warrior/");
            PrefabPool.instance().init_pool("CT_4", 1, 3, "tower");
            PrefabPool.instance().init_pool("MT_4", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_magic_4", 3, 3, "prefab", "/Bullet/");
        }
        if (5 <= m_curLevelData.nMaxTowerGrade)
        {
            PrefabPool.instance().init_pool("AT_5", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_arrow_5", 3, 3, "prefab", "/Bullet/");
            PrefabPool.instance().init_pool("BT_5", 1, 3, "tower");
            PrefabPool.instance().init_pool("war5", 3, 3, "avatar", "/Warrior/");
            PrefabPool.instance().init_pool("blt_spear2", 3, 3, "prefab", "/Bullet/");
            PrefabPool.instance().init_pool("CT_5", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_cannon_mine", 3, 3, "prefab", "/Bullet/");
            PrefabPool.instance().init_pool("MT_5", 1, 3, "tower");
        }
        if (6 <= m_curLevelData.nMaxTowerGrade)
        {
            PrefabPool.instance().init_pool("AT_6", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_arrow_6", 3, 3, "prefab", "/Bullet/");
            PrefabPool.instance().init_pool("BT_6", 1, 3, "tower");
            PrefabPool.instance().init_pool("war6", 3, 3, "avatar", "/Warrior/");
            PrefabPool.instance().init_pool("CT_6", 1, 3, "tower");
            PrefabPool.instance().init_pool("MT_6", 1, 3, "tower");
        }

        // Each selected hero gets a pool of one, plus a skill prefab for hero1 or hero2. count is
        // the number of summon effects to pool.
        int count = 0;
        if (m_curLevelData.disableHero1 == false && Globals.instance().firstHeroIndex > 0)
        {
            string key = "hero" + Globals.instance().firstHeroIndex;
            PrefabPool.instance().init_pool(key, 1, 1, "avatar", "/Warrior/");
            if (key == "hero1")
            {
                PrefabPool.instance().init_pool("eff_h1_s2", 3, 3, "prefab", "/Skill/");
            }
            else if (key == "hero2")
            {
                PrefabPool.instance().init_pool("blt_Trap", 3, 3, "prefab", "/Bullet/");
            }
            count++;
        }
        if (m_curLevelData.disableHero2 == false)
        {
            if (Globals.instance().secondHeroIndex > 0
                && Globals.instance().m_eDifficulty != Globals.DIFFICULTY.Hard)
            {
                string key = "hero" + Globals.instance().secondHeroIndex;
                PrefabPool.instance().init_pool(key, 1, 1, "avatar", "/Warrior/");
                if (key == "hero1")
                {
                    PrefabPool.instance().init_pool("eff_h1_s2", 3, 3, "prefab", "/Skill/");
                }
                else if (key == "hero2")
                {
                    PrefabPool.instance().init_pool("blt_Trap", 3, 3, "prefab", "/Bullet/");
                }
                count++;
            }
        }

        if (count > 0)
        {
            PrefabPool.instance().init_pool("EFF_Summon", count, count, "avatar", "/Warrior/");

            // Plain WaitForSeconds, because the game is not resumed yet.
            yield return new WaitForSeconds(0.625f);
        }
    }

    /// <summary>
    /// Plays a preview that runs along every path in turn and repeats until the first wave starts.
    /// The effect returns to the pool either from inside the wait loop or after the outer loop
    /// ends.
    /// </summary>
    IEnumerator co_navigate_path()
    {
        var fx = PrefabPool.instance().pop_unit("Eff_NavigatePath", "s_play", "/Prefabs/");
        fx.transform.localPosition = AMap.instance().get_path_points(0)[0].localPosition * 1.25f;
        fx.transform.SetParent(m_rootBattle, false);

        yield return new WaitForSeconds(0.5f);

        int maxPath = AMap.instance().max_path();
        while (s_isGameStarted == false)
        {
            for (int i = 0; i < maxPath; i++)
            {
                Transform[] path = AMap.instance().get_path_points(i);
                float fDis = 0.0f;
                Vector3[] arrPoints = new Vector3[path.Length];
                for (int j = 0; j < arrPoints.Length; j++)
                {
                    arrPoints[j] = path[j].localPosition * 1.25f;
                    if (j > 0)
                        fDis += Vector2.Distance(arrPoints[j - 1], arrPoints[j]);
                }
                fx.transform.localPosition = arrPoints[0];
                fx.SetActive(true);

                // The preview moves at 1000 units per second, so a path 2500 units long takes 2.5
                // s.
                float fDuration = fDis / 1000f;
                m_prevPos = fx.transform.localPosition;
                fx.transform.DOLocalPath(arrPoints, fDuration, PathType.CatmullRom, PathMode.TopDown2D, 10).SetEase(Ease.Linear).OnUpdate(() =>
                {
                    update_dir_path(fx.transform);
                }).OnComplete(() => {
                    fx.SetActive(false);
                });

                // A 0.5 s gap follows each run. The wait counts real frame time, and
                // s_isGameStarted is checked every frame so the effect can be removed at once.
                fDuration += 0.5f;
                while (fDuration >= 0)
                {
                    yield return null;
                    fDuration -= Time.deltaTime;
                    if (s_isGameStarted)
                    {
                        PrefabPool.instance().return_to_pool("Eff_NavigatePath", fx, 0.125f);
                        yield break;
                    }
                }
                yield return null;
            }
        }
        PrefabPool.instance().return_to_pool("Eff_NavigatePath", fx, 0.125f);
    }

    /// <summary>
    /// vDir points from the current position back to the previous one; adding 180 degrees turns the
    /// sprite to face the direction of travel.
    /// </summary>
    void update_dir_path(Transform tr)
    {
        Vector3 vDir = m_prevPos - tr.localPosition;
        float angle = Mathf.Atan2(vDir.y, vDir.x) * Mathf.Rad2Deg;
        tr.eulerAngles = new Vector3(0, 0, angle + 180);
        m_prevPos = tr.localPosition;
    }

    /// <summary>
    /// Battle time accumulates unscaled frame time and skips paused frames.
    /// </summary>
    void Update()
    {
        if (is_game_paused())
            return;

        s_curGameTime += Time.deltaTime;
    }

    /// <summary>
    /// Sets the initial lock state of the quick slots, hero buttons, hon summon and item book. The
    /// quick slots, hon summon and item book stay locked until start_wave unlocks them on the first
    /// wave.
    /// </summary>
    void init_slots()
    {
        m_scenePlay.m_btnSlot1.GetComponent<Button>().interactable = false;
        m_scenePlay.m_btnSlot1.Find("imgLock").gameObject.SetActive(true);
        m_scenePlay.m_btnSlot2.GetComponent<Button>().interactable = false;
        m_scenePlay.m_btnSlot2.Find("imgLock").gameObject.SetActive(true);

        // If only a second hero is chosen and it cannot be used here (the level disables it, or on
        // Hard), it moves into the first hero slot so the player still gets a hero.
        if (m_curLevelData.disableHero1 == false
            && Globals.instance().firstHeroIndex == 0
            && Globals.instance().secondHeroIndex > 0)
        {
            if (m_curLevelData.disableHero2 || Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Hard)
            {
                Globals.instance().firstHeroIndex = Globals.instance().secondHeroIndex;
                Globals.instance().secondHeroIndex = 0;
            }
        }

        m_scenePlay.m_btnHero1.gameObject.SetActive(Globals.instance().firstHeroIndex > 0);
        if (m_curLevelData.disableHero1)
        {
            m_scenePlay.m_btnHero1.gameObject.GetComponent<Button>().interactable = false;
            m_scenePlay.m_btnHero1.Find("imgLock").gameObject.SetActive(true);
        }
        else
        {
            m_scenePlay.m_btnHero1.gameObject.GetComponent<Button>().interactable = true;
            m_scenePlay.m_btnHero1.Find("imgLock").gameObject.SetActive(false);
        }

        m_scenePlay.m_btnHero2.gameObject.SetActive(Globals.instance().secondHeroIndex > 0
            && (Globals.instance().m_eDifficulty != Globals.DIFFICULTY.Hard));
        if (m_curLevelData.disableHero2 || Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Hard)
        {
            m_scenePlay.m_btnHero2.GetComponent<Button>().interactable = false;
            m_scenePlay.m_btnHero2.Find("imgLock").gameObject.SetActive(true);
        }
        else
        {
            m_scenePlay.m_btnHero2.GetComponent<Button>().interactable = true;
            m_scenePlay.m_btnHero2.Find("imgLock").gameObject.SetActive(false);
        }

        if (m_curLevelData.disableHon)
        {
            m_scenePlay.m_btnSummonHon.gameObject.SetActive(false);
        }
        else
        {
            m_scenePlay.m_btnSummonHon.gameObject.SetActive(true);
            m_scenePlay.m_btnSummonHon.GetComponent<Button>().interactable = false;
            m_scenePlay.m_btnSummonHon.Find("imgLock").gameObject.SetActive(true);
        }
        m_scenePlay.m_btnItemBook.GetComponent<Toggle>().interactable = false;
        m_scenePlay.m_btnItemBook.Find("imgLock").gameObject.SetActive(true);
    }

    /// <summary>
    /// Cycles through the speeds: index 1 goes to 2, 2 to 3, and 3 back to 1 via % 3 + 1.
    /// </summary>
    public void on_btn_game_speed()
    {
        set_game_speed(s_curGameSpeedIndex % 3 + 1);
    }

    /// <summary>
    /// The multiplier is 1 + (index - 1) * 0.75: index 2 gives 1.75 and index 3 gives 2.5. The
    /// pause flag is re-sent to the unit classes, then the multiplier is applied to every
    /// subsystem.
    /// </summary>
    public void set_game_speed(int _speed)
    {
        s_curGameSpeedIndex = _speed;
        s_curGameSpeed = 1 + (s_curGameSpeedIndex - 1) * 0.75f;

        Agent.set_game_pause(s_isGamePaused);
        PetProc.set_game_pause_pet(s_isGamePaused);
        BltTrap.set_game_pause_trap(s_isGamePaused);
        KgUnit.set_game_pause_bullet(s_isGamePaused);

        Globals.instance().gameSpeed = s_curGameSpeedIndex;

        update_game_speed(s_curGameSpeed);
    }

    public static float get_game_speed()
    {
        return s_curGameSpeed;
    }

    public static int get_speed_index()
    {
        return s_curGameSpeedIndex;
    }

    [HideInInspector] public int m_tagMenu = 0;
    int m_tagCallMon = 0;
    bool m_isFreezing = false;

    public static bool is_game_paused()
    {
        return s_isGamePaused;
    }

    /// <summary>
    /// Besides the static flag, each unit class is told to pause, and every subsystem's speed is
    /// set to 0.
    /// </summary>
    public void pause()
    {
        s_isGamePaused = true;
        
        Agent.set_game_pause(true);
        PetProc.set_game_pause_pet(true);
        BltTrap.set_game_pause_trap(true);
        KgUnit.set_game_pause_bullet(true);

        update_game_speed(0);
    }

    /// <summary>
    /// Restores the last chosen speed multiplier, not 1, after clearing the pause flags.
    /// </summary>
    public void resume()
    {
        s_isGamePaused = false;

        Agent.set_game_pause(false);
        PetProc.set_game_pause_pet(false);
        BltTrap.set_game_pause_trap(false);
        KgUnit.set_game_pause_bullet(false);

        update_game_speed(s_curGameSpeed);
    }

    /// <summary>
    /// Applies one multiplier to ScenePlay, the pool, the tagged tweens and the atlas animations.
    /// The spawn-timer tweens are skipped while freezing, so that a speed change cannot restart the
    /// wave timers during a freeze.
    /// </summary>
    public void update_game_speed(float speed)
    {
        m_scenePlay.set_update_speed(speed);
        PrefabPool.instance().set_update_speed(speed);
        Helper.tween_time_scale(m_tagMenu, speed);
        if (m_isFreezing == false)
        {
            Helper.tween_time_scale(m_tagCallMon, speed);
        }
        AtlasAnimator.set_update_speed(speed);
    }

    /// <summary>
    /// Waits _time seconds of game time: each frame subtracts deltaTime times the speed, and no
    /// time passes while paused. At speed 2.5 a 1 s wait takes 0.4 real seconds. With the default 0
    /// it only blocks while the game is paused.
    /// </summary>
    public static IEnumerator co_wait_for_time(float _time = 0)
    {
        while (is_game_paused() == true)
            yield return null;

        while (_time > 0)
        {
            yield return null;
            _time -= Time.deltaTime * get_game_speed();

            while (is_game_paused() == true)
                yield return null;
        }
    }

    /// <summary>
    /// Converts between world space and the battle root's local space, which is where monster, path
    /// and effect positions are kept.
    /// </summary>
    public Vector2 local_position(Vector3 _posWorld)
    {
        return m_rootBattle.InverseTransformPoint(_posWorld);
    }

    public Vector2 world_position(Vector3 _posLocal)
    {
        return m_rootBattle.TransformPoint(_posLocal);
    }

    /// <summary>
    /// Called when a monster reaches a waypoint. Every level event whose source path and point
    /// index match spawns its monster on the event's destination path. These spawns are never the
    /// last one of a wave.
    /// </summary>
    public void on_way_point_changed(int idxPoint, MonProc mon)
    {
        if (m_curLevelData.listEvents.Count <= 0)
            return;

        for (int i = 0; i < m_curLevelData.listEvents.Count; i++)
        {
            _StageEvent ev = m_curLevelData.listEvents[i];
            if (mon.m_idPath == ev.id_src_path && idxPoint == ev.idx_event_point)
            {
                start_monster(ev.strEventMonId, ev.id_dest_path, false);
            }
        }
    }

    /// <summary>
    /// Looks up the price of a closed site by its id; sites not in the closed list fall back to
    /// 100.
    /// </summary>
    public int get_price_to_open_site(int id)
    {
        if (m_curLevelData.closedSite != null)
        {
            for (int i = 0; i < m_curLevelData.closedSite.Count; i++)
            {
                _StageClosedSite site = m_curLevelData.closedSite[i];
                if (site.id == id)
                {
                    return site.price;
                }
            }
        }
        return 100; // default
    }

    /// <summary>
    /// Lives cannot drop below 0. The early return at 0 makes sure the loss handling below runs
    /// once, even if more monsters leak through.
    /// </summary>
    public void decrease_life(MonProc _mon)
    {
        if (m_curGameLife <= 0)
            return;

        m_curGameLife -= _mon.m_data.nLife;
        if (m_curGameLife < 0)
            m_curGameLife = 0;

        gameObject.SendMessage("refresh_ui");

        SoundPool.instance().play_sound("ingame_stage_life1", null);

        // rate is the fraction of lives lost. Above half, the warning flashes with alpha 0.875 *
        // rate: with 20 lives and 8 left, rate is 0.6 and alpha 0.525, fading out over 0.5 s.
        float rate = (float)(m_curLevelData.nLife - m_curGameLife) / (float)m_curLevelData.nLife;
        if (rate > 0.5f)
        {
            m_lifeWarning.DOKill();
            Color c = m_lifeWarning.color;
            c.a = 0.875f * rate;
            m_lifeWarning.color = c;
            m_lifeWarning.DOFade(0, 0.5f);
        }

        // At 0 lives the battle ends: the music stops, the game-over flag is set, play pauses, the
        // lose popup opens and the reached wave is recorded.
        if (m_curGameLife <= 0)
        {
            if (Globals.instance().musicOn)
                Camera.main.GetComponent<AudioSource>().Stop();

            s_isGameOver = true;

            pause();
            m_scenePlay.show_popup("popupLose", true, false);
            record_wave();
        }
    }

    /// <summary>
    /// Reports the loss. Outside story levels it also keeps per-mode best values in m_coupon as
    /// strings under "&lt;mode&gt;_wave" and "&lt;mode&gt;_score", and writes only when the new
    /// value is higher.
    /// </summary>
    public void record_wave()
    {
        if (Globals.instance().m_mode == "")
        {
            FacebookManager.instance().ReportLose(Globals.instance().get_difficulty_string(), Globals.instance().m_level, m_idCurWave);
        }
        else
        {
            FacebookManager.instance().ReportLose(Globals.instance().get_difficulty_string(), Globals.instance().m_level, m_idCurWave);

            string key = Globals.instance().m_mode;
            string val = "0";
            if (DataManager.instance().m_userData.m_coupon.ContainsKey(key + "_wave"))
                val = DataManager.instance().m_userData.m_coupon[key + "_wave"];
            // A missing record counts as "0", so the first run of a mode always saves a value
            // greater than 0.
            int recordedWave = int.Parse(val);
            if (recordedWave < m_idCurWave)
            {
                DataManager.instance().m_userData.m_coupon[key + "_wave"] = m_idCurWave.ToString();
                DataManager.instance().save_etc_data4(true);
            }

            val = "0";
            if (DataManager.instance().m_userData.m_coupon.ContainsKey(key + "_score"))
                val = DataManager.instance().m_userData.m_coupon[key + "_score"];
            int recordedScore = int.Parse(val);
            if (recordedScore < m_killedLife)
            {
                DataManager.instance().m_userData.m_coupon[key + "_score"] = m_killedLife.ToString();
                DataManager.instance().save_etc_data4(true);

                // In the "infinity" mode a new best score goes to the leaderboard when the player
                // is signed in. Otherwise a stored record above Globals.m_infinityHighScore is
                // sent again.
                if (key == "infinity")
                    if (GpgsCloud.instance().Authenticated)
                        Social.ReportScore(m_killedLife, "LEADERBOARD_ID_INFINITY", (bool success) => {});
            }
            else if (Globals.instance().m_infinityHighScore > 0
                && Globals.instance().m_infinityHighScore < recordedScore
                && key == "infinity")
            {
                if (GpgsCloud.instance().Authenticated)
                    Social.ReportScore(recordedScore, "LEADERBOARD_ID_INFINITY", (bool success) => { });
            }
        }
    }

    /// <summary>
    /// For story levels it counts wins toward the achievement for this level and difficulty. In
    /// modes it saves the best wave and score, as record_wave does, without leaderboard reporting.
    /// </summary>
    public void record_wave_win()
    {
        if (Globals.instance().m_mode == "")
        {
            _AchieveReward[] achieves = null;
            switch (Globals.instance().get_difficulty_string())
            {
                case "story":
                    achieves = PopupDailyReward.s_achieveStory;
                    break;
                case "challenge":
                    achieves = PopupDailyReward.s_achieveChallenge;
                    break;
                case "hard":
                    achieves = PopupDailyReward.s_achieveHard;
                    break;
            }
            if (achieves != null)
            {
                for (int i = 0; i < achieves.Length; i++)
                {
                    if (achieves[i].stage == Globals.instance().m_level)
                    {
                        int achieved = 0;
                        string key = "Achieve_" + Globals.instance().get_difficulty_string()
                            + "_" + Globals.instance().m_level;
                        if (DataManager.instance().m_userData.m_coupon.ContainsKey(key))
                        {
                            string val = DataManager.instance().m_userData.m_coupon[key];
                            achieved = int.Parse(val);
                        }
                        // The count rises only until it reaches the target clear count. With a
                        // target of 3, the third win stores 3 and calls on_add_achievement; a
                        // fourth win computes 4, which is over the target, so nothing is written.
                        achieved++;
                        if (achieves[i].clear >= achieved)
                        {
                            DataManager.instance().m_userData.m_coupon[key] = achieved.ToString();
                            DataManager.instance().save_etc_data4(true);

                            if (achieves[i].clear == achieved)
                            {
                                Globals.instance().on_add_achievement();
                            }
                        }
                    }
                }
            }
        }
        else
        {
            string key = Globals.instance().m_mode;
            string val = "0";
            if (DataManager.instance().m_userData.m_coupon.ContainsKey(key + "_wave"))
                val = DataManager.instance().m_userData.m_coupon[key + "_wave"];
            int recordedWave = int.Parse(val);
            if (recordedWave < m_idCurWave)
            {
                DataManager.instance().m_userData.m_coupon[key + "_wave"] = m_idCurWave.ToString();
                DataManager.instance().save_etc_data4(true);
            }
            val = "0";
            if (DataManager.instance().m_userData.m_coupon.ContainsKey(key + "_score"))
                val = DataManager.instance().m_userData.m_coupon[key + "_score"];
            int recordedScore = int.Parse(val);
            if (recordedScore < m_killedLife)
            {
                DataManager.instance().m_userData.m_coupon[key + "_score"] = m_killedLife.ToString();
                DataManager.instance().save_etc_data4(true);
            }
        }
    }

    /// <summary>
    /// Equal values return early with no UI refresh. Otherwise the value is stored at once and the
    /// label counts up from the old value to the new one over 0.3 s.
    /// </summary>
    public void update_gold(ObscuredInt newGold)
    {
        if (m_curGameGold == newGold)
            return;

        ObscuredInt oldGold = m_curGameGold;
        m_curGameGold = newGold;

        if (null != m_textGold)
        {
            Helper.tween_number(m_textGold, oldGold, newGold, 0.3f);
        }

        gameObject.SendMessage("refresh_ui");
    }

    /// <summary>
    /// Farm gold is paid only while the farm's m_received flag is false.
    /// </summary>
    public void add_gold_from_farm(GameObject _obj)
    {
        FarmGold farm = _obj.GetComponent<FarmGold>();
        if (null == farm)
            return;

        if (farm.m_received == false)
        {
            StartCoroutine(co_add_gold_from_world(farm.m_reward, _obj.transform.position));
        }
    }

    /// <summary>
    /// Waits out any pause, then credits the kill. Story levels pay nRewardGold and other modes pay
    /// nRewardMod; a reward of 0 skips the gold animation but still counts the monster's lives as
    /// score.
    /// </summary>
    public IEnumerator co_monster_killed(GameObject objMon)
    {
        yield return StartCoroutine(co_wait_for_time());

        MonProc mon = objMon.GetComponent<MonProc>();
        if (mon)
        {
            m_killedLife += mon.m_data.nLife;

            int nReward = mon.m_data.nRewardGold;
            if (Globals.instance().m_mode != "")
                nReward = mon.m_data.nRewardMod;
			if (nReward > 0) {
				yield return StartCoroutine (co_add_gold_from_world (nReward, objMon.transform.position));
			}
        }
    }

    /// <summary>
    /// Pops a coin at the world position, waits one second of game time, then adds the gold. The
    /// sum is computed from m_curGameGold at that moment, so overlapping pickups each add their
    /// share.
    /// </summary>
    public IEnumerator co_add_gold_from_world(int addGold, Vector3 vStartPos, float fDelay = 0, float fSize = 42f)
    {
        yield return StartCoroutine(co_wait_for_time(fDelay));

        GameObject objGold = PrefabPool.instance().pop_unit("sprGold", "s_play", "/Prefabs/");
        vStartPos.z = 0;
        objGold.transform.localScale = new Vector3(fSize, fSize, 1);
        objGold.transform.position = vStartPos;
        objGold.SetActive(true);
        objGold.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "play1", false);

        yield return StartCoroutine(co_wait_for_time(1f));

        update_gold(m_curGameGold + addGold);
        SoundPool.instance().play_sound("gold_charged", null, 0.5f);

        PrefabPool.instance().return_to_pool("sprGold", objGold, 0.25f);

        if (null != m_iconGold)
        {
            m_iconGold.DOKill();
            // Resetting the scale before the pulse means overlapping pickups do not leave the icon
            // enlarged.
            m_iconGold.localScale = Vector3.one;
            m_iconGold.DOScale(1.25f, 0.0625f).SetLoops(2, LoopType.Yoyo);
        }
    }

    /// <summary>
    /// Counts the wave, schedules its spawns and clears any selection. The first wave also unlocks
    /// the quick slots allowed by the level and starts their regeneration. The final-wave banner is
    /// shown only in story levels.
    /// </summary>
    public void start_wave()
    {
        s_isGameStarted = true;
        m_idCurWave++;
        trigger_wave(m_idCurWave);
        m_scenePlay.clear_selected();
        if (m_idCurWave == 1)
        {
            if (m_curLevelData.disableSummon)
            {
                m_scenePlay.m_btnSlot1.GetComponent<Button>().interactable = false;
                m_scenePlay.m_btnSlot1.Find("imgLock").gameObject.SetActive(true);
            }
            else
            {
                m_scenePlay.m_btnSlot1.GetComponent<Button>().interactable = true;
                m_scenePlay.m_btnSlot1.Find("imgLock").gameObject.SetActive(false);
            }

            if (m_curLevelData.disableThunder)
            {
                m_scenePlay.m_btnSlot2.GetComponent<Button>().interactable = false;
                m_scenePlay.m_btnSlot2.Find("imgLock").gameObject.SetActive(true);
            }
            else
            {
                m_scenePlay.m_btnSlot2.GetComponent<Button>().interactable = true;
                m_scenePlay.m_btnSlot2.Find("imgLock").gameObject.SetActive(false);
            }

            if (m_curLevelData.disableHon)
            {
                m_scenePlay.m_btnSummonHon.GetComponent<Button>().interactable = false;
                m_scenePlay.m_btnSummonHon.Find("imgLock").gameObject.SetActive(true);
            }
            else
            {
                m_scenePlay.on_btn_update_hon();
                // The hon tutorial runs while "noti_hon_first" is below 3; co_hon_first moves it
                // from 0 to 2 and then to 3.
                if (PlayerPrefs.GetInt("noti_hon_first") < 3)
                {
                    StartCoroutine(co_hon_first());
                }
            }

            m_scenePlay.regen_slot1(true);
            m_scenePlay.regen_slot2();
            m_scenePlay.regen_hero_active();
            m_scenePlay.regen_hero2_active();
            m_scenePlay.regen_summon_hon();
            m_scenePlay.start_hon_cost();

            if (m_curLevelData.disableItem)
            {
                m_scenePlay.m_btnItemBook.GetComponent<Toggle>().interactable = false;
                m_scenePlay.m_btnItemBook.Find("imgLock").gameObject.SetActive(true);
            }
            else
            {
                m_scenePlay.m_btnItemBook.GetComponent<Toggle>().interactable = true;
                m_scenePlay.m_btnItemBook.Find("imgLock").gameObject.SetActive(false);

                // The item-book tutorial runs once, and only after the player has already received
                // an item.
                if (PlayerPrefs.GetInt("tuto_open_item") == 0 && PlayerPrefs.GetInt("tuto_get_item") > 0)
                {
                    StartCoroutine(co_open_item_book());
                }
            }
        }

        if(Globals.instance().m_mode == "" && m_idCurWave == m_waveCount)
        {
            StartCoroutine(co_final_wave_action());
        }
    }

    /// <summary>
    /// Pauses the game while the tutorial points at the item book, marks it as seen, and resumes 2
    /// s after the tutorial closes.
    /// </summary>
    IEnumerator co_open_item_book()
    {
        yield return new WaitForSeconds(0.5f);

        PlayerPrefs.SetInt("tuto_open_item", 1);
        PlayerPrefs.Save();
        
        pause();
        TutorialProc.instance().point2(m_scenePlay.m_spineItemBook.transform.position, TutorialProc.TUTO.PNT_OPEN_ITEMBOOK, false, false, 0);

        while (TutorialProc.instance().m_isTurorial == true)
            yield return null;
        
        yield return new WaitForSeconds(2f);
        
        resume();
    }

    /// <summary>
    /// A two-step tutorial from level 5 on. State 0 pauses and points at the first hon slot, then
    /// stores 2. State 2 waits for that tutorial to close, resumes, points at the first end button
    /// and stores 3.
    /// </summary>
    IEnumerator co_hon_first()
    {
        if (Globals.instance().m_level >= 5)
        {
            if (PlayerPrefs.GetInt("noti_hon_first", 0) == 0)
            {
                yield return new WaitForSeconds(0.5f);

                pause();
                TutorialProc.instance().point(m_scenePlay.m_honSlot[0].transform.position
                    , TutorialProc.STEP.PNT_HON_FIRST,
                    true, true, resume);
                PlayerPrefs.SetInt("noti_hon_first", 2);
                PlayerPrefs.Save();
                yield return null;
            }

            if (PlayerPrefs.GetInt("noti_hon_first", 0) == 2)
            {
                while (TutorialProc.instance().m_isTurorial == true)
                    yield return null;

                yield return new WaitForSeconds(0.5f);

                resume();
                TutorialProc.instance().point(m_listEnd[0].transform.position
                    , TutorialProc.STEP.PNT_HON_SUMMON,
                    true);
                PlayerPrefs.SetInt("noti_hon_first", 3);
                PlayerPrefs.Save();
            }
        }
    }

    /// <summary>
    /// Fades the final-wave banner in while it pulses, holds it for 3 s of game time, fades it out
    /// over 1 s, then hides it.
    /// </summary>
    IEnumerator co_final_wave_action()
    {
        yield return StartCoroutine(co_wait_for_time());

        m_finalWave.gameObject.SetActive(true);
        Helper.set_cascade_opacity(m_finalWave, 0);
        Helper.tween_cascade_opacity(m_finalWave, 1, 0.5f);
        m_finalWave.DOScale(1.2f, 0.5f).SetLoops(10, LoopType.Yoyo);

        yield return StartCoroutine(co_wait_for_time(3f));

        Helper.tween_cascade_opacity(m_finalWave, 0, 1.0f);

        yield return StartCoroutine(co_wait_for_time(1f));

        m_finalWave.DOKill();
        m_finalWave.gameObject.SetActive(false);
    }

    /// <summary>
    /// Schedules every attack of one wave. Story levels ignore ids past the last wave; other modes
    /// wrap the index, so with 40 waves, wave 41 replays index 0.
    /// </summary>
    void trigger_wave(int idWave)
    {
        m_idxCurWave = idWave - 1;
        if (m_idxCurWave < 0)
            return;
        if (Globals.instance().m_mode == "")
        {
            if (m_idxCurWave >= m_waveCount)
                return;
        }
        else
        {
            m_idxCurWave = m_idxCurWave % m_waveCount;
        }

        gameObject.SendMessage("refresh_ui");

        _StageWave wave = m_curLevelData.listWaves[m_idxCurWave];
        for (int i = 0; i < wave.listPathAttacks.Count; i++)
        {
            _StagePathAttack pa = wave.listPathAttacks[i];
            int idPath = pa.id;
            for (int j = 0; j < pa.listAttacks.Count; j++)
            {
                _StageAttack attack = pa.listAttacks[j];
                float fTimeScale = wave.fTimeScale;
                // The delay is the attack's fDelay times the wave's fTimeScale; an fDelay of 4
                // with a scale of 0.5 waits 2 s. The monster name is copied into a new string
                // before the spawn.
                Tween tw = DOVirtual.DelayedCall(attack.fDelay * fTimeScale, () =>
                {
                    start_monster(new string(attack.strMonName.ToCharArray()), idPath, attack.isLastAttackInThisWave);
                }, false).SetId(m_tagCallMon);
                // The tween is created at the current game speed. Later speed changes and freezes
                // reach it through the m_tagCallMon id.
                tw.timeScale = get_game_speed();
            }
        }
    }

    /// <summary>
    /// pathId is 1-based, so path pathId - 1 is used. Each monster picks one of three lanes (30 up,
    /// centre, or 30 down) plus per-point jitter of -20..19 in x and -15..14 in y, so a group does
    /// not walk in single file.
    /// </summary>
    void start_monster(string strMonName, int pathId, bool lastOne)
    {
        GameObject obj_mon = PrefabPool.instance().pop_unit(strMonName, "avatar", "/Monster/");
        obj_mon.transform.SetParent(m_rootBattle, false);

        Transform[] path = AMap.instance().get_path_points(pathId - 1);
        if (path == null)
            return;
        Vector3[] arrPoints = new Vector3[path.Length];
        int lane = UnityEngine.Random.Range(0, 3);
        float ext = 0f;
        if (lane == 0)
            ext = 30f;
        else if (lane == 2)
            ext = -30f;
        for (int i = 0; i < arrPoints.Length; i++)
        {
            arrPoints[i] = path[i].localPosition * 1.25f + new Vector3(UnityEngine.Random.Range(-20, 20), ext + UnityEngine.Random.Range(-15, 15));
        }

        // The last spawn of a wave starts co_wave_end, which handles the next-wave prompt or the
        // end-of-game check.
        obj_mon.GetComponent<MonProc>().start_wave(pathId, arrPoints, path, strMonName, 0.0f, 0.0f);
        if (lastOne)
        {
            StartCoroutine(co_wave_end());
        }
    }

    /// <summary>
    /// Runs 1 s of game time after a wave's last spawn. It closes the open portals and then either
    /// starts polling for the end of the game or shows the next wave's prompt.
    /// </summary>
    IEnumerator co_wave_end()
    {
        yield return StartCoroutine(co_wait_for_time(1));

        for (int i = 0; i < m_listPortal.Count; i++)
        {
            if (m_listPortal[i].activeSelf)
                m_listPortal[i].GetComponent<Animator>().SetTrigger("Close");
        }

        int nextWave = m_idxCurWave + 1;
        if (Globals.instance().m_mode == "")
        {
            if (nextWave >= m_waveCount)
            {
                InvokeRepeating("check_game_end", 1f, 1f);
                yield break;
            }
        }
        else if (Globals.instance().m_mode == "infinity")
        {
            // Once infinity mode passes its defined waves, the prompt cycles over wave indices 30
            // to 49. With 50 waves and m_idCurWave at 55, the index is 5 % 20 + 30 = 35.
            if (m_idCurWave >= m_waveCount)
            {
                nextWave = (m_idCurWave - m_waveCount) % 20 + 30;
            }
        }
        else
        {
            if (nextWave >= m_waveCount)
            {
                InvokeRepeating("check_game_end", 1f, 1f);
                yield break;
            }
        }

        yield return StartCoroutine(co_wait_for_time(1));

        _StageWave wave = m_curLevelData.listWaves[nextWave];
        m_scenePlay.show_next_wave_prog(wave, false);
    }

    /// <summary>
    /// Spawns a child monster on its parent's path and starts it near the parent's progress. The
    /// path id is 1-based, like in start_monster.
    /// </summary>
    public void summon_monster(string strMonName, MonProc _parent)
    {
        int idPath = _parent.m_idPath;
        GameObject obj_mon = PrefabPool.instance().pop_unit(strMonName, "avatar", "/Monster/");
        obj_mon.transform.SetParent(m_rootBattle, false);

        Transform[] path = AMap.instance().get_path_points(idPath - 1);
        if (path == null)
            return;

        _Fighter ftData = FighterInfoLoader.instance().get_data(strMonName);

        Vector3[] arrPoints = new Vector3[path.Length];
        for (int i = 0; i < arrPoints.Length; i++)
        {
            arrPoints[i] = path[i].localPosition * 1.25f + new Vector3(UnityEngine.Random.Range(-20, 20), UnityEngine.Random.Range(-15, 15));
        }

        // Converts the parent's walked time into the child's speed so that both match the same
        // distance. A parent that walked 10 s at speed 30, with a child base speed of 60, gives 5
        // s; the child starts at 4 s after the 1 s subtraction.
        float fWavedTime = _parent.get_waved_time() * _parent.m_curData.fSpeed / ftData.stat.fSpeed[0];
        obj_mon.GetComponent<MonProc>().start_wave(idPath, arrPoints, path, strMonName, fWavedTime - 1.0f, 0.0f, "born");
        obj_mon.GetComponent<MonProc>().update_dir();
    }

    /// <summary>
    /// Queues one more unit of the named hon monster and shows the end buttons so the player can
    /// pick where to launch them.
    /// </summary>
    public void start_hon_monster(string strMonName)
    {
        if (!m_selectedHon.ContainsKey(strMonName))
        {
            m_selectedHon[strMonName] = 0;
        }
        m_selectedHon[strMonName]++;

        show_hon_path(true);
    }

    /// <summary>
    /// Cancels the pending summon: the cost resets, the end buttons hide, each hon slot clears its
    /// selection and shows the base cost, and the queue empties.
    /// </summary>
    public void stop_hon_monster()
    {
        m_scenePlay.m_curHonCost = 0;
        show_hon_path(false);
        for (int i = 0; i < m_scenePlay.m_honSlot.Length; i++)
        {
            m_scenePlay.m_honSlot[i].on_clear_summon();
            m_scenePlay.m_honSlot[i].update_cost(m_scenePlay.m_honCost);
        }
        m_selectedHon.Clear();
    }

    /// <summary>
    /// Launches all queued hon monsters from the chosen end group. The same UI reset as
    /// stop_hon_monster happens first, and the queue is cleared afterwards.
    /// </summary>
    public void on_start_hon_monster(int endPath)
    {
        TutorialProc.instance().hide();
        m_scenePlay.m_curHonCost = 0;
        show_hon_path(false);
        for (int i = 0; i < m_scenePlay.m_honSlot.Length; i++)
        {
            m_scenePlay.m_honSlot[i].on_clear_summon();
            m_scenePlay.m_honSlot[i].update_cost(m_scenePlay.m_honCost);
        }

        List<int> pathGroup = m_listEndPath[endPath];
        if (pathGroup == null)
            return;

        SoundPool.instance().play_sound("soul_go", null);

        foreach (var selected in m_selectedHon)
        {
            string strMonName = selected.Key;
            int val = selected.Value;
            for (int i = 0; i < val; i++)
            {
                GameObject objMon = PrefabPool.instance().pop_unit(strMonName, "avatar", "/Monster/");
                objMon.transform.SetParent(m_rootBattle, false);
                // Each unit picks one of the group's paths at random: a number 0..99 modulo the
                // group size.
                int rand = UnityEngine.Random.Range(0, 100) % pathGroup.Count;
                int idPath = pathGroup[rand];
                Transform[] path = AMap.instance().get_path_points(idPath);
                if (path == null)
                    return;

                Vector3[] arrPoints = new Vector3[path.Length];
                for (int j = 0; j < arrPoints.Length; j++)
                {
                    // The points are reversed, so hon monsters walk from the path's end back to
                    // its start, with wider jitter than enemy monsters.
                    arrPoints[j] = path[arrPoints.Length - 1 - j].localPosition * 1.25f + new Vector3(UnityEngine.Random.Range(-40, 40), UnityEngine.Random.Range(-30, 30));
                }
                // m_listEndPath holds 0-based indices while MonProc path ids are 1-based, hence
                // idPath + 1.
                objMon.GetComponent<MonProc>().start_hon(idPath + 1, arrPoints, path, strMonName, 0.0f);
            }
        }

        m_selectedHon.Clear();
    }

    #region =============== Quick Slot Coroutine ============
    /// <summary>
    /// Resolves an arrow hit. A living, attackable target takes poison ticks or one melee hit, and
    /// the arrow is released after 0.125 s. Otherwise a missed arrow is drawn on the ground and the
    /// arrow is released after 3 s.
    /// </summary>
    public IEnumerator co_finalize_archer(BltArrow arrow)
    {
        yield return StartCoroutine(co_wait_for_time());

        if (null != arrow.m_target && false == arrow.m_target.is_dead() && false == arrow.m_target.m_isUnAttackable)
        {
            SoundPool.instance().play_sound(arrow.m_audioHit, arrow.transform);
            if (arrow.get_poison_duration() > 0)
            {
                yield return StartCoroutine(co_damage_with_poison(arrow));
            }
            else
            {
                // A null bullet name is replaced by an empty string before it is passed to
                // fn_melee.
                if (arrow.m_skill.bullet == null)
                    arrow.m_skill.bullet = string.Empty;
                arrow.m_parent.fn_melee(ref arrow.m_skill, arrow.m_skill.bullet);
            }
            arrow.release(0.125f);
        }
        else
        {
            show_missed_arrow_shot(instance().local_position(arrow.transform.position), true);
            arrow.release(3f);
        }
    }

    /// <summary>
    /// Drops a ground-arrow sprite at the miss point. It stays for 2 s, fades over 1.5 s and goes
    /// back to the pool after 3.75 s, so the fade ends first. Its horizontal flip is random.
    /// </summary>
    void show_missed_arrow_shot(Vector2 ptPos, bool withSound)
    {
        if (withSound)
            SoundPool.instance().play_sound("arrow_miss", null);
        string spr_name = string.Format("sprArrowGround{0}", UnityEngine.Random.Range(0, 1));
        var fx = PrefabPool.instance().pop_unit(spr_name, "prefab", "/Bullet/");
        fx.transform.localPosition = ptPos;
        var spr_rder = fx.GetComponent<SpriteRenderer>();
        spr_rder.color = Color.white;
        fx.SetActive(true);
        DG.Tweening.Sequence seq = DOTween.Sequence();
        seq.AppendInterval(2f);
        seq.Append(spr_rder.DOFade(0, 1.5f));
        PrefabPool.instance().return_to_pool(spr_name, fx, 3.75f);
        spr_rder.flipX = 0 == UnityEngine.Random.Range(0, 2);
    }

    Transform[] m_massArcherPoints;

    /// <summary>
    /// Volley arrows hit the first living listed monster within 30 units and are released at once.
    /// Only that one monster takes damage; if none is in range, the miss sprite is shown without
    /// sound.
    /// </summary>
    public IEnumerator co_finalize_mass_archer(BltArrow arrow)
    {
        yield return StartCoroutine(co_wait_for_time());

        float fDamage = arrow.get_damage();
        for (int i = 0; i < MonProc.s_listMonster.Count; i++)
        {
            if (MonProc.s_listMonster[i] == null)
                continue;

            float fDist = Vector2.Distance(MonProc.s_listMonster[i].transform.localPosition, arrow.transform.localPosition);
            if (30f > fDist)
            {
                SoundPool.instance().play_sound(arrow.m_audioHit, arrow.transform);
                MonProc.s_listMonster[i].damage(null, fDamage, KgUnit.eTowerType.eTYPE_ARCHER);
                arrow.release(0);
                yield break;
            }
        }
        show_missed_arrow_shot(instance().local_position(arrow.transform.position), false);
        arrow.release(3f);
    }

    /// <summary>
    /// The target takes one tick at once and then one every hit delay until the duration is
    /// reached. A duration of 3 with a delay of 1 gives ticks at 0, 1 and 2, so 3 ticks. It stops
    /// early if the target dies.
    /// </summary>
    IEnumerator co_damage_with_poison(BltArrow arrow)
    {
        yield return StartCoroutine(co_wait_for_time());

        if (null == arrow || null == arrow.m_target || arrow.m_target.is_dead() || arrow.m_target.m_isUnAttackable)
        {
            arrow.release(0);
            yield break;
        }
        var fx = PrefabPool.instance().pop_unit("fx_poisoning", "prefab", "/Bullet/");
        fx.transform.SetParent(arrow.m_target.transform, false);
        fx.transform.localPosition = Vector3.zero;
        fx.SetActive(true);

        float fElTime = 0;
        while (true)
        {
            arrow.m_target.damage(arrow.m_parent, arrow.get_poision_damage_per_hit(), KgUnit.eTowerType.eTYPE_ARCHER);
            if (arrow.m_target.is_dead())
                break;

            yield return StartCoroutine(co_wait_for_time(arrow.get_poison_hit_delay()));
            fElTime += arrow.get_poison_hit_delay();
            if (fElTime >= arrow.get_poison_duration())
                break;
        }
        PrefabPool.instance().return_to_pool("fx_poisoning", fx, 1f);
        arrow.release(0);
    }

    /// <summary>
    /// Area damage for a cannon bomb, centred on the bomb. A skill with no entry for its bullet
    /// does nothing.
    /// </summary>
    public void finalize_bomb(BltBomb bltBomb)
    {
        if (false == bltBomb.m_skill.funcs.ContainsKey(bltBomb.m_skill.bullet))
            return;

        _FuncParam param = bltBomb.m_skill.funcs[bltBomb.m_skill.bullet];

        float fRange = BOMB_AFFECT_RADIUS;
        if (param.param.ContainsKey("radius") && bltBomb.m_parent != null)
        {
            // The radius table is indexed by the tower level, capped at the last entry; with 3
            // entries, level 5 uses index 2.
            int level = param.param["radius"].Length - 1;
            if (level > bltBomb.m_parent.m_nLevel)
                level = bltBomb.m_parent.m_nLevel;
            fRange = float.Parse(param.param["radius"][level]);
        }

        for (int i = 0; i < MonProc.s_listMonster.Count; i++)
        {
            MonProc mon = MonProc.s_listMonster[i];
            if (mon == null)
                continue;

            float fDist = Vector2.Distance(mon.transform.localPosition, bltBomb.transform.localPosition);
            if (false == mon.is_dead() && false == mon.m_isUnAttackable && fRange > fDist)
            {
                // Damage falls off linearly with distance: a radius of 100 at a distance of 25
                // passes 0.75, and a monster at the very edge gets nearly 0.
                bltBomb.m_parent.calc_damage(ref param, mon, false, bltBomb.m_skill.growth,
                    (fRange - fDist) / fRange, bltBomb.m_skill.isCritical, KgUnit.eTowerType.eTYPE_CANNON, bltBomb.gameObject);
            }
        }
    }

    /// <summary>
    /// Like finalize_bomb but always uses BOMB_AFFECT_RADIUS. Ground-fire skills skip the crack
    /// mark, the hit sound and the screen shake.
    /// </summary>
    public void finalize_skill(GameObject objBomb)
    {
        BltSkill bomb = objBomb.GetComponent<BltSkill>();
        if (false == bomb.m_skill.funcs.ContainsKey(bomb.m_skill.bullet))
            return;

        _FuncParam param = bomb.m_skill.funcs[bomb.m_skill.bullet];
        for (int i = 0; i < MonProc.s_listMonster.Count; i++)
        {
            MonProc mon = MonProc.s_listMonster[i];
            if (mon == null)
                continue;

            float fDist = Vector2.Distance(mon.transform.localPosition, objBomb.transform.localPosition);
            if (false == mon.is_dead() && false == mon.m_isUnAttackable && BOMB_AFFECT_RADIUS > fDist)
            {
                bomb.m_parent.calc_damage(ref param, mon, false, bomb.m_skill.growth,
                    (BOMB_AFFECT_RADIUS - fDist) / BOMB_AFFECT_RADIUS, bomb.m_skill.isCritical);
            }
        }

        if (false == bomb.is_ground_fire())
        {
            var effMark = PrefabPool.instance().pop_unit("Eff_Cannon_Crack", "prefab", "/Effect/");
            effMark.transform.localPosition = objBomb.transform.localPosition;
            effMark.transform.localScale = Vector3.one;
            effMark.SetActive(true);
            PrefabPool.instance().return_to_pool("Eff_Cannon_Crack", effMark, 3f);

            SoundPool.instance().play_sound(bomb.m_audioHit, bomb.transform);

            m_scene.transform.DOShakePosition(0.3f, 1, 10);
        }
    }

    /// <summary>
    /// Trap damage uses the main target's fRx radius, indexed by the trap's level and capped at the
    /// last entry. Every monster inside gets the full factor 1, and a bomb mark is left that
    /// co_hide_mark fades later.
    /// </summary>
    public void finalize_trap(BltTrap bltTrap)
    {
        if (false == bltTrap.m_skill.funcs.ContainsKey(bltTrap.m_skill.bullet))
            return;

        _FuncParam param = bltTrap.m_skill.funcs[bltTrap.m_skill.bullet];

        int lv = bltTrap.m_skill.mainTarget.fRx.Length - 1;
        if (lv > bltTrap.m_nLevel)
            lv = bltTrap.m_nLevel;
        float fRx = bltTrap.m_skill.mainTarget.fRx[lv];

        for (int i = 0; i < MonProc.s_listMonster.Count; i++)
        {
            MonProc mon = MonProc.s_listMonster[i];
            if (mon == null)
                continue;

            float fDist = Vector2.Distance(mon.transform.localPosition, bltTrap.transform.localPosition);
            if (false == mon.is_dead() && false == mon.m_isUnAttackable && fRx > fDist)
            {
                bltTrap.m_parent.calc_damage(ref param, mon, false, bltTrap.m_skill.growth,
                    1f, bltTrap.m_skill.isCritical);
            }
        }

        var bombMark = PrefabPool.instance().pop_unit("sprBombMark", "prefab", "/Effect/");
        bombMark.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.8f);
        bombMark.transform.localPosition = bltTrap.transform.localPosition;
        bombMark.SetActive(true);
        StartCoroutine(co_hide_mark(bombMark));

        if (bltTrap.m_audioHit)
        {
            SoundPool.instance().play_sound(bltTrap.m_audioHit, bltTrap.transform);
        }
    }

    /// <summary>
    /// Same radius choice and falloff as finalize_bomb for a generic Bullet, followed by a crack
    /// mark at 0.75 scale.
    /// </summary>
    public void finalize_bullet(Bullet bltBomb)
    {
        if (false == bltBomb.m_skill.funcs.ContainsKey(bltBomb.m_skill.bullet))
            return;

        _FuncParam param = bltBomb.m_skill.funcs[bltBomb.m_skill.bullet];

        float fRange = BOMB_AFFECT_RADIUS;
        if (param.param.ContainsKey("radius") && bltBomb.m_parent != null)
        {
            int level = param.param["radius"].Length - 1;
            if (level > bltBomb.m_parent.m_nLevel)
                level = bltBomb.m_parent.m_nLevel;
            fRange = float.Parse(param.param["radius"][level]);
        }

        for (int i = 0; i < MonProc.s_listMonster.Count; i++)
        {
            MonProc mon = MonProc.s_listMonster[i];
            if (mon == null)
                continue;

            float fDist = Vector2.Distance(mon.transform.localPosition, bltBomb.transform.localPosition);
            if (false == mon.is_dead() && false == mon.m_isUnAttackable && fRange > fDist)
            {
                bltBomb.m_parent.calc_damage(ref param, mon, false, bltBomb.m_skill.growth,
                    (fRange - fDist) / fRange, bltBomb.m_skill.isCritical, KgUnit.eTowerType.eTYPE_CANNON, bltBomb.gameObject);
            }
        }

        var effMark = PrefabPool.instance().pop_unit("Eff_Cannon_Crack", "prefab", "/Effect/");
        effMark.transform.localPosition = bltBomb.transform.localPosition;
        effMark.transform.localScale = Vector3.one * 0.75f;
        effMark.SetActive(true);
        PrefabPool.instance().return_to_pool("Eff_Cannon_Crack", effMark, 3f);
    }

    /// <summary>
    /// The mark stays for 2 s of game time, fades over 1 s, and is returned to the pool after 1.25
    /// s.
    /// </summary>
    IEnumerator co_hide_mark(GameObject mark)
    {
        yield return StartCoroutine(co_wait_for_time(2.0f));

        mark.GetComponent<SpriteRenderer>().DOFade(0, 1);

        PrefabPool.instance().return_to_pool("sprBombMark", mark, 1.25f);
    }

    /// <summary>
    /// A hit on a living, attackable target applies the magic tower's melee, then any flat and
    /// percent slows for the tower's slow duration, then an explosion effect.
    /// </summary>
    public void finalize_magic(BltMagic magicBall)
    {
        if (null != magicBall.m_targetMon && false == magicBall.m_targetMon.is_dead() && false == magicBall.m_targetMon.m_isUnAttackable)
        {
            magicBall.m_parent.fn_melee(ref magicBall.m_skill, magicBall.m_skill.bullet);
            // The cast assumes that every magic ball's parent is a MagicTower.
            MagicTower parent = (MagicTower)magicBall.m_parent;
            if (parent.m_targetSpeedDuration > 0)
            {
                if (parent.m_targetSpeedA != 0)
                    magicBall.m_targetMon.StartCoroutine(magicBall.m_targetMon.co_speed_dec_a_buff(parent.m_targetSpeedA, parent.m_targetSpeedDuration));
                if (parent.m_targetSpeedP != 0)
                    magicBall.m_targetMon.StartCoroutine(magicBall.m_targetMon.co_speed_dec_p_buff(parent.m_targetSpeedP, parent.m_targetSpeedDuration));
            }

            var fx = PrefabPool.instance().pop_unit("Magic_Explosion", "prefab", "/Effect/");
            fx.transform.localPosition = magicBall.transform.localPosition;
            fx.SetActive(true);
            PrefabPool.instance().return_to_pool("Magic_Explosion", fx, 2f);
        }
        else
        {
            show_missed_magic_shot(instance().local_position(magicBall.transform.position), true);
        }
    }

    void show_missed_magic_shot(Vector2 ptPos, bool withSound)
    {

    }

    /// <summary>
    /// Boss splash on warriors with linear falloff: 100 centre damage over an area of 50 does 60 to
    /// a warrior 20 away.
    /// </summary>
    public void finalize_boss_attack(Vector2 vPos, float fCenterDamage, float fArea)
    {
        for (int i = 0; i < WarriorProc.s_listWarriors.Count; i++)
        {
            float fDist = Vector2.Distance(vPos, WarriorProc.s_listWarriors[i].transform.localPosition);
            if (false == WarriorProc.s_listWarriors[i].is_dead() && fArea > fDist)
            {
                float fDamage = fCenterDamage * ((fArea - fDist) / fArea);
                WarriorProc.s_listWarriors[i].damage(null, fDamage);
            }
        }
    }
    #endregion

    /// <summary>
    /// Places a preview tower flagged m_isSimulate and shows its range image.
    /// </summary>
    public GameObject simulate_tower(string strKey, Vector3 vTowerPos, Button btnSite, int idSite, bool isSkipBuidTime = false)
    {
        GameObject go = PrefabPool.instance().pop_unit(strKey, "tower");

        go.transform.SetParent(m_rootTouch, false);
        go.transform.position = vTowerPos;
        go.GetComponent<Agent>().m_isSimulate = true;
        go.GetComponent<Agent>().init_data(strKey, true);
        go.SetActive(true);

        go.transform.Find("imgArea").gameObject.SetActive(true);

        return go;
    }

    public GameObject build_tower(string strKey, Vector3 vTowerPos, Button btnSite, int idSite)
    {
        return build_tower(strKey, vTowerPos, Vector3.zero, btnSite, idSite, null, false);
    }

    /// <summary>
    /// Builds a tower. The type is the first two letters of the key, so "AT_3" gives "AT". The site
    /// button is disabled first so it cannot start a second build.
    /// </summary>
    public GameObject build_tower(string strKey, Vector3 vTowerPos, Vector3 vStandByPos, Button btnSite, int idSite, Agent prevTower = null, bool isSkipBuidTime = false)
    {
        btnSite.enabled = false;

        string type = strKey.Substring(0, 2);

        GameObject go = PrefabPool.instance().pop_unit(strKey, "tower");

        go.transform.SetParent(m_rootTouch, false);
        go.transform.position = vTowerPos;

        BarrackTower tower = go.GetComponent<BarrackTower>();
        // A barrack built over a previous barrack keeps the old rally point. Each living warrior's
        // target is copied, and its launcher is initialised at the old position, so the upgrade
        // keeps its soldiers.
        if (tower && null != prevTower)
        {
            tower.init(strKey, prevTower.m_vStandByPos, btnSite, idSite, isSkipBuidTime);

            BarrackTower barrack = prevTower.GetComponent<BarrackTower>();

            for (int i = 0; i < barrack.m_warriors.Length; i++)
            {
                if (barrack.m_warriors[i] && false == barrack.m_warriors[i].is_dead())
                {
                    tower.m_assignedTargets[i] = barrack.m_assignedTargets[i];
                    tower.m_barrackLaunchers[i].m_isSetWarrior = true;
                    tower.m_barrackLaunchers[i].init(tower.m_data.nGrade,
                        tower.apply_random_offset(barrack.m_vStandByPos, i),
                        tower.m_unitInfo.arrSkills[0].fCoolTime, tower, i, barrack);
                }
            }
        }
        else if (type == "AT")
        {
            go.GetComponent<ArcherTower>().init(strKey, vStandByPos, btnSite, idSite, isSkipBuidTime);
        }
        else if (type == "CT")
        {
            // Cannon grades 1 and 2 use CannonTower; higher grades use CannonTower1.
            if (strKey == "CT_1" || strKey == "CT_2")
                go.GetComponent<CannonTower>().init(strKey, vStandByPos, btnSite, idSite, isSkipBuidTime);
            else
                go.GetComponent<CannonTower1>().init(strKey, vStandByPos, btnSite, idSite, isSkipBuidTime);
        }
        else if (type == "BT")
        {
            go.GetComponent<BarrackTower>().init(strKey, vStandByPos, btnSite, idSite, isSkipBuidTime);
        }
        else if (type == "MT")
        {
            go.GetComponent<MagicTower>().init(strKey, vStandByPos, btnSite, idSite, isSkipBuidTime);
        }
        if (false == isSkipBuidTime)
        {
            SoundPool.instance().play_sound("tower4_shoot_2", null);
        }

        Helper.alloc_callback(go, m_scenePlay.menu_callback);

        // During the level-1 build tutorial, the call-wave hint is checked 1 s after the build.
        if (Globals.instance().m_level == 1
            && TutorialProc.instance().getCurStep() == TutorialProc.STEP.BUILD_TOWER)
        {
            DOVirtual.DelayedCall(1f, cb_callwaveTutorail);
        }

        return go;
    }

    /// <summary>
    /// The hint is shown only if nothing started in the meantime: still before wave 1, with no
    /// monsters, and the tutorial still at the build step.
    /// </summary>
    void cb_callwaveTutorail()
    {
        if (Globals.instance().m_level == 1
            && m_idCurWave == 0
            && MonProc.s_listMonster.Count == 0
            && TutorialProc.instance().getCurStep() == TutorialProc.STEP.BUILD_TOWER)
        {
            TutorialProc.instance().point(m_listStart[0].transform.position
                , TutorialProc.STEP.PNT_CALL_WAVE, false, true, null, false);
        }
    }

    /// <summary>
    /// Polled once a second after the last wave. It ends the game only when no monsters remain and
    /// every wave has started. Infinity mode never finishes here.
    /// </summary>
    void check_game_end()
    {
        if (s_isGameOver)
            return;

        if (MonProc.s_listMonster.Count == 0)
        {
            if (Globals.instance().m_mode == "")
            {
                if (m_idCurWave >= m_waveCount)
                {
                    CancelInvoke("check_game_end");
                    StartCoroutine(co_finalize_game_play());
                }
            }
            else if (Globals.instance().m_mode != "infinity")
            {
                if (m_idCurWave >= m_waveCount)
                {
                    CancelInvoke("check_game_end");
                    StartCoroutine(co_finalize_game_chapter());
                }
            }
        }
    }

    /// <summary>
    /// Scores a story-level win and grants its rewards. First-clear rewards replace the default
    /// ones, then the achievements and any mercenary unlock follow. The win popup waits until the
    /// mercenary or pause popups close.
    /// </summary>
    IEnumerator co_finalize_game_play()
    {
        s_isGameOver = true;

        m_prevClearStar = Globals.instance().get_clear_state_star(Globals.instance().m_level);

        // Stars come from the lives left: at least star3 gives 3 stars and rate 1, at least star2
        // gives 2 and 0.7, anything else 1 and 0.5. Challenge, Hard and Hell override this with 4,
        // 5 or 6 stars and rate 1.
        m_cntClearStar = 1;
        m_rewardRate = 0.5f;
        if (m_curGameLife >= m_curLevelData.star3)
        {
            m_cntClearStar = 3;
            m_rewardRate = 1;
        }
        else if (m_curGameLife >= m_curLevelData.star2)
        {
            m_cntClearStar = 2;
            m_rewardRate = 0.7f;
        }

        if (Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Challenge)
        {
            m_cntClearStar = 4;
            m_rewardRate = 1f;
        }
        else if (Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Hard)
        {
            m_cntClearStar = 5;
            m_rewardRate = 1f;
        }
        else if (Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Hell)
        {
            m_cntClearStar = 6;
            m_rewardRate = 1f;
        }

        Globals.instance().m_isWinBattle = true;
        Globals.instance().save_star(m_cntClearStar);

        // A first clear is a level with no stars, or a level whose stored stars equal the previous
        // difficulty's value (for example 3 on Challenge). Only a first clear pays firstReward.
        if (m_prevClearStar == 0
            || (Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Challenge && m_prevClearStar == 3)
            || (Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Hard && m_prevClearStar == 4)
            || (Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Hell && m_prevClearStar == 5))
        {
            m_firstRewards = m_curLevelData.firstReward.get_reward();
            m_defaultRewards = null;
            DataManager.instance().m_userData.add_item(m_firstRewards);
        }
        else
        {
            m_firstRewards = null;
            m_defaultRewards = m_curLevelData.defaultReward.get_reward();
            DataManager.instance().m_userData.add_item(m_defaultRewards);
        }
        // Random rewards are always given, scaled by m_rewardRate.
        m_randomRewards = m_curLevelData.randomReward.get_reward();
        DataManager.instance().m_userData.add_item(m_randomRewards, m_rewardRate);
        DataManager.instance().save_etc();

        if (Globals.instance().musicOn)
            Camera.main.GetComponent<AudioSource>().Stop();

        // Clearing level 10, 20 or 30 sets a mercenary to unlock (2, 3 or 4). Milestone levels are
        // reported once each, tracked by an "achieved_level_N" PlayerPrefs flag.
        int merIndex = 0;
        if (Globals.instance().m_level == 1)
        {
            if (PlayerPrefs.GetInt("achieved_level_1") == 0)
            {
                PlayerPrefs.SetInt("achieved_level_1", 1);
                FacebookManager.instance().ReportAchievedLevel(Globals.instance().get_difficulty_string(), Globals.instance().m_level);
            }
        }
        else if (Globals.instance().m_level == 5)
        {
            if (PlayerPrefs.GetInt("achieved_level_5") == 0)
            {
                PlayerPrefs.SetInt("achieved_level_5", 1);
                FacebookManager.instance().ReportAchievedLevel(Globals.instance().get_difficulty_string(), Globals.instance().m_level);
            }
        }
        else if (Globals.instance().m_level == 10)
        {
            merIndex = 2;
            if (GpgsCloud.instance().Authenticated)
                Social.ReportProgress("ACHIEVEMENT_ID_LEVEL_10", 100, null);
            if (PlayerPrefs.GetInt("achieved_level_10") == 0)
            {
                PlayerPrefs.SetInt("achieved_level_10", 1);
                FacebookManager.instance().ReportAchievedLevel(Globals.instance().get_difficulty_string(), Globals.instance().m_level);
            }
        }
        else if (Globals.instance().m_level == 15)
        {
            if (PlayerPrefs.GetInt("achieved_level_15") == 0)
            {
                PlayerPrefs.SetInt("achieved_level_15", 1);
                FacebookManager.instance().ReportAchievedLevel(Globals.instance().get_difficulty_string(), Globals.instance().m_level);
            }
        }
        else if (Globals.instance().m_level == 20)
        {
            merIndex = 3;
            if (GpgsCloud.instance().Authenticated)
                Social.ReportProgress("ACHIEVEMENT_ID_LEVEL_20", 100, null);
            if (PlayerPrefs.GetInt("achieved_level_20") == 0)
            {
                PlayerPrefs.SetInt("achieved_level_20", 1);
                FacebookManager.instance().ReportAchievedLevel(Globals.instance().get_difficulty_string(), Globals.instance().m_level);
            }
        }
        else if (Globals.instance().m_level == 25)
        {
            if (PlayerPrefs.GetInt("achieved_level_25") == 0)
            {
                PlayerPrefs.SetInt("achieved_level_25", 1);
                FacebookManager.instance().ReportAchievedLevel(Globals.instance().get_difficulty_string(), Globals.instance().m_level);
            }
        }
        else if (Globals.instance().m_level == 30)
        {
            merIndex = 4;
            if (GpgsCloud.instance().Authenticated)
                Social.ReportProgress("ACHIEVEMENT_ID_LEVEL_30", 100, null);
            if (PlayerPrefs.GetInt("achieved_level_30") == 0)
            {
                PlayerPrefs.SetInt("achieved_level_30", 1);
                FacebookManager.instance().ReportAchievedLevel(Globals.instance().get_difficulty_string(), Globals.instance().m_level);
            }
        }
        else if (Globals.instance().m_level == 40)
        {
            if (GpgsCloud.instance().Authenticated)
                Social.ReportProgress("ACHIEVEMENT_ID_LEVEL_40", 100, null);
            if (PlayerPrefs.GetInt("achieved_level_40") == 0)
            {
                PlayerPrefs.SetInt("achieved_level_40", 1);
                FacebookManager.instance().ReportAchievedLevel(Globals.instance().get_difficulty_string(), Globals.instance().m_level);
            }
        }
        else if (Globals.instance().m_level == 50)
        {
            if (GpgsCloud.instance().Authenticated)
                Social.ReportProgress("ACHIEVEMENT_ID_LEVEL_50", 100, null);
            if (PlayerPrefs.GetInt("achieved_level_50") == 0)
            {
                PlayerPrefs.SetInt("achieved_level_50", 1);
                FacebookManager.instance().ReportAchievedLevel(Globals.instance().get_difficulty_string(), Globals.instance().m_level);
            }
        }

        if (Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Challenge
            && Globals.instance().cleared_all_challenge() == true)
        {
            if (GpgsCloud.instance().Authenticated)
                Social.ReportProgress("ACHIEVEMENT_ID_ALL_CHALLENGE", 100, (bool success) => { });
        }
        else if (Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Hard
            && Globals.instance().cleared_all_hard() == true)
        {
            if (GpgsCloud.instance().Authenticated)
                Social.ReportProgress("ACHIEVEMENT_ID_ALL_HARD", 100, (bool success) => { });
        }

        if (merIndex > 0)
        {
            UnitUserData data = DataManager.instance().get_unit_user_data(merIndex, "Mercenary", false);
            // The mercenary is granted only if the player lacks it or holds it at grade 0. The
            // unlock popup is told which mercenary it shows.
            if (null == data || data.gLv == 0)
            {
                DataManager.instance().m_userData.add_unit(new UnitUserData(merIndex, "Mercenary", 0, 1));
                DataManager.instance().save_etc();

                if (PlayerPrefs.GetInt("tuto_get_mercenary") == 0)
                {
                    PlayerPrefs.SetInt("tuto_get_mercenary", 1);
                    PlayerPrefs.SetInt("tuto_change_mercenary", 1);
                    PlayerPrefs.Save();
                }

                Transform popMerc = m_scenePlay.show_popup("popupNewMercenary", true);
                if (popMerc != null)
                {
                    PopupNewMercenary newMercenary = popMerc.GetComponent<PopupNewMercenary>();
                    newMercenary.set_key(merIndex);
                }
            }
        }

        record_wave_win();

        while (PopupManager.instance().curPopup != null
            && (PopupManager.instance().curPopup.name == "popupNewMercenary"
            || PopupManager.instance().curPopup.name == "popupPause"))
        {
            yield return null;
        }

        m_scenePlay.show_popup("popupWin", true, false);
    }

    /// <summary>
    /// Ends a chapter mode: default rewards at rate 1, random ones at m_rewardRate, then the win
    /// popup flagged as a chapter result, with the wave and score recorded after it.
    /// </summary>
    IEnumerator co_finalize_game_chapter()
    {
        s_isGameOver = true;
        Globals.instance().m_isWinBattle = true;

        m_firstRewards = null;
        m_defaultRewards = m_curLevelData.defaultReward.get_reward();
        DataManager.instance().m_userData.add_item(m_defaultRewards, 1);
        m_randomRewards = m_curLevelData.randomReward.get_reward();
        DataManager.instance().m_userData.add_item(m_randomRewards, m_rewardRate);
        DataManager.instance().save_etc();

        if (Globals.instance().musicOn)
            Camera.main.GetComponent<AudioSource>().Stop();

        while (PopupManager.instance().curPopup != null
            && (PopupManager.instance().curPopup.name == "popupNewMercenary"
            || PopupManager.instance().curPopup.name == "popupPause"))
        {
            yield return null;
        }

        m_scenePlay.show_popup("popupWin", true, false, true, (tr) =>
        {
            PopupWin win = tr.GetComponent<PopupWin>();
            win.m_isChapter = true;
        });

        record_wave_win();
    }

    void show_hon_path(bool _show)
    {
        for (int i = 0; i < m_listEnd.Count; i++)
        {
            m_listEnd[i].gameObject.SetActive(_show);
        }
    }

    /// <summary>
    /// The item buttons below toggle: pressing one enters its touch mode when idle, and pressing
    /// any while a mode is active cancels that mode.
    /// </summary>
    public void on_btn_add_gold_item()
    {
        if (get_touch_mode() == E_WAIT_TOUCH.EWAIT_NONE)
            set_touch_mode(E_WAIT_TOUCH.EWAIT_ADD_GOLD);
        else
            on_touch_cancel();
    }

    public void on_btn_add_gold_item_cancel()
    {
        on_touch_cancel();
    }

    public void on_btn_add_life_item()
    {
        if (get_touch_mode() == E_WAIT_TOUCH.EWAIT_NONE)
            set_touch_mode(E_WAIT_TOUCH.EWAIT_ADD_LIFE);
        else
            on_touch_cancel();
    }

    public void on_btn_add_gold_life_cancel()
    {
        on_touch_cancel();
    }

    public void on_btn_freeze_all()
    {
        if (get_touch_mode() == E_WAIT_TOUCH.EWAIT_NONE)
            set_touch_mode(E_WAIT_TOUCH.EWAIT_FREEZE);
        else
            on_touch_cancel();
    }

    public void on_btn_freeze_cancel()
    {
        on_touch_cancel();
    }

    public void on_btn_small_bomb_item()
    {
        if (get_touch_mode() == E_WAIT_TOUCH.EWAIT_NONE)
            set_touch_mode(E_WAIT_TOUCH.EWAIT_SMALL_BOMB);
        else
            on_touch_cancel();
    }

    public void on_btn_small_bomb_cancel()
    {
        on_touch_cancel();
    }

    public void on_btn_big_bomb_item()
    {
        if (get_touch_mode() == E_WAIT_TOUCH.EWAIT_NONE)
            set_touch_mode(E_WAIT_TOUCH.EWAIT_BIG_BOMB);
        else
            on_touch_cancel();
    }

    public void on_btn_big_bomb_cancel()
    {
        on_touch_cancel();
    }

    public void on_btn_super_bomb_item()
    {
        if (get_touch_mode() == E_WAIT_TOUCH.EWAIT_NONE)
            set_touch_mode(E_WAIT_TOUCH.EWAIT_SUPER_BOMB);
        else
            on_touch_cancel();
    }

    public void on_btn_super_bomb_cancel()
    {
        on_touch_cancel();
    }

    public void on_btn_mega_bomb_item()
    {
        if (get_touch_mode() == E_WAIT_TOUCH.EWAIT_NONE)
            set_touch_mode(E_WAIT_TOUCH.EWAIT_MEGA_BOMB);
        else
            on_touch_cancel();
    }

    public void on_btn_mega_bomb_cancel()
    {
        on_touch_cancel();
    }

    /// <summary>
    /// The pending tap action. NONE means a tap has no special effect; the other values make
    /// onTouchEnded use the next tap as a target.
    /// </summary>
    public enum E_WAIT_TOUCH
    {
        EWAIT_NONE = 0,
        EWAIT_SUMMON_MERCENARY = 1,
        EWAIT_THUNDERBOLT = 2,
        EWAIT_RESET_BARRACK_POS = 3,
        EWAIT_HERO_MOVE = 4,
        EWAIT_HERO_ACTIVE = 5,
        EWAIT_HERO2_MOVE = 6,
        EWAIT_HERO2_ACTIVE = 7,
        EWAIT_ADD_GOLD = 8,
        EWAIT_ADD_LIFE = 9,
        EWAIT_FREEZE = 10,
        EWAIT_BIG_BOMB = 11,
        EWAIT_SUPER_BOMB = 12,
        EWAIT_MEGA_BOMB = 13,
        EWAIT_SMALL_BOMB = 14,

        NUM,
    }

    /// <summary>
    /// s_continueCount is reset to 0 in Start.
    /// </summary>
    [HideInInspector] static public ObscuredInt s_continueFee = 300;
    [HideInInspector] static public ObscuredInt s_continueCount = 0;

    E_WAIT_TOUCH m_touchMode = E_WAIT_TOUCH.EWAIT_NONE;
    public E_WAIT_TOUCH get_touch_mode()
    {
        return m_touchMode;
    }
    /// <summary>
    /// Any mode other than NONE disables the tower sites, so a targeting tap cannot also open a
    /// site.
    /// </summary>
    public void set_touch_mode(E_WAIT_TOUCH mode)
    {
        m_touchMode = mode;
        switch (mode)
        {
            default:
                enable_ui_touch_for_skill(false);
                break;
            case E_WAIT_TOUCH.EWAIT_NONE:
                enable_ui_touch_for_skill(true);
                break;
        }
    }
    UnityEngine.UI.Button[] m_arrBtnSites;
    public void enable_ui_touch_for_skill(bool bEnable)
    {
        // The site buttons exist only after co_init_step2_stage, so earlier calls do nothing.
        if (m_arrBtnSites == null)
            return;
        for (int i = 0; i < m_arrBtnSites.Length; i++)
        {
            m_arrBtnSites[i].interactable = bEnable;
        }
    }

    /// <summary>
    /// Undoes the active mode through ScenePlay, or the selected barrack's cancel, before returning
    /// to NONE. Item modes clear m_isItemWorking and send finish_use_item.
    /// </summary>
    public void on_touch_cancel()
    {
        switch (m_touchMode)
        {
            case E_WAIT_TOUCH.EWAIT_SUMMON_MERCENARY:
                m_scenePlay.on_socket1_x();
                break;
            case E_WAIT_TOUCH.EWAIT_THUNDERBOLT:
                m_scenePlay.on_socket2_x();
                break;
            case E_WAIT_TOUCH.EWAIT_RESET_BARRACK_POS:
                if (m_curTower)
                {
                    var tower = m_curTower.GetComponent<BarrackTower>();
                    if (tower)
                    {
                        tower.on_cancel_reset_stand_by_pos();
                    }
                }
                break;
            case E_WAIT_TOUCH.EWAIT_HERO_MOVE:
                m_scenePlay.on_hero_move_cancel();
                break;
            case E_WAIT_TOUCH.EWAIT_HERO_ACTIVE:
                m_scenePlay.on_hero_active_cancel();
                break;
            case E_WAIT_TOUCH.EWAIT_HERO2_MOVE:
                m_scenePlay.on_hero2_move_cancel();
                break;
            case E_WAIT_TOUCH.EWAIT_HERO2_ACTIVE:
                m_scenePlay.on_hero2_active_cancel();
                break;

            case E_WAIT_TOUCH.EWAIT_ADD_GOLD:
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                break;
            case E_WAIT_TOUCH.EWAIT_ADD_LIFE:
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                break;
            case E_WAIT_TOUCH.EWAIT_FREEZE:
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                break;
            case E_WAIT_TOUCH.EWAIT_SMALL_BOMB:
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                break;
            case E_WAIT_TOUCH.EWAIT_BIG_BOMB:
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                break;
            case E_WAIT_TOUCH.EWAIT_SUPER_BOMB:
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                break;
            case E_WAIT_TOUCH.EWAIT_MEGA_BOMB:
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                break;
            default:
                break;
        }

        set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
    }

    public void onTouchBegan(Vector2 vClicked)
    {
    }

    /// <summary>
    /// Handles a tap for the current touch mode. A click effect is shown in every mode; nothing
    /// happens once the game is over.
    /// </summary>
    public void onTouchEnded(Vector2 vClicked)
    {
        if (s_isGameOver)
            return;

        // Targets use battle-local coordinates. The hero-move site test and the gold coin use the
        // raw world position instead.
        Vector2 vClickedNew = local_position(vClicked);
        var eff = PrefabPool.instance().pop_unit("EFF_Click", "prefab", "/Effect/");
        eff.transform.localPosition = vClickedNew;
        eff.SetActive(true);
        PrefabPool.instance().return_to_pool("EFF_Click", eff, 1f);

        switch (m_touchMode)
        {
            case E_WAIT_TOUCH.EWAIT_SUMMON_MERCENARY:
                Image img = m_scenePlay.m_btnSlot1.Find("imgProg").GetComponent<Image>();
                // A slot whose cooldown bar is still filling ignores the tap and keeps the mode,
                // so the player can tap again once it is ready.
                if (img.fillAmount > Mathf.Epsilon)
                    break;
                TutorialProc.instance().hide();
                StartCoroutine(co_summon_mercenary(vClickedNew));
                m_scenePlay.regen_slot1(false);
                set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                break;
            case E_WAIT_TOUCH.EWAIT_THUNDERBOLT:
                Image img_thunder = m_scenePlay.m_btnSlot2.Find("imgProg").GetComponent<Image>();
                if (img_thunder.fillAmount > Mathf.Epsilon)
                    break;
                TutorialProc.instance().hide();
                StartCoroutine(co_fire_thunderbolt(vClickedNew));
                m_scenePlay.regen_slot2();
                set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                break;
            case E_WAIT_TOUCH.EWAIT_RESET_BARRACK_POS:
                if (m_curTower && m_curTower.GetComponent<BarrackTower>().reset_stand_by_pos(vClickedNew))
                {
                    SoundPool.instance().play_sound("ingame_tower_1", null);
                    set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                }
                else
                {
                    SoundPool.instance().play_sound("error", null);
                }
                break;
            case E_WAIT_TOUCH.EWAIT_HERO_MOVE:
                if (m_curHero == null)
                {
                    set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                    break;
                }
                HeroProc heroMove = m_curHero.GetComponent<HeroProc>();
                if (heroMove.is_dead())
                {
                    m_scenePlay.on_hero_move_cancel();
                    set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                    break;
                }
                // A hero may not stand on a tower site. The tap's world position minus each
                // button's position is tested against the button's rect. A hit plays a sound and
                // returns, which keeps the move mode active.
                Vector3 vPos = vClicked;
                for (int i = 0; i < m_arrBtnSites.Length; i++)
                {
                    UnityEngine.Rect rt = m_arrBtnSites[i].GetComponent<RectTransform>().rect;
                    if (rt.Contains(vPos - m_arrBtnSites[i].transform.position))
                    {
                        SoundPool.instance().play_sound("arrow_miss", null);
                        return;
                    }
                }
                heroMove.move_to_stand_by_pos(vClickedNew);
                SoundPool.instance().play_sound("ingame_tower_1", null);
                m_scenePlay.on_hero_move_cancel();
                set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                break;
            case E_WAIT_TOUCH.EWAIT_HERO_ACTIVE:
                if (m_curHero == null)
                {
                    set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                    break;
                }
                HeroProc heroActive = m_curHero.GetComponent<HeroProc>();
                if (heroActive.is_dead())
                {
                    m_scenePlay.on_btn_hero_active_cancel();
                    set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                    break;
                }
                // The skill regenerates only if active_skill accepted the target; a rejected
                // target plays the error sound and cancels the mode.
                if (heroActive.active_skill(vClickedNew))
                {
                    SoundPool.instance().play_sound("arrow_miss", null);
                    m_scenePlay.regen_hero_active();
                }
                else
                {
                    SoundPool.instance().play_sound("error", null);
                    m_scenePlay.on_btn_hero_active_cancel();
                }
                set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                break;
            case E_WAIT_TOUCH.EWAIT_HERO2_MOVE:
                if (m_curHero2 == null)
                {
                    set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                    break;
                }
                HeroProc hero2Move = m_curHero2.GetComponent<HeroProc>();
                if (hero2Move.is_dead())
                {
                    m_scenePlay.on_btn_hero2_move_cancel();
                    set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                    break;
                }
                Vector3 vPosHero2 = vClicked;
                for (int i = 0; i < m_arrBtnSites.Length; i++)
                {
                    UnityEngine.Rect rt = m_arrBtnSites[i].GetComponent<RectTransform>().rect;
                    if (rt.Contains(vPosHero2 - m_arrBtnSites[i].transform.position))
                    {
                        SoundPool.instance().play_sound("arrow_miss", null);
                        return;
                    }
                }
                hero2Move.move_to_stand_by_pos(vClickedNew);
                SoundPool.instance().play_sound("ingame_tower_1", null);
                m_scenePlay.on_btn_hero2_move_cancel();
                set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                break;
            case E_WAIT_TOUCH.EWAIT_HERO2_ACTIVE:
                if (m_curHero2 == null)
                {
                    set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                    break;
                }
                HeroProc hero2Active = m_curHero2.GetComponent<HeroProc>();
                if (hero2Active.is_dead())
                {
                    m_scenePlay.on_btn_hero2_active_cancel();
                    set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                    break;
                }
                if (hero2Active.active_skill(vClickedNew))
                {
                    SoundPool.instance().play_sound("arrow_miss", null);
                    m_scenePlay.regen_hero2_active();
                }
                else
                {
                    SoundPool.instance().play_sound("error", null);
                    m_scenePlay.on_btn_hero2_active_cancel();
                }
                set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                break;

            case E_WAIT_TOUCH.EWAIT_ADD_GOLD:
                {
                    // Item 1's fValue is the gold amount. A floating "+N" label rises 90 units
                    // over 2 s, and the gold itself arrives through the coin animation at size 70.
                    _ItemInfo itemGold = ItemInfoLoader.instance().find_item_by_id(1, "InGame");

                    var objMessage = PrefabPool.instance().pop_unit("Text_Gold", "s_play", "/Prefabs/");
                    objMessage.transform.DOKill();
                    objMessage.transform.localPosition = vClickedNew;
                    objMessage.GetComponent<Text>().text = "+" + itemGold.fValue;
                    objMessage.GetComponent<Text>().color = Color.green;
                    objMessage.SetActive(true);
                    objMessage.transform.DOLocalMoveY(vClickedNew.y + 90, 2f);
                    PrefabPool.instance().return_to_pool("Text_Gold", objMessage, 2f);

                    StartCoroutine(co_add_gold_from_world((int)itemGold.fValue, vClicked, 0f, 70f));
                    // Every item is spent by removing one from the save, saving, counting it for
                    // this battle, reporting the remaining count and closing the slot.
                    int cntLeft = DataManager.instance().m_userData.delete_item(1, "InGame");
                    DataManager.instance().save_etc_data1(true);
                    ++m_usedItem1;
                    m_isItemWorking = false;
                    gameObject.SendMessage("finish_use_item");
                    m_scenePlay.check_close_slot();
                    set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);

                    FacebookManager.instance().ReportUsedItem("InGame_1", cntLeft, Globals.instance().get_difficulty_string(), Globals.instance().m_level, m_idCurWave);
                    break;
                }
            case E_WAIT_TOUCH.EWAIT_ADD_LIFE:
                {
                    _ItemInfo itemLife = ItemInfoLoader.instance().find_item_by_id(2, "InGame");

                    int addLife = (int)itemLife.fValue;
                    var objMessage = PrefabPool.instance().pop_unit("Text_Gold", "s_play", "/Prefabs/");
                    objMessage.transform.DOKill();
                    objMessage.transform.localPosition = vClickedNew;
                    objMessage.GetComponent<Text>().text = "+" + addLife;
                    objMessage.GetComponent<Text>().color = Color.red;
                    objMessage.SetActive(true);
                    objMessage.transform.DOLocalMoveY(vClickedNew.y + 90, 2f);
                    PrefabPool.instance().return_to_pool("Text_Gold", objMessage, 2f);

                    StartCoroutine(m_scenePlay.co_add_life_with_item(addLife));

                    SoundPool.instance().play_sound("gold_charged", null);

                    int cntLeft = DataManager.instance().m_userData.delete_item(2, "InGame");
                    DataManager.instance().save_etc_data1(true);
                    ++m_usedItem2;
                    m_isItemWorking = false;
                    gameObject.SendMessage("finish_use_item");
                    m_scenePlay.check_close_slot();
                    set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);

                    FacebookManager.instance().ReportUsedItem("InGame_2", cntLeft, Globals.instance().get_difficulty_string(), Globals.instance().m_level, m_idCurWave);
                    break;
                }
            // Item 3's fValue is the freeze length. The end timer is tagged m_tagMenu, so it keeps
            // running at game speed while the spawn timers are frozen.
            case E_WAIT_TOUCH.EWAIT_FREEZE:
                {
                    m_isItemWorking = false;

                    int cntLeft = DataManager.instance().m_userData.delete_item(3, "InGame");
                    DataManager.instance().save_etc_data1(true);
                    ++m_usedItem3;
                    gameObject.SendMessage("finish_use_item");
                    freeze(true);

                    _ItemInfo itemFreeze = ItemInfoLoader.instance().find_item_by_id(3, "InGame");
                    float fFreezeTime = itemFreeze.fValue;
                    Tween tween = DOVirtual.DelayedCall(fFreezeTime, () =>
                    {
                        cb_finish_freeze();
                    }, false).SetId(m_tagMenu);
                    tween.timeScale = get_game_speed();
                    m_scenePlay.check_close_slot();
                    set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);

                    FacebookManager.instance().ReportUsedItem("InGame_3", cntLeft, Globals.instance().get_difficulty_string(), Globals.instance().m_level, m_idCurWave);
                }
                break;
            case E_WAIT_TOUCH.EWAIT_SMALL_BOMB:
                {
                    // The small bomb reuses the big-bomb routine with item id 7, which selects its
                    // own stats and sprite.
                    StartCoroutine(co_fire_big_bomb(7, vClickedNew));

                    int cntLeft = DataManager.instance().m_userData.delete_item(7, "InGame");
                    DataManager.instance().save_etc_data1(true);
                    ++m_usedItem7;
                    m_isItemWorking = false;
                    gameObject.SendMessage("finish_use_item");
                    m_scenePlay.check_close_slot();
                    set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);

                    FacebookManager.instance().ReportUsedItem("InGame_7", cntLeft, Globals.instance().get_difficulty_string(), Globals.instance().m_level, m_idCurWave);
                }
                break;
            case E_WAIT_TOUCH.EWAIT_BIG_BOMB:
                {
                    StartCoroutine(co_fire_big_bomb(4, vClickedNew));

                    int cntLeft = DataManager.instance().m_userData.delete_item(4, "InGame");
                    DataManager.instance().save_etc_data1(true);
                    ++m_usedItem4;
                    m_isItemWorking = false;
                    gameObject.SendMessage("finish_use_item");
                    m_scenePlay.check_close_slot();
                    set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);

                    FacebookManager.instance().ReportUsedItem("InGame_4", cntLeft, Globals.instance().get_difficulty_string(), Globals.instance().m_level, m_idCurWave);
                }
                break;
            case E_WAIT_TOUCH.EWAIT_SUPER_BOMB:
                {
                    StartCoroutine(co_fire_super_bomb(5, vClickedNew));

                    int cntLeft = DataManager.instance().m_userData.delete_item(5, "InGame");
                    DataManager.instance().save_etc_data1(true);
                    ++m_usedItem5;
                    m_isItemWorking = false;
                    gameObject.SendMessage("finish_use_item");
                    m_scenePlay.check_close_slot();
                    set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);

                    FacebookManager.instance().ReportUsedItem("InGame_5", cntLeft, Globals.instance().get_difficulty_string(), Globals.instance().m_level, m_idCurWave);
                }
                break;
            case E_WAIT_TOUCH.EWAIT_MEGA_BOMB:
                {
                    // The mega bomb needs no target: co_fire_mega_bomb hits every valid monster.
                    StartCoroutine(co_fire_mega_bomb(6));

                    int cntLeft = DataManager.instance().m_userData.delete_item(6, "InGame");
                    DataManager.instance().save_etc_data1(true);
                    ++m_usedItem6;
                    m_isItemWorking = false;
                    gameObject.SendMessage("finish_use_item");
                    m_scenePlay.check_close_slot();
                    set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);

                    FacebookManager.instance().ReportUsedItem("InGame_6", cntLeft, Globals.instance().get_difficulty_string(), Globals.instance().m_level, m_idCurWave);
                }
                break;
            // With no mode, a tap closes an open tooltip popup, or hides the tutorial if no popup
            // is open.
            default:
                if (PopupManager.instance().curPopup)
                {
                    PopupTooltip popup = PopupManager.instance().curPopup.GetComponent<PopupTooltip>();
                    if (popup)
                        popup.on_btn_close();
                }
                else
                {
                    TutorialProc.instance().hide();
                }
                break;
        }
    }

    /// <summary>
    /// Flies the summon effect from the opposite side of the screen to the tap point, then spawns
    /// 1, 2 or 3 mercenaries there, depending on the mercenary's "summon_count".
    /// </summary>
    IEnumerator co_summon_mercenary(Vector2 vSummonPos)
    {
        yield return StartCoroutine(co_wait_for_time());

        var effSummon = PrefabPool.instance().pop_unit("EFF_SummonMercenary", "avatar", "/Warrior/");
        effSummon.transform.SetParent(m_rootBattle, false);
        effSummon.transform.localPosition = vSummonPos;
        effSummon.SetActive(true);
        var spine = effSummon.GetComponent<SkeletonAnimation>();
        spine.state.SetAnimation(0, "enter", true);
        var mesh = effSummon.GetComponent<MeshRenderer>();
        mesh.sortingLayerName = "Bullet";

        SoundPool.instance().play_sound("ingame_battle_1", null);

        effSummon.transform.DOKill();
        float fFlyTime = 1f;

        // The effect comes from the left when the target is right of the world x origin, and from
        // the right otherwise.
        var vFrom = 0 < world_position(vSummonPos).x ? local_position(new Vector3(-650f, -100f)) : local_position(new Vector3(650f, -100f));

        float fMid = 0.5f;
        float fHeight = 30;
        // The arc's middle point is raised by 30 plus 30% of the flight distance and capped at y
        // 290. A flight of 600 units lifts it by 210.
        float fDistOffset = 0.3f * Vector2.Distance(vFrom, vSummonPos);

        Vector3[] arrPoints = new Vector3[3];
        arrPoints[0] = vFrom;
        arrPoints[2] = vSummonPos;
        arrPoints[1] = Vector3.Lerp(arrPoints[0], arrPoints[2], fMid);
        arrPoints[1] = new Vector3(arrPoints[1].x, arrPoints[1].y + fHeight + fDistOffset);
        float limit = 290f;
        if (arrPoints[1].y > limit)
            arrPoints[1].y = limit;

        effSummon.transform.localScale = new Vector3(100f, 100f);
        // The speed is fixed when the tweens are created, so the scale and path tweens last 1 s of
        // game time, like the co_wait_for_time that follows.
        Tween tweenS = effSummon.transform.DOScale(new Vector3(40f, 40f), fFlyTime).SetEase(Ease.Linear);
        tweenS.timeScale = get_game_speed();

        effSummon.transform.localPosition = arrPoints[0];
        Tween tweenL = effSummon.transform.DOLocalPath(arrPoints, fFlyTime, PathType.CatmullRom, PathMode.TopDown2D, 10).SetEase(Ease.Linear);
        tweenL.timeScale = get_game_speed();

        yield return StartCoroutine(co_wait_for_time(fFlyTime));

        mesh.sortingLayerName = "Default";
        spine.state.SetAnimation(0, "hit", false);
        PrefabPool.instance().return_to_pool("EFF_SummonMercenary", effSummon.gameObject, 1f);

        SoundPool.instance().play_sound("ingame_battle_2", null);

        string strId = "mer" + Globals.instance().firstMercenaryIndex;
        _Fighter mercenary = FighterInfoLoader.instance().get_data(strId);
        float lifeTime = float.Parse(mercenary.info.dicInfo["life_time"]);
        int count = int.Parse(mercenary.info.dicInfo["summon_count"]);
        if (count == 2)
        {
            summon_warrior(vSummonPos + new Vector2(-30, -30), lifeTime);
            yield return StartCoroutine(co_wait_for_time(0.1f));
            summon_warrior(vSummonPos + new Vector2(30, 30), lifeTime);
        }
        else if (count == 3)
        {
            summon_warrior(vSummonPos + new Vector2(-30, -30), lifeTime);
            yield return StartCoroutine(co_wait_for_time(0.1f));
            summon_warrior(vSummonPos + new Vector2(30, 30), lifeTime);
            yield return StartCoroutine(co_wait_for_time(0.1f));
            summon_warrior(vSummonPos + new Vector2(30, -30), lifeTime);
        }
        else
        {
            summon_warrior(vSummonPos, lifeTime);
        }
    }

    /// <summary>
    /// Spawns one mercenary with a limited life time and sends it to stand on its own spawn point.
    /// </summary>
    void summon_warrior(Vector2 vSummonPos, float _lifeTime)
    {
        Vector2 vStandByPos = vSummonPos;

        string strId = "mer" + Globals.instance().firstMercenaryIndex;
        GameObject go = PrefabPool.instance().pop_unit(strId, "avatar", "/Warrior/");
        go.transform.SetParent(m_rootBattle, false);
        go.GetComponent<MercenaryProc>().init(null, vSummonPos, null, 0, strId, _lifeTime);
        go.GetComponent<MercenaryProc>().move_to_stand_by_pos(vStandByPos);

        m_listDeathAngels.Add(go);
    }

    /// <summary>
    /// Strikes 0.25 s of game time after the effect appears. The radius is 100 and the damage 180,
    /// both raised by the meteor buffs: an arx_p of 10% gives 110, and an ap_p of 20% with an ap of
    /// 10 gives 180 + 36 + 10 = 226.
    /// </summary>
    IEnumerator co_fire_thunderbolt(Vector2 vTargetPos)
    {
        yield return StartCoroutine(co_wait_for_time());

        var eff = PrefabPool.instance().pop_unit("Skill_ThunderBolt", "prefab", "/Skill/");
        eff.transform.SetParent(m_rootBattle, false);
        eff.transform.localPosition = vTargetPos;
        eff.SetActive(true);

        SoundPool.instance().play_sound("ingame_effect_skill_3-2", null);

        PrefabPool.instance().return_to_pool("Skill_ThunderBolt", eff, 2f);

        yield return StartCoroutine(co_wait_for_time(0.25f));

        float fRadius = 100f;
        fRadius += fRadius * m_meteorRangeP + m_meteorRangeA;
        float fDamage = 180f;
        fDamage += fDamage * m_meteorDamageP + m_meteorDamageA;
        for (int i = 0; i < MonProc.s_listMonster.Count; i++)
        {
            if (false == Agent.is_valid(MonProc.s_listMonster[i]))
                continue;
            float fDist = Vector2.Distance(MonProc.s_listMonster[i].transform.localPosition, vTargetPos);
            if (fRadius > fDist)
            {
                // With a stun upgrade, each monster in range is stunned before it takes damage.
                if (m_meteorStun > 0)
                {
                    MonProc.s_listMonster[i].StartCoroutine(MonProc.s_listMonster[i].co_stun(m_meteorStun));
                }
                MonProc.s_listMonster[i].damage(null, fDamage, KgUnit.eTowerType.eTYPE_NONE);
                // Yields one frame after each hit, so a large group is damaged over several
                // frames.
                yield return null;
            }
        }
    }

    /// <summary>
    /// Starting a freeze runs co_freeze. Ending it fades the ice, cancels the freeze mode, thaws
    /// the monsters, sets the spawn timers back to game speed and resumes the start buttons'
    /// disabled tweens.
    /// </summary>
    void freeze(bool isFreeze)
    {
        m_isFreezing = isFreeze;
        m_iceBG.DOKill();
        if (isFreeze)
        {
            StartCoroutine(co_freeze());
        }
        else
        {
            m_iceBG.DOFade(0.0f, 0.25f).OnComplete(() =>
            {
                m_iceBG.gameObject.SetActive(false);
            });
            on_btn_freeze_cancel();
            for (int i = 0; i < MonProc.s_listMonster.Count; i++)
            {
                if (Agent.is_valid(MonProc.s_listMonster[i]))
                {
                    MonProc.s_listMonster[i].GetComponent<MonProc>().un_freeze();
                }
            }

            SoundPool.instance().play_sound("snow_bomb_break", null);

            Helper.tween_time_scale(m_tagCallMon, s_curGameSpeed);
            for (int i = 0; i < m_listStart.Count; i++)
            {
                Image disabled = m_listStart[i].transform.Find("imgDisabled").GetComponent<Image>();
                disabled.DOPlay();
            }
        }
    }

    /// <summary>
    /// Flashes the ice overlay and snow, then freezes the valid monsters after 0.5 s and nearly
    /// stops the spawn timers (scale 0.0001, not 0). The disabled tweens on the start buttons are
    /// paused.
    /// </summary>
    IEnumerator co_freeze()
    {
        SoundPool.instance().play_sound("snow_bomb_start", null);

        m_iceBG.gameObject.SetActive(true);
        m_iceBG.color = new Color(20.0f / 255, 55.0f / 255, 1.0f, 0.5f);
        m_iceBG.DOFade(0.0f, 0.50f);

        RawImage img = m_iceBG.transform.Find("Right/Raw1").GetComponent<RawImage>();
        img.color = Color.white;
        img.DOFade(0.0f, 0.50f);
        img = m_iceBG.transform.Find("Right/Raw3").GetComponent<RawImage>();
        img.color = Color.white;
        img.DOFade(0.0f, 0.50f);

        img = m_iceBG.transform.Find("Left/Raw2").GetComponent<RawImage>();
        img.color = Color.white;
        img.DOFade(0.0f, 0.50f);
        img = m_iceBG.transform.Find("Left/Raw3").GetComponent<RawImage>();
        img.color = Color.white;
        img.DOFade(0.0f, 0.50f);

        m_snowParticle.SetActive(true);
        yield return new WaitForSeconds(0.5f);

        for (int i = 0; i < MonProc.s_listMonster.Count; i++)
        {
            if (Agent.is_valid(MonProc.s_listMonster[i]))
            {
                MonProc.s_listMonster[i].GetComponent<MonProc>().freeze();
            }
        }

        Helper.tween_time_scale(m_tagCallMon, 0.0001f);
        for (int i = 0; i < m_listStart.Count; i++)
        {
            Image disabled = m_listStart[i].transform.Find("imgDisabled").GetComponent<Image>();
            disabled.DOPause();
        }

        yield return new WaitForSeconds(0.25f);
        m_iceBG.gameObject.SetActive(false);
        m_snowParticle.SetActive(false);
    }

    /// <summary>
    /// Called when the freeze timer ends. It clears the item state before thawing.
    /// </summary>
    void cb_finish_freeze()
    {
        set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
        m_isItemWorking = false;
        gameObject.SendMessage("finish_use_item");
        freeze(false);
    }

    /// <summary>
    /// Used for the big (id 4) and small (id 7) bombs. fValue is the damage and fValue2 the radius.
    /// A bomb sprite jumps in from the far side, and after a crack mark every living monster in the
    /// radius takes full damage.
    /// </summary>
    IEnumerator co_fire_big_bomb(int idItem, Vector2 vTargetPos)
    {
        yield return StartCoroutine(co_wait_for_time());

        _ItemInfo oItem = ItemInfoLoader.instance().find_item_by_id(idItem, "InGame");
        float fDamage = oItem.fValue;
        float fRadius = oItem.fValue2;

        var effRange = PrefabPool.instance().pop_unit("sprRange", "prefab", "/Bullet/");
        effRange.transform.SetParent(m_rootBattle, false);
        effRange.transform.localPosition = vTargetPos;
        // The range marker is scaled as radius / 2.08, so a radius of 104 gives a scale of 50.
        effRange.transform.localScale = Vector3.one * fRadius / 2.08f;
        effRange.SetActive(true);

        var effBomb = PrefabPool.instance().pop_unit("sprBigBomb", "prefab", "/Bullet/");
        if (idItem == 7)
        {
            effBomb.GetComponent<SpriteRenderer>().sprite = BundleManager.instance().load_resource<Sprite>("image", "icon_item_big_bomb", "/03_Item/");
        }
        else
        {
            effBomb.GetComponent<SpriteRenderer>().sprite = BundleManager.instance().load_resource<Sprite>("image", "icon_item_ingame_01", "/03_Item/");
        }
        effBomb.transform.SetParent(m_rootBattle, false);
        effBomb.SetActive(true);

        effBomb.transform.DOKill();
        float fFlyTime = 1f;

        effBomb.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
        Tween tweenR = effBomb.transform.DORotate(new Vector3(0, 0, 360 * 2), fFlyTime, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);
        tweenR.timeScale = get_game_speed();

        effBomb.transform.localScale = new Vector3(100f, 100f);
        Tween tweenS = effBomb.transform.DOScale(new Vector3(30f, 30f), fFlyTime).SetEase(Ease.Linear);
        tweenS.timeScale = get_game_speed();

        var vFrom = 0 < world_position(vTargetPos).x ? local_position(new Vector3(-650f, -200f)) : local_position(new Vector3(650f, -200f));
        float fDistOffset = 0.3f * Vector2.Distance(vFrom, vTargetPos);

        effBomb.transform.localPosition = vFrom;
        // The jump height is 30% of the flight distance, and the flight lasts 1 s of game time.
        Tween tweenL = effBomb.transform.DOLocalJump(vTargetPos, fDistOffset, 1, fFlyTime).SetEase(Ease.Linear);
        tweenL.timeScale = get_game_speed();

        yield return StartCoroutine(co_wait_for_time(fFlyTime));

        effRange.gameObject.SetActive(false);
        PrefabPool.instance().return_to_pool("sprRange", effRange.gameObject, 0.125f);

        effBomb.gameObject.SetActive(false);
        PrefabPool.instance().return_to_pool("sprBigBomb", effBomb.gameObject, 0.125f);

        // The crack scales with the radius and never shrinks below 1: a radius of 120 gives 1.5,
        // and a radius of 60 computes 0.75, clamped to 1.
        float fScale = fRadius * 1.25f / 100.0f;
        if (fScale < 1.0f)
            fScale = 1.0f;

        var effMark = PrefabPool.instance().pop_unit("Eff_Cannon_Crack", "prefab", "/Effect/");
        effMark.transform.localPosition = vTargetPos;
        effMark.transform.localScale = Vector3.one * fScale;
        effMark.SetActive(true);
        PrefabPool.instance().return_to_pool("Eff_Cannon_Crack", effMark, 3f);

        // Damage lands 0.125 s after the crack appears.
        yield return StartCoroutine(co_wait_for_time(0.125f));

        for (int i = 0; i < MonProc.s_listMonster.Count; i++)
        {
            MonProc mon = MonProc.s_listMonster[i];
            if (mon == null)
                continue;

            float fDist = Vector2.Distance(mon.transform.localPosition, vTargetPos);
            if (false == mon.is_dead() && false == mon.m_isUnAttackable && fRadius > fDist)
            {
                mon.damage(null, fDamage, KgUnit.eTowerType.eTYPE_CANNON);
            }
        }
    }

    /// <summary>
    /// An airplane shadow crosses from 1280 left of the target to 1280 right in 2 s. Four pairs of
    /// bombs fall 0.125 s apart, each pair placed where the plane is at that time.
    /// </summary>
    IEnumerator co_fire_super_bomb(int idItem, Vector2 vTargetPos)
    {
        yield return StartCoroutine(co_wait_for_time());

        _ItemInfo oItem = ItemInfoLoader.instance().find_item_by_id(idItem, "InGame");
        float fDamage = oItem.fValue;
        float fRadius = oItem.fValue2;

        var effRange = PrefabPool.instance().pop_unit("sprRange", "prefab", "/Bullet/");
        effRange.transform.SetParent(m_rootBattle, false);
        effRange.transform.localPosition = vTargetPos;
        effRange.transform.localScale = Vector3.one * 320f / 2.08f;
        effRange.SetActive(true);

        Vector2 offset = new Vector2(0, 400f);
        Vector2 startPos = vTargetPos - new Vector2(1280f, 128f);
        Vector2 endPos = vTargetPos + new Vector2(1280f, 128f);

        var effShadow = PrefabPool.instance().pop_unit("sprAirplane", "prefab", "/Bullet/");
        effShadow.transform.SetParent(m_rootBattle, false);
        effShadow.transform.localPosition = startPos;
        effShadow.SetActive(true);
        Tween tweenS = effShadow.transform.DOLocalMove(endPos, 2f).SetEase(Ease.Linear);
        tweenS.timeScale = get_game_speed();

        SoundPool.instance().play_sound("ingame_item_3", null);

        // Bombing starts 0.625 s into the flight; elapsedTime follows the plane's progress from
        // here.
        float elapsedTime = 0.625f;
        yield return StartCoroutine(co_wait_for_time(elapsedTime));

        PrefabPool.instance().return_to_pool("sprRange", effRange.gameObject, 0.125f);

        SoundPool.instance().play_sound("ingame_item_4", null);

        int cntSuperBomb = 4;
        for (int i = 0; i < cntSuperBomb; i++)
        {
            BltBomb bomb = PrefabPool.instance().pop_unit("blt_super_bomb", "prefab", "/Bullet/").GetComponent<BltBomb>();
            // Because the flight takes 2 s, elapsedTime * 0.5 is the plane's fraction of its
            // route: 0.3125, 0.375, 0.4375 and 0.5 for the four pairs. The two bombs of a pair sit
            // at +(-8, 80) and -(-8, 80) from that point.
            Vector2 vTo = Vector2.Lerp(startPos, endPos, elapsedTime * 0.5f) + new Vector2(-8.0f, 80.0f);
            bomb.fire_direct(3, vTo + offset, vTo + new Vector2(256f, 25.6f), fDamage, fRadius);

            BltBomb bomb2 = PrefabPool.instance().pop_unit("blt_super_bomb", "prefab", "/Bullet/").GetComponent<BltBomb>();
            vTo = Vector2.Lerp(startPos, endPos, elapsedTime * 0.5f) - new Vector2(-8.0f, 80.0f);
            bomb2.fire_direct(3, vTo + offset, vTo + new Vector2(256f, 25.6f), fDamage, fRadius);

            yield return StartCoroutine(co_wait_for_time(0.125f));

            elapsedTime += 0.125f;
        }

        m_scene.transform.DOShakePosition(0.3f, 1, 10);

        yield return StartCoroutine(co_wait_for_time(1));

        effShadow.gameObject.SetActive(false);
        PrefabPool.instance().return_to_pool("sprAirplane", effShadow.gameObject, 0.125f);
    }

    /// <summary>
    /// Lowers the mega-bomb image over 1.5 s, shakes it and then the scene, and deals fValue to
    /// every valid monster, with no radius. The image then returns to its start position and hides.
    /// </summary>
    IEnumerator co_fire_mega_bomb(int idItem)
    {
        yield return StartCoroutine(co_wait_for_time());

        _ItemInfo oItem = ItemInfoLoader.instance().find_item_by_id(idItem, "InGame");
        float fDamage = oItem.fValue;

        var vOrgPos = m_btnMegaBomb.position;
        m_btnMegaBomb.gameObject.SetActive(true);
        m_btnMegaBomb.GetComponent<Image>().DOFade(0.4f, 0.2f);

        yield return StartCoroutine(co_wait_for_time(1));

        Tween tween = m_btnMegaBomb.DOLocalMoveY(0, 1.5f);
        tween.timeScale = get_game_speed();

        yield return StartCoroutine(co_wait_for_time(1.5f));

        m_btnMegaBomb.DOShakePosition(1f, 10);

        yield return StartCoroutine(co_wait_for_time(1));

        m_scene.transform.DOShakePosition(1.2f, 30, 10);

        yield return StartCoroutine(co_wait_for_time(1));

        m_btnMegaBomb.GetComponent<Image>().DOFade(0f, 0.2f);

        for (int i = 0; i < MonProc.s_listMonster.Count; i++)
        {
            if (Agent.is_valid(MonProc.s_listMonster[i]))
            {
                MonProc.s_listMonster[i].damage(null, fDamage, KgUnit.eTowerType.eTYPE_CANNON);
            }
        }

        yield return StartCoroutine(co_wait_for_time(1));

        m_btnMegaBomb.position = vOrgPos;
        m_btnMegaBomb.gameObject.SetActive(false);

        yield return StartCoroutine(co_wait_for_time(2));
    }

    /// <summary>
    /// Fires three arrows from random volley points every 0.1 to 0.2 s until MASS_ARCHER_TIME of
    /// game time has passed, then clears the touch mode.
    /// </summary>
    IEnumerator co_fire_mass_archers(Vector2 vTargetPos)
    {
        yield return StartCoroutine(co_wait_for_time());

        float fElTime = 0;
        while (true)
        {
            fire_single_archer(local_position(m_massArcherPoints[UnityEngine.Random.Range(0, m_massArcherPoints.Length)].position), vTargetPos);
            fire_single_archer(local_position(m_massArcherPoints[UnityEngine.Random.Range(0, m_massArcherPoints.Length)].position), vTargetPos);
            fire_single_archer(local_position(m_massArcherPoints[UnityEngine.Random.Range(0, m_massArcherPoints.Length)].position), vTargetPos);

            SoundPool.instance().play_sound("tower2_shoot_1-1", null);

            float fDelay = UnityEngine.Random.Range(0.1f, 0.2f);
            yield return StartCoroutine(co_wait_for_time(fDelay));
            fElTime += fDelay;
            if (fElTime >= MASS_ARCHER_TIME)
                break;
        }
        set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
    }

    /// <summary>
    /// Each arrow lands at a random point in a square of side 2 * MASS_ARCHER_RADIUS around the
    /// target. It has no parent tower.
    /// </summary>
    void fire_single_archer(Vector2 vFrom, Vector2 vTo)
    {
        float fMaxOffset = MASS_ARCHER_RADIUS;
        BltArrow arrow = PrefabPool.instance().pop_unit("blt_arrow_1", "prefab", "/Bullet/").GetComponent<BltArrow>();
        arrow.m_parent = null;
        arrow.fire(MASS_ARCHER_DAMAGE, null, vFrom, new Vector2(vTo.x + UnityEngine.Random.Range(-fMaxOffset, fMaxOffset), vTo.y + UnityEngine.Random.Range(-fMaxOffset, fMaxOffset)), true);
    }

    /// <summary>
    /// Used when play continues after a loss. Monsters near each end group's first path end are
    /// killed, a freeze starts, and a super bomb falls on each group's second-to-last point, 1 s
    /// apart.
    /// </summary>
    public IEnumerator co_continue_game()
    {
        foreach (var pair in m_listEndPath)
        {
            var pathGroup = pair.Value;
            if (pathGroup.Count > 0)
            {
                int idPath = pathGroup[0];
                Transform[] path = AMap.instance().get_path_points(idPath);
                // Path points are read at the same 1.25 scale used for the map.
                Vector3 finalPos = path[path.Length - 1].localPosition * 1.25f;
                kill_monster_at_point(finalPos);
            }
        }
        
        freeze(true);
        
        _ItemInfo oItem = ItemInfoLoader.instance().find_item_by_id(3, "InGame");
        float fFreezeTime = oItem.fValue;
        // The same timed end as the freeze item, tagged m_tagMenu. Unlike the item, this call does
        // not set the tween's time scale.
        DOVirtual.DelayedCall(fFreezeTime, () =>
        {
            cb_finish_freeze();
        }, false).SetId(m_tagMenu);

        yield return null;

        m_scenePlay.m_curGems.text = Globals.instance().curGems.ToString("n0");
        foreach (var pair in m_listEndPath)
        {
            var pathGroup = pair.Value;
            if (pathGroup.Count > 0)
            {
                int idPath = pathGroup[0];
                Transform[] path = AMap.instance().get_path_points(idPath);
                Vector3 pos = path[path.Length-2].localPosition * 1.25f;

                StartCoroutine(co_fire_super_bomb(5, pos));
            }
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Deals 10000 damage to every valid monster within 200 units of the point.
    /// </summary>
    void kill_monster_at_point(Vector3 _pos)
    {
        float fDist = 200f;
        for (int i = 0; i < MonProc.s_listMonster.Count; i++)
        {
            if (false == Agent.is_valid(MonProc.s_listMonster[i]))
                continue;

            float fPosDist = Vector2.Distance(MonProc.s_listMonster[i].transform.localPosition, _pos);
            if (fDist > fPosDist)
            {
                MonProc.s_listMonster[i].damage(null, 10000);
            }
        }
    }

    /// <summary>
    /// Clamps each axis separately to m_boundary's rect, so the position must already be in that
    /// rect's local space.
    /// </summary>
    public Vector3 get_boundry(Vector3 _pos)
    {
        RectTransform rect = (RectTransform)m_boundary;
        if (_pos.x > rect.rect.xMax)
        {
            _pos.x = rect.rect.xMax;
        }
        else if (_pos.x < rect.rect.xMin)
        {
            _pos.x = rect.rect.xMin;
        }

        if (_pos.y > rect.rect.yMax)
        {
            _pos.y = rect.rect.yMax;
        }
        else if (_pos.y < rect.rect.yMin)
        {
            _pos.y = rect.rect.yMin;
        }

        return _pos;
    }
}
