using UnityEngine;

/// <summary>
/// Where the copy of an asset pack in use comes from: the device's download folder, the app
/// itself, or the catalog server.
/// </summary>
public enum PackLocation
{
	Local,
	Embedded,
	Remote
}
