// Stands in for the anti-cheat plug-in's ObscuredInt: an int kept XOR-masked in memory.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	public struct ObscuredInt
	{
		int m_key;
		int m_hidden;

		/// <summary>
		/// Reads back with no check against a fake copy, unlike the plug-in, which can report
		/// tampering through its cheating detector.
		/// </summary>
		int value => m_hidden ^ m_key;

		public static implicit operator ObscuredInt(int v)
		{
			ObscuredInt o;
			o.m_key = Random.Shared.Next();
			o.m_hidden = v ^ o.m_key;
			return o;
		}
		public static implicit operator int(ObscuredInt o) => o.value;
		public static explicit operator ObscuredFloat(ObscuredInt o) => o.value;

		public string ToString(string format) => value.ToString(format);
		public override string ToString() => value.ToString();
		public override bool Equals(object obj) => obj is ObscuredInt o && o.value == value;
		public override int GetHashCode() => value;
	}
}
