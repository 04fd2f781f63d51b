// One monster of a wave: it leaves its path's portal fDelay seconds (times the wave's fTimeScale)
// after the wave starts. Exactly one attack per wave, the one spawned last, ends the wave.
public struct _StageAttack
{
	public float fDelay;
	public string strMonName;
	public bool isLastAttackInThisWave;
}
