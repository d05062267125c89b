/*
 * Serializable list of cast members; each XML Member element becomes one entry.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

[Serializable]
public class Cast
{
	[XmlElement("Member")]
	public List<CastMember> Members = new List<CastMember>();
}
