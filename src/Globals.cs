/*
 * Keeps the game's global runtime state in one lazily created Unity singleton: currencies,
 * settings, the chosen hero, pet, mercenary and hon slots, stage progress, difficulty, and the
 * lobby's "new" badge counters. Public property setters write a changed value into
 * DataManager.instance().m_baseData and call save_user_data1, or write it to PlayerPrefs. The
 * matching Set_ methods only assign the field and refresh its label, so loaded data can be pushed
 * in without causing a save. Awake installs the ObscuredPrefs crypto key and alteration callbacks
 * before init_data reads any stored value. Stage progress lives in DataManager's
 * m_listClearedStage, where stage id N sits at index N-1 and cnt values 4, 5 and 6 are the
 * thresholds checked for difficulties 1, 2 and 3.
 */
using UnityEngine;
using System;
using System.Text;
using System.Security.Cryptography;
using UnityEngine.UI;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using CodeStage.AntiCheat.Detectors;

public class Globals : StaticObject
{
	private static Globals s_instance;
	/// <summary>
	/// Set in OnDestroy so that instance() returns null during teardown instead of building a new
	/// Globals object.
	/// </summary>
	private static bool s_appIsQuitting = false;

	private bool CLEAR_ALL_USERDATA = false;

	[Header("Other")]
	public string prefsKey = "PREFS_CRYPTO_KEY_PLACEHOLDER";
	public ObscuredString prefsKey2 = "Globals.Say";
	public int APP_FPS = 60;

	public int m_newHeight = 720;
	[HideInInspector] public int m_buildNum;
	[HideInInspector] public int m_firstLobby;
	[HideInInspector] public bool m_showCouponMenu;

	public int m_showMenu;

	public int m_heroSlotLimit = 2;
	public int m_heroLimit = 5;
	public int m_heroMax = 5;

	public int m_petLimit = 2;
	public int m_petMax = 2;
	
	public int m_mercenaryLimit = 14;
	public int m_mercenaryMax = 14;

	public int m_honSlotLimit = 4;
	public int m_honLimit = 20;
	public int m_honMax = 26;

	public int m_stageMax = 70;

	[HideInInspector] public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_timeFreeChest = 600;
	[HideInInspector] public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_freeChestRate = 1;
	[HideInInspector] public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_freeChestAmount = 25;
	/// <summary>
	/// An empty mode selects the DIFFICULTY table in get_difficulty_rate and get_difficulty_string;
	/// any other value switches the rate to the current wave and makes the string the mode itself.
	/// </summary>
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredString m_mode = string.Empty;

	public enum DIFFICULTY
	{
		Story = 0,
		Challenge,
		Hard,
		Hell,
	}
	[HideInInspector] public DIFFICULTY m_eDifficulty;
	[HideInInspector] public bool m_isBattle = false;
	[HideInInspector] public bool m_isWinBattle = false;

	[HideInInspector] private string m_acceptDate = string.Empty;

	private bool m_firstRun = false;

	/// <summary>
	/// Screen size is captured once in Awake and is not refreshed afterwards.
	/// </summary>
	private int m_dw = 0;
	private int m_dh = 0;

	/// <summary>
	/// Creates a GameObject named "Globals" on first use and adds this component to it. Unity runs
	/// Awake inside AddComponent, so init_data has already run when the instance is returned.
	/// </summary>
	public static Globals instance()
	{
		if (s_appIsQuitting) return null;
		if (null == s_instance)
		{
			GameObject obj = new GameObject();
			obj.name = "Globals";
			s_instance = obj.AddComponent(typeof(Globals)) as Globals;
		}
		return s_instance;
	}

	/// <summary>
	/// Current stage id, 1-based. save_star records results under it, and set_last_map_id chooses
	/// it.
	/// </summary>
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_level { get; set; }
	/// <summary>
	/// Key/value stores restored in init_data and written back to PlayerPrefs on every set_ call,
	/// under monster_k/monster_v and hon_k/hon_v.
	/// </summary>
	SaveDataTKV m_showMonsterInfo = new SaveDataTKV();
	SaveDataTKV m_newHonInfo = new SaveDataTKV();

	CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_curGems = 0;
	[HideInInspector] public TextMeshProUGUI m_txtCurGem = null;
	CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_curGold = 0;
	[HideInInspector] public TextMeshProUGUI m_txtCurGold = null;
	CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_curStar = 0;
	[HideInInspector] public TextMeshProUGUI m_txtCurStar = null;
	CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_curTrophy = 0;
	[HideInInspector] public Text m_txtCurTrophy = null;

	CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_curTrophyOpenCount = 0;

