// Stands in for the anti-cheat plug-in's ObscuredString: a string whose characters are kept XOR-masked in memory.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	public sealed class ObscuredString
	{
		// Kept as numbers, not chars: a masked char can be half a surrogate pair, which a save file cannot hold.
		readonly ushort m_key;
		readonly ushort[] m_hidden;

		ObscuredString(string v)
		{
			m_key = (ushort)Random.Shared.Next(1, ushort.MaxValue);
			m_hidden = Array.ConvertAll(v.ToCharArray(), c => (ushort)c);
			mask(m_hidden);
		}

		ushort[] mask(ushort[] chars)
		{
			for (int i = 0; i < chars.Length; i++)
				chars[i] ^= (ushort)(m_key + i);
			return chars;
		}

		string value => new string(Array.ConvertAll(mask((ushort[])m_hidden.Clone()), c => (char)c));

		public static implicit operator ObscuredString(string v) => v == null ? null : new ObscuredString(v);
		public static implicit operator string(ObscuredString o) => o?.value;

		public int Length => m_hidden.Length;
		public string Substring(int startIndex, int length) => value.Substring(startIndex, length);

		public override string ToString() => value;
		public override bool Equals(object obj) => obj is ObscuredString o && o.value == value;
		public override int GetHashCode() => value.GetHashCode();
	}
}
