using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Writes an AudioClip as its name; reading loads the clip of that name from Resources.
/// </summary>
public class AudioClipJsonConverter : JsonConverter<AudioClip>
{
	public override void WriteJson(JsonWriter writer, AudioClip value, JsonSerializer serializer)
	{
		if (value == null)
		{
			writer.WriteNull();
			return;
		}
		writer.WriteValue(value.name);
	}

	public override AudioClip ReadJson(JsonReader reader, System.Type objectType, AudioClip existingValue, bool hasExistingValue, JsonSerializer serializer)
	{
		if (reader.TokenType != JsonToken.String)
		{
			reader.Skip();
			return null;
		}
		string name = (string)reader.Value;
		return Resources.Load(name, typeof(AudioClip)) as AudioClip;
	}
}