	int m_selectedLanguage = 10;
	int m_gameSpeed = 1;
	bool m_soundOn = true;
	bool m_musicOn = true;
	int m_tutorialStep = 1;

	CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_firstHeroIndex = 1;
	CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_secondHeroIndex = 0;

	CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_firstPetIndex = 1;
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt selectedPetIndex = 1;
	
	CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_firstMercenaryIndex = 1;
	
	CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_firstHonIndex = 13;
	CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_secondHonIndex = 0;
	CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_thirdHonIndex = 0;

	[HideInInspector] public CodeStage.AntiCheat.ObscuredTypes.ObscuredLong m_infinityHighScore = 0;

	/// <summary>
	/// Any assignment clears the flag, whatever value is passed. Only the first clear, when the
	/// flag was true, stores firstRun=0 and the current local time as acceptDate in ObscuredPrefs.
	/// </summary>
	public bool firstRun
    {
		get { return m_firstRun; }
		set
        {
			bool old = m_firstRun;
			m_firstRun = false;
			if (old != m_firstRun)
            {
				ObscuredPrefs.SetInt("firstRun", 0);
				ObscuredPrefs.SetString("acceptDate", System.DateTime.Now.ToString());
				ObscuredPrefs.Save();
			}
		}
	}
	public int deviceWidth
    {
		get {  return m_dw;  }
	}
	public int deviceHeight
	{
		get {  return m_dh;  }
	}
	public void init_showMonsterInfo()
    {
    }
    public string get_showMonsterInfo(string _key)
    {
		return m_showMonsterInfo.get_data(_key);
    }
	/// <summary>
	/// Writes the whole store back to PlayerPrefs after each change, so every call costs a prefs
	/// save.
	/// </summary>
	public void set_showMonsterInfo(string _key, string _value)
    {
		m_showMonsterInfo.set_data(_key, _value);
		// save
		PlayerPrefs.SetString("monster_k", m_showMonsterInfo.get_key_string());
		PlayerPrefs.SetString("monster_v", m_showMonsterInfo.get_string());
		PlayerPrefs.Save();
	}

	public string get_newHonInfo(string _key)
    {
		return m_newHonInfo.get_data(_key);
    }
	public void set_newHonInfo(string _key, string _value)
    {
		m_newHonInfo.set_data(_key, _value);
		// save
		PlayerPrefs.SetString("hon_k", m_newHonInfo.get_key_string());
		PlayerPrefs.SetString("hon_v", m_newHonInfo.get_string());
		PlayerPrefs.Save();
	}

	/// <summary>
	/// A bound label tweens from the old to the new amount over 0.3 seconds, even when the two are
	/// equal. The save to DataManager happens only on a real change, so assigning the same value is
	/// cheap.
	/// </summary>
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt curGems
    {
		get { return m_curGems; }
		set
		{
			int oldValue = (int)m_curGems;
			m_curGems = value;
			if(m_txtCurGem)
            {
				Helper.tween_number(m_txtCurGem, oldValue, (int)m_curGems, 0.3f);
			}
			if (oldValue != (int)m_curGems)
			{
				DataManager.instance().m_baseData.gem = m_curGems;
				DataManager.instance().save_user_data1(true);
			}
		}
	}
	/// <summary>
	/// Loading path: assigns without saving and sets the label at once with no tween, using "n0"
	/// group separators, e.g. 12345 shows as "12,345" under an English culture.
	/// </summary>
	public void Set_curGems(int _value)
    {
		m_curGems = _value;
		if (m_txtCurGem)
        {
			m_txtCurGem.text = ((int)m_curGems).ToString("n0");
		}
	}

	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt curGold
	{
		get {  return m_curGold;  }
		set {
			int oldValue = (int)m_curGold;
			m_curGold = value;
			if (m_txtCurGold)
			{
				Helper.tween_number(m_txtCurGold, oldValue, (int)m_curGold, 0.3f);
			}
			if (oldValue != (int)m_curGold)
			{
				DataManager.instance().m_baseData.gold = m_curGold;
				DataManager.instance().save_user_data1(true);
			}
		}
	}
	public void Set_curGold(int _value)
	{
		m_curGold = _value;
		if (m_txtCurGold)
		{
			m_txtCurGold.text = ((int)m_curGold).ToString("n0");
		}
	}

	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt curStar
	{
		get { return m_curStar; }
		set
		{
			int oldValue = (int)m_curStar;
			m_curStar = value;
			if (m_txtCurStar)
			{
				Helper.tween_number(m_txtCurStar, oldValue, (int)m_curStar, 0.3f);
			}
			if (oldValue != (int)m_curStar)
			{
				DataManager.instance().m_baseData.star = m_curStar;
				DataManager.instance().save_user_data1(true);
			}
		}
	}
	public void Set_curStar(int _value)
	{
		m_curStar = _value;
		if (m_txtCurStar)
		{
			m_txtCurStar.text = ((int)m_curStar).ToString("n0");
		}
	}

