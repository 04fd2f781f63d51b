using System.Collections.Generic;

// A skill of a unit: its weapon, the bullet it fires (also the key of its function in funcs), its
// cool time, per-level growth added to its parameters, and its reach. isCritical is set per shot.
public struct _AgentSkill
{
	public string weapon;
	public string bullet;
	public float fCoolTime;
	public Dictionary<string, _FuncParam> funcs;
	public Dictionary<string, float[]> growth;
	public _SkillTarget mainTarget;
	public bool isCritical;
}
