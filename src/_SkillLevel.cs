// A level of a _TowerSkill.
public struct _SkillLevel
{
}