	/// <summary>
	/// The label shows the count out of five, e.g. 3 becomes "3/5". The text is set directly,
	/// unlike the tweened currency labels.
	/// </summary>
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt curTrophy
	{
		get { return m_curTrophy; }
		set
		{
			int oldValue = (int)m_curTrophy;
			m_curTrophy = value;
			if (m_txtCurTrophy)
			{
				m_txtCurTrophy.text = m_curTrophy.ToString() + "/5";
			}
			if (oldValue != (int)m_curTrophy)
			{
				DataManager.instance().m_baseData.trophy = m_curTrophy;
				DataManager.instance().save_user_data1(true);
			}
		}
	}
	public void Set_curTrophy(int _value)
	{
		m_curTrophy = _value;
		if (m_txtCurTrophy)
		{
			m_txtCurTrophy.text = m_curTrophy.ToString() + "/5";
		}
	}

	/// <summary>
	/// Saved like the other counters but has no label to update.
	/// </summary>
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt curTrophyOpenCount
	{
		get { return m_curTrophyOpenCount; }
		set
		{
			int oldValue = (int)m_curTrophyOpenCount;
			m_curTrophyOpenCount = value;
			if (oldValue != (int)m_curTrophyOpenCount)
			{
				DataManager.instance().m_baseData.trophyOpen = m_curTrophyOpenCount;
				DataManager.instance().save_user_data1(true);
			}
		}
	}
	public void Set_curTrophyOpenCount(int _value)
	{
		m_curTrophyOpenCount = _value;
	}

