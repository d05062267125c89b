using UnityEngine;

/// <summary>
/// A story state machine (a block or an event): made ready, started, and stopped.
/// </summary>
public interface FSM
{
	void InitFSM();
	void StartFSM();
	void StopFSM();
}
