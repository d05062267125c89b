using UnityEngine;

/// <summary>
/// Builds the Activity that performs an action on a stage.
/// </summary>
public interface ActivityFactory
{
	Activity Create(Action action, Stage stage);
}
