using UnityEngine;
using System.IO;
using Newtonsoft.Json;

/// <summary>
/// Json.NET in and out of strings and files. With TypeNameHandling.Auto, objects whose type is not
/// the declared one carry "$type": "Name, Assembly-CSharp".
/// </summary>
public static class JsonHelper
{
	public static JsonSerializerSettings PolymorphicSettings(TypeNameHandling typeNameHandling)
	{
		JsonSerializerSettings settings = new JsonSerializerSettings();
		settings.TypeNameHandling = typeNameHandling;
		return settings;
	}

	public static T DeserializeJson<T>(string json, JsonSerializerSettings settings)
	{
		return JsonConvert.DeserializeObject<T>(json, settings);
	}

	public static T DeserializeJsonFromPath<T>(string path, JsonSerializerSettings settings)
	{
		return DeserializeJson<T>(File.ReadAllText(path), settings);
	}

	public static string SerializeToJson<T>(T value, JsonSerializerSettings settings)
	{
		return JsonConvert.SerializeObject(value, typeof(T), settings);
	}

	/// <summary>
	/// Writes the JSON to path, making its folder first if needed.
	/// </summary>
	public static void SerializeToJsonAtPath<T>(T value, string path, JsonSerializerSettings settings)
	{
		string folder = Path.GetDirectoryName(path);
		if (!string.IsNullOrEmpty(folder))
		{
			Directory.CreateDirectory(folder);
		}
		File.WriteAllText(path, SerializeToJson(value, settings));
	}
}