	/// <summary>
	/// Stored in PlayerPrefs rather than DataManager, so it stays on the device; gameSpeed works
	/// the same way.
	/// </summary>
	public int selectedLanguage
	{
		get {  return m_selectedLanguage;  }
		set
        {
			int oldValue = m_selectedLanguage;
			m_selectedLanguage = value;
			if (oldValue != m_selectedLanguage)
            {
				PlayerPrefs.SetInt("language", m_selectedLanguage);
				PlayerPrefs.Save();
			}
		}
	}
	public int gameSpeed
	{
		get {  return m_gameSpeed;  }
		set
		{
			int oldValue = m_gameSpeed;
			m_gameSpeed = value;
			if (oldValue != m_gameSpeed)
			{
				PlayerPrefs.SetInt("gameSpeed", m_gameSpeed);
				PlayerPrefs.Save();
			}
		}
	}
	public bool soundOn
	{
		get {  return m_soundOn;  }
		set
		{
			bool oldValue = m_soundOn;
			m_soundOn = value;
			if (oldValue != m_soundOn)
			{
				DataManager.instance().m_baseData.soundOn = m_soundOn;
				DataManager.instance().save_user_data1(true);
			}
		}
	}
	/// <summary>
	/// Like the other Set_ methods it assigns only, with no save and no UI update.
	/// </summary>
	public void Set_soundOn(bool _value)
    {
		m_soundOn = _value;
	}
	public bool musicOn
	{
		get { return m_musicOn; }
		set
		{
			bool oldValue = m_musicOn;
			m_musicOn = value;
			if (oldValue != m_musicOn)
			{
				DataManager.instance().m_baseData.musicOn = m_musicOn;
				DataManager.instance().save_user_data1(true);
			}
		}
	}
	public void Set_musicOn(bool _value)
	{
		m_musicOn = _value;
	}
	public int tutorialStep
	{
		get { return m_tutorialStep; }
		set
		{
			int oldValue = m_tutorialStep;
			m_tutorialStep = value;
			if (oldValue != m_tutorialStep)
			{
				DataManager.instance().m_baseData.tutorialStep = m_tutorialStep;
				DataManager.instance().save_user_data1(true);
			}
		}
	}
	public void Set_tutorialStep(int _value)
    {
		m_tutorialStep = _value;
	}
	public int firstHeroIndex
	{
		get {  return m_firstHeroIndex;  }
		set
        {
			int oldValue = m_firstHeroIndex;
			m_firstHeroIndex = value;
			if (oldValue != m_firstHeroIndex)
			{
				DataManager.instance().m_baseData.firstHero = m_firstHeroIndex;
				DataManager.instance().save_user_data1(true);
			}
		}
	}
	public void Set_firstHeroIndex(int _value)
    {
		m_firstHeroIndex = _value;
	}
	public int secondHeroIndex
	{
		get {  return m_secondHeroIndex;  }
		set
        {
			int oldValue = m_secondHeroIndex;
			m_secondHeroIndex = value;
			if (oldValue != m_secondHeroIndex)
			{
				DataManager.instance().m_baseData.secondHero = m_secondHeroIndex;
				DataManager.instance().save_user_data1(true);
			}
		}
	}
	public void Set_secondHeroIndex(int _value)
	{
		m_secondHeroIndex = _value;
	}
	public int firstPetIndex
	{
		get {  return m_firstPetIndex;  }
		set
        {
			int oldValue = m_firstPetIndex;
			m_firstPetIndex = value;
			if (oldValue != m_firstPetIndex)
            {
				DataManager.instance().m_baseData.firstPet = m_firstPetIndex;
				DataManager.instance().save_user_data1(true);
			}
		}
	}
	public void Set_firstPetIndex(int _value)
	{
		m_firstPetIndex = _value;
	}
	public int firstMercenaryIndex
	{
		get {  return m_firstMercenaryIndex;  }
		set
        {
			int oldValue = m_firstMercenaryIndex;
			m_firstMercenaryIndex = value;
			if (oldValue != m_firstMercenaryIndex)
            {
				DataManager.instance().m_baseData.firstMercenary = m_firstMercenaryIndex;
				DataManager.instance().save_user_data1(true);
			}
		}
	}
	public void Set_firstMercenaryIndex(int _value)
	{
		m_firstMercenaryIndex = _value;
	}
	public int firstHonIndex
	{
		get { return m_firstHonIndex; }
		set
        {
			int oldValue = m_firstHonIndex;
			m_firstHonIndex = value;
			if (oldValue != m_firstHonIndex)
			{
				DataManager.instance().m_baseData.firstHon = m_firstHonIndex;
				DataManager.instance().save_user_data1(true);
			}
		}
	}
	public void Set_firstHonIndex(int _value)
    {
		m_firstHonIndex = _value;
	}
	public int secondHonIndex
	{
		get { return m_secondHonIndex; }
		set
        {
			int oldValue = m_secondHonIndex;
			m_secondHonIndex = value;
			if (oldValue != m_secondHonIndex)
			{
				DataManager.instance().m_baseData.secondHon = m_secondHonIndex;
				DataManager.instance().save_user_data1(true);
			}
		}
	}
	public void Set_secondHonIndex(int _value)
	{
		m_secondHonIndex = _value;
	}
	public int thirdHonIndex
	{
		get { return m_thirdHonIndex; }
		set
        {
			int oldValue = m_thirdHonIndex;
			m_thirdHonIndex = value;
			if (oldValue != m_thirdHonIndex)
			{
				DataManager.instance().m_baseData.thirdHon = m_thirdHonIndex;
				DataManager.instance().save_user_data1(true);
			}
		}
	}
	public void Set_thirdHonIndex(int _value)
	{
		m_thirdHonIndex = _value;
	}

	/// <summary>
	/// Slots 1 and 2 return their stored index as is. Slot 0, and any negative slot, returns the
	/// first index only if DataManager has Hon user data for it with gLv above 0; otherwise it
	/// returns 0.
	/// </summary>
	public int get_hon_index(int _slot)
    {
		if (_slot >= 3) return 0;
		if(_slot == 2)
        {
			return m_thirdHonIndex;
		}
		if (_slot == 1)
		{
			return m_secondHonIndex;
		}
		if(m_firstHonIndex > 0)
        {
			UnitUserData userData = DataManager.instance().get_unit_user_data(m_firstHonIndex, "Hon", false);
			if(userData != null && userData.gLv > 0)
            {
				return m_firstHonIndex;
			}
		}
		return 0;
    }
	/// <summary>
	/// Puts the index in the given slot and clears it from one other slot that holds the same
	/// value, so no index sits in two slots. Example: slots (13,5,0), set slot 2 to 5, gives
	/// third=5, then second matches and becomes 0, leaving (13,0,5). Each assignment goes through a
	/// property setter, so each one saves.
	/// </summary>
	public void set_hon_index(int _slot, int _index)
    {
		if (_slot >= 3) return;
		if (_slot == 2)
		{
			this.thirdHonIndex = _index;
			if (this.secondHonIndex == _index)
				this.secondHonIndex = 0;
			else if(this.firstHonIndex == _index)
				this.firstHonIndex = 0;
			return;
		}
		if (_slot == 1)
		{
			this.secondHonIndex = _index;
			if (this.thirdHonIndex == _index)
				this.thirdHonIndex = 0;
			else if (this.firstHonIndex == _index)
				this.firstHonIndex = 0;
			return;
		}

		this.firstHonIndex = _index;
		if (this.thirdHonIndex == _index)
			this.thirdHonIndex = 0;
		else if (this.secondHonIndex == _index)
			this.secondHonIndex = 0;
	}

