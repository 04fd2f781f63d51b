// Stands in for the anti-cheat plug-in's ObscuredFloat: a float whose bits are kept XOR-masked in memory.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	public struct ObscuredFloat
	{
		int m_key;
		int m_hidden;

		float value => BitConverter.Int32BitsToSingle(m_hidden ^ m_key);

		public static implicit operator ObscuredFloat(float v)
		{
			ObscuredFloat o;
			o.m_key = Random.Shared.Next();
			o.m_hidden = BitConverter.SingleToInt32Bits(v) ^ o.m_key;
			return o;
		}
		public static implicit operator float(ObscuredFloat o) => o.value;

		public override string ToString() => value.ToString();
		public override bool Equals(object obj) => obj is ObscuredFloat o && o.value.Equals(value);
		public override int GetHashCode() => value.GetHashCode();
	}
}
