/*
 * Converts a Vector2 to and from a two-member JSON object for Json.NET; WriteJson and ReadJson use
 * the same member names, x and y.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Writes a Vector2 as {"x":..,"y":..}; only the components, not its derived properties.
/// </summary>
public class Vector2JsonConverter : JsonConverter<Vector2>
{
	public override void WriteJson(JsonWriter writer, Vector2 value, JsonSerializer serializer)
	{
		writer.WriteStartObject();
		writer.WritePropertyName("x");
		writer.WriteValue(value.x);
		writer.WritePropertyName("y");
		writer.WriteValue(value.y);
		writer.WriteEndObject();
	}

	public override Vector2 ReadJson(JsonReader reader, System.Type objectType, Vector2 existingValue, bool hasExistingValue, JsonSerializer serializer)
	{
		// A JSON null reads back as (0, 0) instead of failing.
		if (reader.TokenType == JsonToken.Null)
		{
			return Vector2.zero;
		}
		JObject o = JObject.Load(reader);
		// The whole object is loaded first, so x and y can come in any order.
		return new Vector2((float)o["x"], (float)o["y"]);
	}
}
