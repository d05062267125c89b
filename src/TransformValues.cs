using UnityEngine;

/// <summary>
/// A saved pose: world position and rotation, and local scale. A class, so a pose handed out can
/// be changed in place by whoever holds it.
/// </summary>
public class TransformValues
{
	public Vector3 position;
	public Quaternion rotation;
	private Vector3 scale;

	public TransformValues(Transform t)
	{
		position = t.position;
		rotation = t.rotation;
		scale = t.localScale;
	}

	public TransformValues(Vector3 position, Quaternion rotation, Vector3 scale)
	{
		this.position = position;
		this.rotation = rotation;
		this.scale = scale;
	}

	/// <summary>
	/// Puts the saved pose back on t.
	/// </summary>
	public void Assign(Transform t)
	{
		t.position = position;
		t.rotation = rotation;
		t.localScale = scale;
	}
}
