/*
 * Marks mountain props as a ControllableObject type that adds no members.
 */
using UnityEngine;

namespace Telolet {
	public class PropMountain : ControllableObject {
	}
}
