/*
 * Base component for a step: Setup, then Begin, then Advance each frame until IsFinished; by
 * default an activity finishes at once.
 */
using UnityEngine;

public abstract class Activity : MonoBehaviour
{
	public Action Action { get { return GetAction(); } }
	protected abstract Action GetAction();

	public abstract void Setup(Action action, Stage stage);

	void Update()
	{

	}

	void FixedUpate()
	{

	}

	public virtual void Begin()
	{

	}

	public virtual void Advance(float deltaTime)
	{

	}

	public virtual bool IsFinished()
	{
		return true;
	}
}
