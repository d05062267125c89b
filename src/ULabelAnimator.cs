/*
 * Cycles a widget's icon through numbered textures on a repeating delayed call, restoring the icon
 * it had before once stopped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Image animator. You give a list of textures and it updates image content of the
/// target to animate.
/// </summary>
public class ULabelAnimator
{
	private List<Texture> IconList;
	private int currentFrame;
	private Texture BaseIcon;

	private DelayedCall animationCall;

	public ULabelAnimator (UGUIContentsWidget target)
	{
		Target = target;
		IconList = new List<Texture> ();
		currentFrame = 0;
	}

	public float FrameRate {
		get;
		set;
	}

	public UGUIContentsWidget Target {
		get;
		set;
	}

	/// <summary>
	/// Appends baseName0, baseName1 and so on, stopping at the first missing index after 0; index 0
	/// alone may be missing.
	/// </summary>
	public void LoadTextures (string baseName)
	{
		int i = 0;
		while (true) {
			string path = baseName + i;
			var texture = ResourceLocator.FindResource<Texture> (path);
			if (texture != null)
				IconList.Add (texture);
			else if (i != 0)
				break;
			++i;
		}
	}

	void DisplayNextFrame ()
	{
		if (currentFrame < IconList.Count)
			Target.Icon = IconList [currentFrame];
		++currentFrame;
		// After the last frame one more tick leaves the icon as it is before wrapping; with 3
		// frames the ticks show 0, 1, 2, 2, 0.
		if (currentFrame > IconList.Count)
			currentFrame = 0;
	}

	public void StartAnimation ()
	{
		BaseIcon = Target.Icon;
		currentFrame = 0;
		DisplayNextFrame ();
		// The delay is 1/FrameRate, so FrameRate must be set first; 10 gives 0.1 s.
		animationCall = new DelayedCall (1.0f / FrameRate, DisplayNextFrame);
		animationCall.oneShot = false;
	}

	public void StopAnimation ()
	{
		if (animationCall != null) {
			animationCall.Cancel ();
			animationCall = null;
		}

		if (BaseIcon != null) {
			Target.Icon = BaseIcon;
			BaseIcon = null;
		}
	}
}
