/*
 * Describes one character in the cast: a settable scene model whose object name becomes the member
 * id, plus voice, head size, asset and customization fields for XML serialization, and a factory
 * that reads only the id and name from an XML node.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Character: ObjectCastMember {
	[XmlIgnore]
	private GameObject _model;
	[XmlIgnore]
	public GameObject Model {
		get {
			return _model;
		}
		set {
			// Setting null stores null but leaves the previous id unchanged.
			_model = value;
			if (_model != null) {
				id = _model.name;
			}
		}
	}
	
	// These are character only 
	public string Voice = string.Empty;
	public float HeadSize = 1;
	public string Asset = string.Empty;
	public Dictionary<string,string> Customization = new Dictionary<string, string>(); 	
		
	// we need an empty constructor for serialization
	public Character() {
	}
	
	public static Character CreateFromXml(XMLNode node) {
		var character = new Character();
		character.id = node.GetValue("Id>0>_text");
		character.Name = node.GetValue("Name>0>_text");
		return character;
	}
	
	override protected string GetResourceType () {
		return "character";
	}
}
