using Newtonsoft.Json;
using JsonSubTypes;

/// <summary>
/// Features flag extended functionality for an asset pack that the app should check for.
/// They can be extended be defining your own subclasses, deserializing correctly, and then checking for the subclass in the app.
/// This should provide a very flexiable way to extend the functionality of the game at any time and send notifications to all users.
/// </summary>
public class FeatureItem : CatalogItem
{
	public FeatureItem( string feature_name )
	{
		this.name = feature_name;
		this.id = TextHelper.GenerateSlug( this.name );
	}

	public FeatureItem()
	{
	}
}
