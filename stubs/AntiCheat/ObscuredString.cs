// Stands in for the anti-cheat plug-in's ObscuredString: a string whose characters are kept XOR-masked in memory.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	public sealed class ObscuredString
	{
		// Kept as numbers: a masked character may be half a surrogate pair, which serialization refuses or garbles as a char.
		readonly ushort m_key;
		readonly ushort[] m_hidden;

		ObscuredString(string v)
		{
			m_key = (ushort)Random.Shared.Next(1, ushort.MaxValue);
			m_hidden = new ushort[v.Length];
			for (int i = 0; i < v.Length; i++)
				m_hidden[i] = (ushort)(v[i] ^ (ushort)(m_key + i));
		}

		string value
		{
			get
			{
				var chars = new char[m_hidden.Length];
				for (int i = 0; i < chars.Length; i++)
					chars[i] = (char)(m_hidden[i] ^ (ushort)(m_key + i));
				return new string(chars);
			}
		}

		public static implicit operator ObscuredString(string v) => v == null ? null : new ObscuredString(v);
		public static implicit operator string(ObscuredString o) => o?.value;

		public int Length => m_hidden.Length;
		public string Substring(int startIndex, int length) => value.Substring(startIndex, length);

		public override string ToString() => value;
		public override bool Equals(object obj) => obj is ObscuredString o && o.value == value;
		public override int GetHashCode() => value.GetHashCode();
	}
}
