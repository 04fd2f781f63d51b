using UnityEngine;

/// <summary>
/// A gold pickup on the map: KgGameLogic.add_gold_from_farm pays m_reward unless already received.
/// </summary>
public class FarmGold : MonoBehaviour
{
	public int m_reward;
	[HideInInspector] public bool m_received = false;
}
