/*
 * Serializable pair of a scene object and a 2D direction.
 */
using System;
using UnityEngine;

[Serializable]
public class XeldarAnimatedObject
{
	public GameObject Object;

	public Vector2 Direction;
}
