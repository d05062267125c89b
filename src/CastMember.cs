/*
 * Abstract cast entry with XML id and name; each subclass supplies the resource type for its
 * actor.
 */
using System.Xml.Serialization;

public abstract class CastMember
{
	[XmlElement("Id")]
	public string id;
	
	[XmlElement("Name")]
	public string Name = string.Empty;

	public string ResourceType { get { return GetResourceType(); } }

	protected abstract string GetResourceType();
}
