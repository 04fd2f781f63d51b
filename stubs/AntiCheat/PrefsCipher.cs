// Stands in for the anti-cheat plug-in's prefs storage scheme: key-XOR plus base64, with a type tag, device tag and checksum.
using System;
using System.Security.Cryptography;
using System.Text;

namespace CodeStage.AntiCheat.Storage
{
	public static class PrefsCipher
	{
		static readonly byte[] s_device = tag(Environment.MachineName);

		static byte[] tag(string text) => SHA256.HashData(Encoding.UTF8.GetBytes(text))[..4];

		static byte[] xor(byte[] data, string cryptoKey)
		{
			byte[] key = Encoding.UTF8.GetBytes(string.IsNullOrEmpty(cryptoKey) ? "-" : cryptoKey);
			for (int i = 0; i < data.Length; i++)
				data[i] ^= key[i % key.Length];
			return data;
		}

		public static string Name(string key, string cryptoKey) => Convert.ToHexString(xor(Encoding.UTF8.GetBytes(key), cryptoKey));

		public static string Encode(byte[] data, string cryptoKey) => Convert.ToBase64String(xor((byte[])data.Clone(), cryptoKey));

		public static byte[] Decode(string text, string cryptoKey)
		{
			try { return xor(Convert.FromBase64String(text), cryptoKey); }
			catch (FormatException) { return null; }
		}

		// Layout: type(1) device(4) data(n) check(4); check covers the pref's name and everything before it.
		static byte[] check(string name, byte[] body, int length)
		{
			return tag(name + ":" + Convert.ToBase64String(body, 0, length));
		}

		public static byte[] Seal(string name, byte type, byte[] data)
		{
			byte[] body = new byte[9 + data.Length];
			body[0] = type;
			s_device.CopyTo(body, 1);
			data.CopyTo(body, 5);
			check(name, body, 5 + data.Length).CopyTo(body, 5 + data.Length);
			return body;
		}

		// Returns the data, or null when the body is damaged, altered or of another type.
		public static byte[] Open(string name, byte type, byte[] body, out bool foreign)
		{
			foreign = false;
			if (body == null || body.Length < 9 || body[0] != type)
				return null;
			int n = body.Length - 4;
			if (!check(name, body, n).AsSpan().SequenceEqual(body.AsSpan(n)))
				return null;
			foreign = !body.AsSpan(1, 4).SequenceEqual(s_device);
			return body[5..n];
		}
	}
}
