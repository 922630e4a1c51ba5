/*
 * Marks obstacle objects as a ControllableObject type that adds no members.
 */
using UnityEngine;

namespace Telolet {
	public class Obstacle : ControllableObject {
	}
}
