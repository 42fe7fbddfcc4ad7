/*
 * Enumeration of tween kinds: move, rotate, scale, shake, position, value, look, or all.
 */
using UnityEngine;

public enum iTweenFSMType
{
	all,
	move,
	rotate,
	scale,
	shake,
	position,
	value,
	look,
}