	/// <summary>
	/// Editor callback, run when inspector values change. While playing it reapplies prefsKey so an
	/// edited key takes effect at once.
	/// </summary>
	void OnValidate()
	{
		if (Application.isPlaying)
		{
			ObscuredPrefs.CryptoKey = prefsKey;
		}
	}
	void Awake()
	{
		_Awake();
		m_dw = Screen.width;
		m_dh = Screen.height;

		// Must come before init_data, which reads ObscuredPrefs with this key.
		ObscuredPrefs.CryptoKey = prefsKey;

		// Registered before the reads in init_data, so tampering found while loading already sets
		// the flags below.
		ObscuredPrefs.onAlterationDetected = SavesAlterationDetected;
		ObscuredPrefs.onPossibleForeignSavesDetected = ForeignSavesDetected;

		init_data();
	}

	/// <summary>
	/// Restores settings from both stores, with fallbacks for a fresh install: firstRun defaults to
	/// 1 (true) and freeCT to 600. Language falls back to Application.systemLanguage cast to int.
	/// </summary>
	public void init_data()
    {
		m_firstRun = (ObscuredPrefs.GetInt("firstRun", 1) == 1);
		m_acceptDate = ObscuredPrefs.GetString("acceptDate", string.Empty);
		m_freeChestRate = ObscuredPrefs.GetInt("freeCR", 1);
		m_timeFreeChest = ObscuredPrefs.GetInt("freeCT", 600);
		m_selectedLanguage = PlayerPrefs.GetInt("language", (int)Application.systemLanguage);
		m_gameSpeed = PlayerPrefs.GetInt("gameSpeed", 1);
		// Restores the stores from the key and value strings written by set_showMonsterInfo and
		// set_newHonInfo, with fallbacks used when nothing has been saved yet.
		m_showMonsterInfo.init("monster", PlayerPrefs.GetString("monster_k", "mon1"), PlayerPrefs.GetString("monster_v", "0"), "0");
		m_newHonInfo.init("hon", PlayerPrefs.GetString("hon_k", "mon1"), PlayerPrefs.GetString("hon_v", "0"), "0");
	}

	/// <summary>
	/// DOTween with recycling off, safe mode on, and only errors logged. Helper.tween_number relies
	/// on it for currency labels.
	/// </summary>
	void Start()
	{
		DOTween.Init(false, true, LogBehaviour.ErrorsOnly);
	}

	void OnDestroy()
    {
		s_appIsQuitting = true;
	}

	public void OnSpeedHackDetected()
	{
		speedHackDetected = true;
		Debug.Log("Speed hack Detected!");
	}

	public void OnTimeCheatingDetected()
	{
		timeCheatingDetected = true;
		Debug.Log("Time cheating Detected!");
	}

	/// <summary>
	/// Only logs a warning; unlike the other callbacks it sets no flag.
	/// </summary>
	void OnTimeCheatingError()
	{
		Debug.LogWarning("Could not get online time at Time Cheating Detector!");
	}

	public void OnInjectionDetected()
	{
		injectionDetected = true;
		Debug.Log("Injection Detected!");
	}

	public void OnInjectionDetectedWithCause(string cause)
    {
		injectionDetected = true;
		Debug.Log("Injection Detected! Cause: " + cause);
	}

	public void OnObscuredTypeCheatingDetected()
	{
		obscuredTypeCheatDetected = true;
		Debug.Log("Obscured Vars Cheating Detected!");
	}

	public void OnWallHackDetected()
	{
		wallHackCheatDetected = true;
		Debug.Log("Wall hack Detected!");
	}

	void SavesAlterationDetected()
	{
		savesAlterationDetected = true;
	}

	void ForeignSavesDetected()
	{
		foreignSavesDetected = true;
	}

	#region game cheat
	/// <summary>
	/// Each flag is set by its detector callback above and never cleared in this class.
	/// </summary>
	private bool savesAlterationDetected = false;
	private bool foreignSavesDetected = false;
	private bool injectionDetected = false;
	private bool speedHackDetected = false;
	private bool timeCheatingDetected = false;
	private bool obscuredTypeCheatDetected = false;
	private bool wallHackCheatDetected = false;
	#endregion

