using UnityEngine;

namespace Five.UI
{
	/// <summary>
	/// Base of UI targets that take touches themselves (through the pointer handlers).
	/// </summary>
	public class Touchable : MonoBehaviour
	{
	}
}
