using UnityEngine;

/// <summary>
/// Builds the Actor that plays a cast member on a Stage.
/// </summary>
public interface ActorFactory
{
	Actor Create(CastMember castMember);
}
