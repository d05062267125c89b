using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Writes a reference to a scene GameObject as {"type": GameObjectTypeName, "name": its name};
/// reading finds the active object of that name, or gives null.
/// </summary>
public class GameObjectJsonConverter : JsonConverter<GameObject>
{
	protected virtual string GameObjectTypeName
	{
		get { return "gameobject"; }
	}

	public override void WriteJson(JsonWriter writer, GameObject value, JsonSerializer serializer)
	{
		if (value == null)
		{
			writer.WriteNull();
			return;
		}
		writer.WriteStartObject();
		writer.WritePropertyName("type");
		writer.WriteValue(GameObjectTypeName);
		writer.WritePropertyName("name");
		writer.WriteValue(value.name);
		writer.WriteEndObject();
	}

	public override GameObject ReadJson(JsonReader reader, System.Type objectType, GameObject existingValue, bool hasExistingValue, JsonSerializer serializer)
	{
		if (reader.TokenType == JsonToken.Null)
		{
			return null;
		}
		JObject o = JObject.Load(reader);
		string name = (string)o["name"];
		return string.IsNullOrEmpty(name) ? null : GameObject.Find(name);
	}
}
