/*
 * Wraps a Unity AssetBundle that supplies a performer prefab and its animation clips.
 * ChangePerformer instantiates the performer and caches its Animation component. The Play methods
 * then load a clip by name, attach it to that component and play it, so ChangePerformer must run
 * before any Play call. PauseAnimation freezes the current clip by zeroing its state speed and
 * restores the saved speed on resume. Dispose destroys the performer instance but does not unload
 * the bundle.
 */
using System;
using UnityEngine;

public class TGAssetBundle : IDisposable
{
	private bool _isPaused;
	private float previousAnimationSpeed = 1f;

	public TGAssetBundle(AssetBundle bundle)
	{
		this.Bundle = bundle;
	}

	public AssetBundle Bundle { get; private set; }
	public GameObject Performer { get; private set; }
	public Animation Animator { get; private set; }

	public void PauseAnimation(bool paused)
    {
        // Returns quietly when there is no animator, and a repeated call with the same value is
        // ignored, so a second pause cannot overwrite the saved speed with 0.
        if (!Animator)
        {
            return;
        }

        if (this._isPaused == paused)
        {
            return;
        }

        this._isPaused = paused;

        foreach (AnimationState state in this.Animator)
        {
            // Only the state of the clip set by LoadClip changes; other states keep their speed.
            if (state.clip == this.Animator.clip)
            {
                if (paused)
                {
                    // If the state ran at 1.5, pausing stores 1.5 and sets the speed to 0;
                    // resuming restores 1.5.
                    this.previousAnimationSpeed = state.speed;
                    state.speed = 0;
                }
                else
                {
                    state.speed = this.previousAnimationSpeed;
                }

                break;
            }
        }
    }

    public void ChangePerformer(Character character)
    {
        if (this.Performer != null)
        {
            // The previous instance is destroyed first so that only one performer exists at a
            // time.
            UnityEngine.Object.Destroy(Performer);
        }

        GameObject perfObj = this.LoadAsset<GameObject>(character.id);
        if (perfObj == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("No character with ID '" + character.id + "' was found in the bundle");
            }
            // Fall back to the first asset in the bundle
            object[] assets = Bundle.LoadAll();
            perfObj = assets[0] as GameObject;
        }

        this.Performer = (GameObject)UnityEngine.Object.Instantiate(perfObj);
        // The Animation component is searched in the instance's children, so it may sit below the
        // root object.
        this.Animator = this.Performer.GetComponentInChildren<Animation>();
    }

    public void PlayMotion(string clipName)
    {
        // Clearing the flag keeps a later PauseAnimation(true) from being skipped as a repeat.
        this._isPaused = false;

        LoadClip(clipName);
        this.Animator.Play();
    }

    public void PlayMotionWithRandomIntro(string clipName)
    {
        this._isPaused = false;

        // The intro starts playing first, then LoadClip makes the requested clip current and
        // PlayQueued starts it once the intro finishes.
        PlayRandomIntro();
        LoadClip(clipName);
		this.Animator.PlayQueued(clipName);
	}

	public void PlayIntro(int index)
    {
        this._isPaused = false;

        LoadClip("Intro0" + index);
        this.Animator.Play();
    }

    public void PlayRandomIntro()
    {
        // Integer Random.Range excludes the upper bound, so the index is 1, 2 or 3 and the clip is
        // Intro01, Intro02 or Intro03.
        PlayIntro(UnityEngine.Random.Range(1, 4));
    }

    public void PlayVictory()
    {
        this._isPaused = false;

        LoadClip("Victory");
        this.Animator.Play();
    }

    public void PlayDefeat()
    {
        this._isPaused = false;

        LoadClip("Defeat");
        this.Animator.Play();
    }

    private void LoadClip(string clipName)
    {
        // The speed saved by an earlier pause is reset, so resuming after a new clip plays at
        // normal speed.
        this.previousAnimationSpeed = 1f;

        AnimationClip clip = this.LoadAsset<AnimationClip>(clipName);

        if (!this.Performer)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("No performer is loaded in the CharadeAssetBundle.");
            }

            return;
        }

        if (clip == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("No animation clip named '" + clipName + "' was found in the bundle");
            }

            return;
        }

        // Clips whose names contain "Charade_" loop; all others play once.
        if (clip.name.Contains("Charade_"))
        {
            clip.wrapMode = WrapMode.Loop;
        }
        else
        {
            clip.wrapMode = WrapMode.Once;
        }

        // The clip is registered under its own name and made the default, which Play() starts and
        // PauseAnimation looks for.
        this.Animator.AddClip(clip, clip.name);
        this.Animator.clip = clip;
    }

    private T LoadAsset<T>(string name) where T : UnityEngine.Object
    {
        // Returns null when the bundle lacks the name, logging the error only in development
        // builds.
        if (!Bundle.Contains(name))
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("The bundle " + this.Bundle.name + ", does not contain the asset " + name);
            }

            return null;
        }

        // An asset of another type under the same name gives null through the as cast.
        return this.Bundle.Load(name, typeof(T)) as T;
    }

	public void Dispose()
	{
		// Only the instantiated performer is destroyed; the AssetBundle itself is left loaded.
		UnityEngine.Object.Destroy(this.Performer);
	}
}
