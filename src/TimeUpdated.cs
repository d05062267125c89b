using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base of everything driven by game time (delayed calls, interpolators). Registered objects get
/// Update(Time.time) once per UpdateTime() pass, in the order they registered.
/// </summary>
public abstract class TimeUpdated
{
	// Strong references: a registered object stays alive until it unregisters, even when its
	// creator dropped it.
	private static List<TimeUpdated> registered = new List<TimeUpdated>();

	/// <summary>
	/// Called once a frame. Objects registered during the pass start on the next one; objects
	/// unregistered during the pass are skipped.
	/// </summary>
	public static void UpdateTime()
	{
		float currentTime = Time.time;
		TimeUpdated[] snapshot = registered.ToArray();
		foreach (TimeUpdated item in snapshot)
		{
			if (registered.Contains(item))
			{
				item.Update(currentTime);
			}
		}
	}

	protected static void Register(TimeUpdated item)
	{
		if (!registered.Contains(item))
		{
			registered.Add(item);
		}
	}

	public static void Unregister(TimeUpdated item)
	{
		registered.Remove(item);
	}

	protected static bool IsRegistered(TimeUpdated item)
	{
		return registered.Contains(item);
	}

	protected abstract void Update(float currentTime);
}
