/*
 * ActorState for cube objects, adding nothing to ObjectState.
 */
using UnityEngine;

public class CubeState : ObjectState
{
}
