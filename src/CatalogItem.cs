/*
 * Base catalog entry with id, name, description, tags and an optional entitlement. The
 * entitlement's concrete type is read from JSON type metadata. Unlock sets isUnlocked and also
 * unlocks the entitlement when one is present.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
[JsonObject(MemberSerialization.OptOut)]
public class CatalogItem
{
	[JsonProperty]
	public string id;
	[JsonProperty]
	public string name;

	[JsonProperty]
	public string description;
	[JsonProperty(TypeNameHandling = TypeNameHandling.Auto, NullValueHandling = NullValueHandling.Ignore)]
	public Entitlement entitlement;


	[JsonIgnore]
	public bool isUnlocked;

	[JsonProperty]
	public List<string> tags = new List<string>();

	virtual public void Unlock()
	{
		isUnlocked = true;
		if (entitlement != null)
			entitlement.Unlock();
	}
}
