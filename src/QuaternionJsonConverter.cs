/*
 * Converts a Quaternion to and from a JSON object that holds its four components under the
 * property names x, y, z and w.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Writes a Quaternion as {"x":..,"y":..,"z":..,"w":..}.
/// </summary>
public class QuaternionJsonConverter : JsonConverter<Quaternion>
{
	public override void WriteJson(JsonWriter writer, Quaternion value, JsonSerializer serializer)
	{
		writer.WriteStartObject();
		writer.WritePropertyName("x");
		writer.WriteValue(value.x);
		writer.WritePropertyName("y");
		writer.WriteValue(value.y);
		writer.WritePropertyName("z");
		writer.WriteValue(value.z);
		writer.WritePropertyName("w");
		writer.WriteValue(value.w);
		writer.WriteEndObject();
	}

	public override Quaternion ReadJson(JsonReader reader, System.Type objectType, Quaternion existingValue, bool hasExistingValue, JsonSerializer serializer)
	{
		// A JSON null reads as the identity rotation rather than the all-zero default struct,
		// which is not a valid rotation.
		if (reader.TokenType == JsonToken.Null)
		{
			return Quaternion.identity;
		}
		JObject o = JObject.Load(reader);
		// Each component is cast straight to float, so a missing property makes the read throw
		// instead of defaulting to zero.
		return new Quaternion((float)o["x"], (float)o["y"], (float)o["z"], (float)o["w"]);
	}
}
