using UnityEngine;

/// <summary>
/// State of a story block or event; Unactivated is the default before it is started.
/// </summary>
public enum States
{
	Unactivated,
	Running,
	Delayed,
	Finished,
	Cancelled
}
