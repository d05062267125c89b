using UnityEngine;
using System.Xml.Serialization;


public abstract class ActorState : MonoBehaviour
{
	/// <summary>
	/// Each subclass builds its own state from the given cast member.
	/// </summary>
	public abstract void Initialize (CastMember castMember);

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
