using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Character customization.
///
/// A customization is an 3d representation that is added to specialty character slots specified in the id field.
/// These objects aren't the actual 3d models but rather lightweight data objects to get the path to resource and
/// attach points to specified slots on the character.
/// </summary>
public class CharacterCustomizationItem : CatalogItem
{
	/// <summary>
	/// Character to attach to
	/// </summary>
	public string character = string.Empty;

	/// <summary>
	/// Slot on character to attach to
	/// </summary>
	public string category = string.Empty;


	[JsonIgnore]
	public Texture2D thumbnail;

	private GameObject _model;
	public GameObject Model {
		get { return _model; }
		set {
			_model = value;
			if ( _model != null )
				this.id = _model.name;
		}
	}

	public static new CharacterCustomizationItem CreateFromJson( string json )
	{
		return JsonConvert.DeserializeObject<CharacterCustomizationItem>( json );
	}
}
