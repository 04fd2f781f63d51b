using UnityEngine;
using LitJson;
using CodeStage.AntiCheat.ObscuredTypes;

// Reads a JSON table under Resources into typed rows; JSON keys are the rows' field names.
public static class DataTable
{
	static DataTable()
	{
		JsonMapper.RegisterImporter<int, ObscuredInt>(v => v);
		JsonMapper.RegisterImporter<int, ObscuredFloat>(v => (float)v);
		JsonMapper.RegisterImporter<double, ObscuredFloat>(v => (float)v);
	}

	public static T load<T>(string _path)
	{
		return JsonMapper.ToObject<T>(Resources.Load<TextAsset>(_path).text);
	}
}
