// Stand-in for the MiniJSON script: JSON text to Dictionary<string,object>, List<object>, string, long, double, bool or null.
using System.Collections.Generic;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		// Returns null when the text is not JSON.
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try {
				using var doc = JsonDocument.Parse(json);
				return convert(doc.RootElement);
			}
			catch (JsonException) {
				return null;
			}
		}

		static object convert(JsonElement e)
		{
			switch (e.ValueKind) {
				case JsonValueKind.Object:
					var dic = new Dictionary<string, object>();
					foreach (var p in e.EnumerateObject()) dic[p.Name] = convert(p.Value);
					return dic;
				case JsonValueKind.Array:
					var list = new List<object>();
					foreach (var v in e.EnumerateArray()) list.Add(convert(v));
					return list;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}
	}
}
