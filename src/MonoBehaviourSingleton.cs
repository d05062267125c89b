using UnityEngine;

/// <summary>
/// Base of a component of which one lives at a time. Instance finds it in the scene, or makes a
/// GameObject named after T to hold it; that object is kept across level loads.
/// </summary>
public class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T sInstance;

	public static T Instance
	{
		get
		{
			T existing = Find();
			if (existing == null)
			{
				GameObject holder = new GameObject(typeof(T).Name);
				DontDestroyOnLoad(holder);
				sInstance = holder.AddComponent<T>();
			}
			return sInstance;
		}
	}

	/// <summary>
	/// Calls action with the instance only when one exists; never creates one.
	/// </summary>
	public static void IfExists(System.Action<T> action)
	{
		T existing = Find();
		if (existing != null)
		{
			action(existing);
		}
	}

	private static T Find()
	{
		if (sInstance == null)
		{
			sInstance = FindObjectOfType(typeof(T)) as T;
		}
		return sInstance;
	}
}