	/// <summary>
	/// With an empty mode the rate comes from the difficulty table, with 1.0 for any unlisted
	/// value. Otherwise it grows with KgGameLogic's current wave: wave 10 gives 0.75+0.10=0.85,
	/// wave 30 gives 1.05, wave 31 jumps to 1.35, and wave 41 gives 1.35+10*0.02=1.55.
	/// </summary>
	public float get_difficulty_rate()
	{
		if (m_mode == string.Empty)
		{
			switch (m_eDifficulty)
			{
				case DIFFICULTY.Story: return 0.75f;
				case DIFFICULTY.Challenge: return 1.0f;
				case DIFFICULTY.Hard: return 1.25f;
				case DIFFICULTY.Hell: return 2.0f;
			}
			return 1.0f;
		}

		if (30 < (int)KgGameLogic.instance().m_idCurWave)
		{
			return 1.35f + ((int)KgGameLogic.instance().m_idCurWave - 31) * 0.02f;
		}
		return 0.75f + (int)KgGameLogic.instance().m_idCurWave * 0.01f;
	}
	public string get_difficulty_string()
	{
		if (m_mode == string.Empty)
		{
			switch (m_eDifficulty)
			{
				case DIFFICULTY.Story: return "story";
				case DIFFICULTY.Challenge: return "challenge";
				case DIFFICULTY.Hard: return "hard";
				case DIFFICULTY.Hell: return "hell";
			}
			return string.Empty;
		}
		return m_mode;
	}

	/// <summary>
	/// Takes a 1-based stage id. Stages not yet recorded return 0.
	/// </summary>
	public int get_clear_state_star(int id)
    {
		if(id > DataManager.instance().m_userData.m_listClearedStage.Count)
        {
			return 0;
		}
		return DataManager.instance().m_userData.m_listClearedStage[id - 1].cnt;
	}

	/// <summary>
	/// An unrecorded stage is always a first clear. For difficulties 1, 2 and 3 it counts as a
	/// first clear while cnt is below 4, 5 or 6; for any other difficulty only while cnt is 0.
	/// Example: cnt 4 at difficulty 2 returns true.
	/// </summary>
	public bool is_first_clear_stage(int id, int difficulty)
    {
		if (id > DataManager.instance().m_userData.m_listClearedStage.Count)
		{
			return true;
		}

		if (difficulty == 1)    // 챌린지
        {
			return DataManager.instance().m_userData.m_listClearedStage[id - 1].cnt < 4;
		}
		if(difficulty == 2)     // 하드
        {
			return DataManager.instance().m_userData.m_listClearedStage[id - 1].cnt < 5;
		}
		if(difficulty == 3)     // 지옥
        {
			return DataManager.instance().m_userData.m_listClearedStage[id - 1].cnt < 6;
		}

		return DataManager.instance().m_userData.m_listClearedStage[id - 1].cnt == 0;
	}

	/// <summary>
	/// Records the result for m_level. Every change to curStar or curTrophy goes through their
	/// setters, so each one updates its label and saves.
	/// </summary>
	public void save_star(CodeStage.AntiCheat.ObscuredTypes.ObscuredInt cntStar)
    {
		// A stage more than one past the recorded list is ignored, so entries stay contiguous and
		// id N stays at index N-1.
		if (m_level > DataManager.instance().m_userData.m_listClearedStage.Count + 1)
        {
			return;
		}

		bool changed = false;
		// First result for the next stage: append it, add all its stars, and add a trophy only for
		// exactly 3 stars.
		if(m_level > DataManager.instance().m_userData.m_listClearedStage.Count)
        {
			_DataIC newData = new _DataIC();
			newData.id = m_level;
			newData.cnt = cntStar;
			DataManager.instance().m_userData.m_listClearedStage.Add(newData);
			changed = true;
			if (cntStar == 3)
            {
				curTrophy = curTrophy + 1;
			}
			curStar = curStar + cntStar;
		}
        else if (DataManager.instance().m_userData.m_listClearedStage[m_level - 1].cnt < cntStar)
        {
			// Improvement on a recorded stage adds only the difference: stored 1, new 3 adds 2
			// stars and, since cntStar >= 3, one trophy. A result equal to or lower than the
			// stored one changes nothing.
			_DataIC preData = DataManager.instance().m_userData.m_listClearedStage[m_level - 1];
			int additionalStar = cntStar - preData.cnt;
			if(additionalStar > 0)
				curStar = curStar + additionalStar;
			preData.cnt = (int)cntStar;
			DataManager.instance().m_userData.m_listClearedStage[m_level - 1] = preData;
			changed = true;
			if(cntStar >= 3)
            {
				curTrophy = curTrophy + 1;
			}
		}

		// clear_stage is told only when the list actually changed.
		if(changed)
			DataManager.instance().clear_stage(m_level, cntStar, true);
	}

