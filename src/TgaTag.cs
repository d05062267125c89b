/*
 * A timed speech tag, with a name, an offset and a duration in milliseconds, parsed from a JSON
 * array.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class TgaTag {
	public string name;
	public int offsetMs;
	public int durationMs;

	public static float GetTimeLengthMS(TgaTag[] visemes) {
		float result = 0;
		if (visemes != null && visemes.Length > 0) {
			// The length is the last tag's end: offset 500 plus duration 120 gives 620.
			result = visemes[visemes.Length-1].offsetMs + visemes[visemes.Length-1].durationMs;
		}
		return result;
	}

	public static TgaTag[] ParseFromJSON(string json) {
		TgaTag[] tags = JsonConvert.DeserializeObject<TgaTag[]>(json);
		return tags;
	}
}
