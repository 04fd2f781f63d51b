// Stands in for the anti-cheat plug-in's ObscuredBool: a bool kept masked in memory.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	public struct ObscuredBool
	{
		int m_key;
		int m_hidden;

		bool value => m_hidden != m_key;

		public static implicit operator ObscuredBool(bool v)
		{
			ObscuredBool o;
			o.m_key = Random.Shared.Next();
			o.m_hidden = v ? ~o.m_key : o.m_key;
			return o;
		}
		public static implicit operator bool(ObscuredBool o) => o.value;

		public override string ToString() => value.ToString();
		public override bool Equals(object obj) => obj is ObscuredBool o && o.value == value;
		public override int GetHashCode() => value.GetHashCode();
	}
}