	/// <summary>
	/// Returns the first recorded stage whose cnt is 0. If there is none, it returns the next
	/// unrecorded id, capped at m_stageMax. Example: 5 entries all non-zero gives 6.
	/// </summary>
	public int get_last_map_id()
    {
        for (int i = 0; i < DataManager.instance().m_userData.m_listClearedStage.Count; i++)
        {
			if (DataManager.instance().m_userData.m_listClearedStage[i].cnt == 0)
			{
				return DataManager.instance().m_userData.m_listClearedStage[i].id;
			}
		}

		if (DataManager.instance().m_userData.m_listClearedStage.Count >= m_stageMax)
        {
			return m_stageMax;
		}
		return (DataManager.instance().m_userData.m_listClearedStage.Count + 1);
	}
	/// <summary>
	/// Same as get_last_map_id, except that once all stages are recorded it returns the first stage
	/// with cnt below 6, and m_stageMax only when none is left.
	/// </summary>
	public int get_next_map_id()
	{
		for (int i = 0; i < DataManager.instance().m_userData.m_listClearedStage.Count; i++)
		{
			if (DataManager.instance().m_userData.m_listClearedStage[i].cnt == 0)
			{
				return DataManager.instance().m_userData.m_listClearedStage[i].id;
			}
		}

		if (DataManager.instance().m_userData.m_listClearedStage.Count >= m_stageMax)
		{
			for (int i = 0; i < DataManager.instance().m_userData.m_listClearedStage.Count; i++)
			{
				if (DataManager.instance().m_userData.m_listClearedStage[i].cnt < 6)
				{
					return DataManager.instance().m_userData.m_listClearedStage[i].id;
				}
			}
			return m_stageMax;
		}
		return (DataManager.instance().m_userData.m_listClearedStage.Count + 1);
	}

	/// <summary>
	/// Applies the search of get_next_map_id to m_level. When every stage is done, count+1 is
	/// clamped, so m_level ends at m_stageMax.
	/// </summary>
	public void set_last_map_id()
    {
		for (int i = 0; i < DataManager.instance().m_userData.m_listClearedStage.Count; i++)
		{
			if (DataManager.instance().m_userData.m_listClearedStage[i].cnt == 0)
			{
				m_level = DataManager.instance().m_userData.m_listClearedStage[i].id;
				return;
			}
		}

		if (DataManager.instance().m_userData.m_listClearedStage.Count >= m_stageMax)
		{
            for (int i = 0; i < DataManager.instance().m_userData.m_listClearedStage.Count; i++)
            {
				if (DataManager.instance().m_userData.m_listClearedStage[i].cnt < 6)
				{
					m_level = DataManager.instance().m_userData.m_listClearedStage[i].id;
					return;
				}
			}
		}

		m_level = (DataManager.instance().m_userData.m_listClearedStage.Count + 1);
		if (m_level > m_stageMax)
		{
			m_level = m_stageMax;
		}
	}

	/// <summary>
	/// Badge counters: on_add_ raises one, on_open_ resets it to 0, and each call refreshes the
	/// lobby badge. Counts keep changing even when no lobby exists.
	/// </summary>
	public int newCountHero { get { return m_newCountHero; } }
	public int newCountHon { get { return m_newCountHon; } }
	public int newCountMercenary { get { return m_newCountMercenary; } }

	int m_newCountHero = 0;
	int m_newCountHon = 0;
	int m_newCountMercenary = 0;

	public void on_add_hero()
    {
		m_newCountHero += 1;
		show_new_hero_room();
    }
	public void on_open_hero()
    {
		m_newCountHero = 0;
		show_new_hero_room();
	}

	public void on_add_hon()
	{
		m_newCountHon += 1;
		show_new_hero_room();
	}
	public void on_open_hon()
    {
		m_newCountHon = 0;
		show_new_hero_room();
	}

	public void on_add_mercenary()
	{
		m_newCountMercenary += 1;
		show_new_hero_room();
	}
	public void on_open_mercenary()
	{
		m_newCountMercenary = 0;
		show_new_hero_room();
	}

