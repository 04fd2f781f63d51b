// Stands in for the anti-cheat plug-in's ObscuredUInt: a uint kept XOR-masked in memory.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	public struct ObscuredUInt
	{
		uint m_key;
		uint m_hidden;

		uint value => m_hidden ^ m_key;

		public static implicit operator ObscuredUInt(uint v)
		{
			ObscuredUInt o;
			o.m_key = (uint)Random.Shared.Next();
			o.m_hidden = v ^ o.m_key;
			return o;
		}
		public static implicit operator uint(ObscuredUInt o) => o.value;

		public override string ToString() => value.ToString();
		public override bool Equals(object obj) => obj is ObscuredUInt o && o.value == value;
		public override int GetHashCode() => value.GetHashCode();
	}
}
