/*
 * Holds only an Animator reference and has no behaviour of its own.
 */
using UnityEngine;

namespace Telolet.UI {
    public class FeverText : MonoBehaviour {
        public Animator animator;
    }
}
