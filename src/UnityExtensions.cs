using UnityEngine;

/// <summary>
/// Extension methods on Unity types.
/// </summary>
public static class UnityExtensions
{
	/// <summary>
	/// The direct child of go with that name, active or not; null if there is none.
	/// </summary>
	public static GameObject FindImmediateChildWithName(this GameObject go, string name)
	{
		if (go == null || string.IsNullOrEmpty(name))
		{
			return null;
		}
		foreach (Transform child in go.transform)
		{
			if (child.name == name)
			{
				return child.gameObject;
			}
		}
		return null;
	}

	public static Rect Copy(this Rect r)
	{
		return new Rect(r.x, r.y, r.width, r.height);
	}

	/// <summary>
	/// The rect moved by (dx, dy); r itself is left as it is.
	/// </summary>
	public static Rect Translate(this Rect r, float dx, float dy)
	{
		return new Rect(r.x + dx, r.y + dy, r.width, r.height);
	}

	/// <summary>
	/// True when the rect covers no area (zero or negative width or height).
	/// </summary>
	public static bool Empty(this Rect r)
	{
		return r.width <= 0 || r.height <= 0;
	}
}
