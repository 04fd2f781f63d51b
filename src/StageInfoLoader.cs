using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

// Loads one stage (common/Data/stage_<level>) or mode (stage_<mode>) into m_stage. nLife, nGold
// and firstReward hold one entry per difficulty (Story, Challenge, Hard); a higher difficulty
// reads the last entry. Each wave line lists, per 1-based path id, [delay, monster] attacks.
public class StageInfoLoader
{
	const string DATA_PATH = "common/Data/stage_";

	private static StageInfoLoader s_instance;

	public _StageLevel m_stage;
	// The monsters the stage spawns, by name, with how often; the battle preloads them.
	public Dictionary<string, int> m_dicName = new Dictionary<string, int>();

	/// <summary>
	/// Made on first call and shared, so m_stage and m_dicName hold whatever was loaded last.
	/// </summary>
	public static StageInfoLoader instance()
	{
		if (null == s_instance)
			s_instance = new StageInfoLoader();
		return s_instance;
	}

	// With _loadStage the stage's folder (map, background) is set for the battle scene.
	public IEnumerator co_load(int _level, Globals.DIFFICULTY _difficulty, bool _loadStage = false)
	{
		if (_loadStage)
			BundleManager.instance().load_stage("stage/stage" + _level);
		// The difficulty's enum value indexes the per-difficulty lists.
		load(_level.ToString(), (int)_difficulty);
		// Set after load, because load replaces m_stage.
		m_stage.idLevel = _level;
		// All the loading runs before this yield; the caller only waits one frame.
		yield return null;
	}

	public IEnumerator co_load(string _mode, bool _loadStage = false)
	{
		if (_loadStage)
			BundleManager.instance().load_stage("stage/stage_" + _mode);
		load(_mode, 0);
		yield return null;
	}

	void load(string _name, int _difficulty)
	{
		m_stage = new _StageLevel();
		m_dicName.Clear();

		TextAsset asset = Resources.Load<TextAsset>(DATA_PATH + _name);
		// A missing file leaves an empty stage and no names, logged but not thrown.
		if (null == asset)
		{
			Debug.LogError("stage data not found: " + DATA_PATH + _name);
			return;
		}
		JsonData data = JsonMapper.ToObject(asset.text);

		m_stage.nLife = (int)of_difficulty(data["nLife"], _difficulty);
		m_stage.nGold = (int)of_difficulty(data["nGold"], _difficulty);
		m_stage.nMaxTowerGrade = (int)data["nMaxTowerGrade"];
		m_stage.star3 = (int)data["star3"];
		m_stage.star2 = (int)data["star2"];

		// disableTower, disable, closedSite and listEvents are optional; the other keys are read
		// unchecked.
		if (data.ContainsKey("disableTower"))
		{
			m_stage.disableTower = new string[data["disableTower"].Count];
			for (int i = 0; i < m_stage.disableTower.Length; i++)
				m_stage.disableTower[i] = (string)data["disableTower"][i];
		}
		if (data.ContainsKey("disable"))
		{
			for (int i = 0; i < data["disable"].Count; i++)
			{
				// Names not listed here are ignored.
				switch ((string)data["disable"][i])
				{
					case "Summon": m_stage.disableSummon = true; break;
					case "Thunder": m_stage.disableThunder = true; break;
					case "Hero1": m_stage.disableHero1 = true; break;
					case "Hero2": m_stage.disableHero2 = true; break;
					case "Pet": m_stage.disablePet = true; break;
					case "Hon": m_stage.disableHon = true; break;
					case "Item": m_stage.disableItem = true; break;
				}
			}
		}

		m_stage.closedSite = new List<_StageClosedSite>();
		if (data.ContainsKey("closedSite"))
		{
			for (int i = 0; i < data["closedSite"].Count; i++)
			{
				JsonData site = data["closedSite"][i];
				m_stage.closedSite.Add(new _StageClosedSite { id = (int)site["id"], price = (int)site["price"] });
			}
		}

		m_stage.listEvents = new List<_StageEvent>();
		if (data.ContainsKey("listEvents"))
		{
			for (int i = 0; i < data["listEvents"].Count; i++)
			{
				JsonData ev = data["listEvents"][i];
				m_stage.listEvents.Add(new _StageEvent
				{
					id_src_path = (int)ev["src"],
					idx_event_point = (int)ev["point"],
					strEventMonId = (string)ev["mon"],
					id_dest_path = (int)ev["dest"]
				});
				// Event monsters count toward the preload list too.
				add_name((string)ev["mon"]);
			}
		}

		m_stage.listWaves = new List<_StageWave>();
		for (int i = 0; i < data["listWaves"].Count; i++)
			m_stage.listWaves.Add(read_wave(data["listWaves"][i]));

		m_stage.firstReward = read_reward(of_difficulty(data["firstReward"], _difficulty));
		m_stage.defaultReward = read_reward(data["defaultReward"]);
		m_stage.randomReward = read_reward(data["randomReward"]);
	}

	_StageWave read_wave(JsonData _wave)
	{
		_StageWave wave = new _StageWave();
		wave.fTimeScale = _wave.ContainsKey("fTimeScale") ? to_float(_wave["fTimeScale"]) : 1f;
		wave.listPathAttacks = new List<_StagePathAttack>();

		int lastPath = -1, lastAttack = -1;
		float lastDelay = -1f;
		for (int i = 0; i < _wave["paths"].Count; i++)
		{
			JsonData path = _wave["paths"][i];
			_StagePathAttack pa = new _StagePathAttack { id = (int)path["id"], listAttacks = new List<_StageAttack>() };
			for (int j = 0; j < path["attacks"].Count; j++)
			{
				_StageAttack attack = new _StageAttack
				{
					fDelay = to_float(path["attacks"][j][0]),
					strMonName = (string)path["attacks"][j][1]
				};
				// Strictly greater, so among equal delays the first one read stays marked;
				// starting at -1 lets a 0 delay count.
				if (attack.fDelay > lastDelay)
				{
					lastDelay = attack.fDelay;
					lastPath = i;
					lastAttack = j;
				}
				pa.listAttacks.Add(attack);
				add_name(attack.strMonName);
			}
			wave.listPathAttacks.Add(pa);
		}

		if (lastPath >= 0)
		{
			// Copied out, flagged and stored back, which works whether _StageAttack is a struct or
			// a class.
			List<_StageAttack> attacks = wave.listPathAttacks[lastPath].listAttacks;
			_StageAttack last = attacks[lastAttack];
			last.isLastAttackInThisWave = true;
			attacks[lastAttack] = last;
		}
		return wave;
	}

	_StageReward read_reward(JsonData _list)
	{
		// Round-trips through JSON text to map the entries onto _SubReward.
		return new _StageReward { subItem = JsonMapper.ToObject<List<_SubReward>>(_list.ToJson()) };
	}

	void add_name(string _name)
	{
		m_dicName.TryGetValue(_name, out int count);
		m_dicName[_name] = count + 1;
	}

	static JsonData of_difficulty(JsonData _list, int _difficulty)
	{
		// e.g. 3 entries and difficulty 4 read index 2; the list needs at least one entry.
		return _list[Mathf.Min(_difficulty, _list.Count - 1)];
	}

	static float to_float(JsonData _value)
	{
		// LitJson keeps whole numbers as ints, so 2 and 2.5 must be read differently.
		return _value.IsInt ? (int)_value : (float)(double)_value;
	}
}
