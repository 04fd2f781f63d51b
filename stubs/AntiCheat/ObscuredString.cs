// Stands in for the anti-cheat plug-in's ObscuredString: a string whose characters are kept XOR-masked in memory.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	public sealed class ObscuredString
	{
		readonly char m_key;
		readonly char[] m_hidden;

		ObscuredString(string v)
		{
			m_key = (char)Random.Shared.Next(1, char.MaxValue);
			m_hidden = mask(v.ToCharArray());
		}

		char[] mask(char[] chars)
		{
			for (int i = 0; i < chars.Length; i++)
				chars[i] ^= (char)(m_key + i);
			return chars;
		}

		string value => new string(mask((char[])m_hidden.Clone()));

		public static implicit operator ObscuredString(string v) => v == null ? null : new ObscuredString(v);
		public static implicit operator string(ObscuredString o) => o?.value;

		public int Length => m_hidden.Length;
		public string Substring(int startIndex, int length) => value.Substring(startIndex, length);

		public override string ToString() => value;
		public override bool Equals(object obj) => obj is ObscuredString o && o.value == value;
		public override int GetHashCode() => value.GetHashCode();
	}
}
