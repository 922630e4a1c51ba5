/*
 * Marks tree props as a ControllableObject type that adds no members.
 */
using UnityEngine;

namespace Telolet {
	public class PropTree : ControllableObject {
	}
}
