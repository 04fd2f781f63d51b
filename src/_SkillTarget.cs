// How far a skill reaches for its main target, one entry per level.
public struct _SkillTarget
{
	public float[] fRx;
}
