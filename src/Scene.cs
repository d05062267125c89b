/*
 * A scene pairs a cast with its direction; both start empty.
 */
using UnityEngine;

public class Scene
{
	public Cast Cast = new Cast();
	public Direction Direction = new Direction();
}
