using LitJson;

/// <summary>
/// Reads a JSON text into LitJson data.
/// </summary>
public static class JSONParser
{
	public static JsonData Read(string _json)
	{
		return JsonMapper.ToObject(_json);
	}
}
