using System.Collections.Generic;

public struct _UnitInfo
{
	public string weapon;
	public bool activeTouch;
	public Dictionary<string, string> dicInfo;
	public _AgentSkill[] arrSkills;

	// Gives this copy its own skills (copies of the struct share the table's array) at _level: a
	// skill's "cooltime" growth entry for the level is added to its cool time.
	public void reset_data(int _level)
	{
		arrSkills = (_AgentSkill[])arrSkills.Clone();
		for (int i = 0; i < arrSkills.Length; i++)
		{
			if (null != arrSkills[i].growth && arrSkills[i].growth.ContainsKey("cooltime"))
				arrSkills[i].fCoolTime += _UnitStat.at(arrSkills[i].growth["cooltime"], _level);
		}
	}
}
