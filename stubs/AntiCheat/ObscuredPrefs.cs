// Stands in for the anti-cheat plug-in's ObscuredPrefs: PlayerPrefs under masked keys with masked, checked values.
using System;
using System.Text;
using CodeStage.AntiCheat.Detectors;
using CodeStage.AntiCheat.Storage;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public static class ObscuredPrefs
	{
		const byte TYPE_INT = 1;
		const byte TYPE_STRING = 2;

		public static string CryptoKey = "ObscuredPrefs";
		public static DetectionHandler onAlterationDetected;
		public static DetectionHandler onPossibleForeignSavesDetected;

		static void set(string key, byte type, byte[] data)
		{
			PlayerPrefs.SetString(PrefsCipher.Name(key, CryptoKey), PrefsCipher.Encode(PrefsCipher.Seal(key, type, data), CryptoKey));
		}

		static byte[] get(string key, byte type)
		{
			string storedKey = PrefsCipher.Name(key, CryptoKey);
			if (!PlayerPrefs.HasKey(storedKey))
				return null;
			// A save sealed on another device is still returned after the callback; this stub has
			// no device-lock setting, while the plug-in can refuse such saves when locked to the
			// device.
			bool foreign;
			byte[] data = PrefsCipher.Open(key, type, PrefsCipher.Decode(PlayerPrefs.GetString(storedKey, string.Empty), CryptoKey), out foreign);
			if (data == null)
				onAlterationDetected?.Invoke();
			else if (foreign)
				onPossibleForeignSavesDetected?.Invoke();
			return data;
		}

		public static void SetInt(string key, int value) => set(key, TYPE_INT, BitConverter.GetBytes(value));

		public static int GetInt(string key, int defaultValue = 0)
		{
			byte[] data = get(key, TYPE_INT);
			return data != null && data.Length == 4 ? BitConverter.ToInt32(data, 0) : defaultValue;
		}

		public static void SetString(string key, string value) => set(key, TYPE_STRING, Encoding.UTF8.GetBytes(value));

		public static string GetString(string key, string defaultValue)
		{
			byte[] data = get(key, TYPE_STRING);
			return data != null ? Encoding.UTF8.GetString(data) : defaultValue;
		}

		public static void Save() => PlayerPrefs.Save();
	}
}
