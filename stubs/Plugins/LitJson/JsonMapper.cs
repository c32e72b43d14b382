// Stand-in for LitJson's JsonMapper (global namespace here): object <-> JSON text through System.Text.Json, public fields included.
using System.Text.Json;

public static class JsonMapper
{
	static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

	public static string ToJson(object obj)
	{
		return JsonSerializer.Serialize(obj, obj == null ? typeof(object) : obj.GetType(), options);
	}

	public static T ToObject<T>(string json)
	{
		return JsonSerializer.Deserialize<T>(json, options);
	}
}
