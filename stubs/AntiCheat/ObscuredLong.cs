// Stands in for the anti-cheat plug-in's ObscuredLong: a long kept XOR-masked in memory.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	public struct ObscuredLong
	{
		long m_key;
		long m_hidden;

		long value => m_hidden ^ m_key;

		public static implicit operator ObscuredLong(long v)
		{
			ObscuredLong o;
			o.m_key = Random.Shared.NextInt64();
			o.m_hidden = v ^ o.m_key;
			return o;
		}
		public static implicit operator long(ObscuredLong o) => o.value;

		public override string ToString() => value.ToString();
		public override bool Equals(object obj) => obj is ObscuredLong o && o.value == value;
		public override int GetHashCode() => value.GetHashCode();
	}
}
