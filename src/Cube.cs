/*
 * Cast member whose actor is built from the cube resource.
 */
using UnityEngine;

public class Cube : ObjectCastMember
{
	protected override string GetResourceType()
	{
		return "cube";
	}
}