	/// <summary>
	/// Shows the "Raw_New" child of the hero room menu while any of the three counters is non-zero.
	/// It does nothing outside the lobby or when that child is missing.
	/// </summary>
	void show_new_hero_room()
    {
		if (null == SceneLobby.instance()) return;
		if(m_newCountHero == 0 && m_newCountHon == 0 && m_newCountMercenary == 0)
        {
			Transform eventUIPoint = SceneLobby.instance().m_menuHeroRoom.Find("Raw_New");
			if(eventUIPoint)
            {
				eventUIPoint.gameObject.SetActive(false);
			}
		}
        else
        {
			Transform eventUIPoint = SceneLobby.instance().m_menuHeroRoom.Find("Raw_New");
			if (eventUIPoint)
			{
				eventUIPoint.gameObject.SetActive(true);
			}
		}
	}

	public int newCountFirst7 { get { return m_newCountFirst7; } }
	public int newCountDaily { get { return m_newCountDaily; } }
	public int newCountAchievement { get { return m_newCountAchievement; } }


	int m_newCountFirst7 = 0;
	int m_newCountDaily = 0;
	int m_newCountChest = 0;
	int m_newCountInGame = 0;
	int m_newCountAchievement = 0;

	public void on_add_first7()
    {
		m_newCountFirst7++;
		show_new_quest();
	}
	public void on_open_first7()
    {
		m_newCountFirst7 = 0;
		show_new_quest();
	}

	public void on_add_daily()
	{
		m_newCountDaily++;
		show_new_quest();
	}
	public void on_open_daily()
	{
		m_newCountDaily = 0;
		show_new_quest();
	}

	public void on_add_achievement()
	{
		m_newCountAchievement++;
		show_new_quest();
	}
	public void on_open_achievement()
	{
		m_newCountAchievement = 0;
		show_new_quest();
	}

	/// <summary>
	/// Same badge rule as show_new_hero_room, applied to the quest menu and the first7, daily and
	/// achievement counters.
	/// </summary>
	void show_new_quest()
    {
		if (null == SceneLobby.instance()) return;
		if (m_newCountFirst7 == 0 && m_newCountDaily == 0 && m_newCountAchievement == 0)
		{
			Transform eventUIPoint = SceneLobby.instance().m_menuQuest.Find("Raw_New");
			if (eventUIPoint)
			{
				eventUIPoint.gameObject.SetActive(false);
			}
		}
		else
		{
			Transform eventUIPoint = SceneLobby.instance().m_menuQuest.Find("Raw_New");
			if (eventUIPoint)
			{
				eventUIPoint.gameObject.SetActive(true);
			}
		}
	}

	public int newCountChest { get { return m_newCountChest; } }
	public int newCountInGame { get { return m_newCountInGame; } }

	public void on_add_shop_chest()
    {
		m_newCountChest++;
		show_new_shop();
	}
	public void on_open_chest()
    {
		m_newCountChest = 0;
		show_new_shop();
	}

	public void on_add_shop_ingame()
    {
		m_newCountInGame++;
		show_new_shop();
	}
	public void on_open_ingame()
    {
		m_newCountInGame = 0;
		show_new_shop();
	}

	/// <summary>
	/// Hides the shop badge only when both shop counters are 0 and the stored "new_package" value
	/// equals PopupShop.NEW_PACKAGE. Any other stored value keeps the badge visible.
	/// </summary>
	public void show_new_shop()
    {
		if (null == SceneLobby.instance()) return;

		int packageType = PlayerPrefs.GetInt("new_package", 0);
		if (m_newCountChest == 0 && m_newCountInGame == 0 && packageType == PopupShop.NEW_PACKAGE)
		{
			Transform eventUIPoint = SceneLobby.instance().m_menuShop.Find("Raw_New");
			if (eventUIPoint)
			{
				eventUIPoint.gameObject.SetActive(false);
			}
		}
		else
		{
			Transform eventUIPoint = SceneLobby.instance().m_menuShop.Find("Raw_New");
			if (eventUIPoint)
			{
				eventUIPoint.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// True only when at least m_stageMax stages are recorded and every one has cnt 4 or more.
	/// cleared_all_hard uses the same check with 5.
	/// </summary>
	public bool cleared_all_challenge()
    {
		if (DataManager.instance().m_userData.m_listClearedStage.Count < m_stageMax) return false;
		for (int i = 0; i < DataManager.instance().m_userData.m_listClearedStage.Count; i++)
		{
			if (DataManager.instance().m_userData.m_listClearedStage[i].cnt < 4)
            {
				return false;
			}
		}
		return true;
    }
	public bool cleared_all_hard()
    {
		if (DataManager.instance().m_userData.m_listClearedStage.Count < m_stageMax) return false;
		for (int i = 0; i < DataManager.instance().m_userData.m_listClearedStage.Count; i++)
		{
			if (DataManager.instance().m_userData.m_listClearedStage[i].cnt < 5)
			{
				return false;
			}
		}
		return true;
	}
}
