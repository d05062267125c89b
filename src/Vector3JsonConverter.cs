/*
 * Round-trips a Vector3 through Json.NET as a three-member JSON object, with the same shape and
 * null handling as the Vector2 converter plus z.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Writes a Vector3 as {"x":..,"y":..,"z":..}; only the components, not its derived properties.
/// </summary>
public class Vector3JsonConverter : JsonConverter<Vector3>
{
	public override void WriteJson(JsonWriter writer, Vector3 value, JsonSerializer serializer)
	{
		writer.WriteStartObject();
		writer.WritePropertyName("x");
		writer.WriteValue(value.x);
		writer.WritePropertyName("y");
		writer.WriteValue(value.y);
		writer.WritePropertyName("z");
		writer.WriteValue(value.z);
		writer.WriteEndObject();
	}

	public override Vector3 ReadJson(JsonReader reader, System.Type objectType, Vector3 existingValue, bool hasExistingValue, JsonSerializer serializer)
	{
		// A JSON null token becomes the origin instead of an error.
		if (reader.TokenType == JsonToken.Null)
		{
			return Vector3.zero;
		}
		JObject o = JObject.Load(reader);
		// Members are looked up by name, so their order in the object does not matter and any
		// extra members are skipped.
		return new Vector3((float)o["x"], (float)o["y"], (float)o["z"]);
	}
}
