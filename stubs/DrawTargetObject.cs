// Stand-in for the Dynamic Shadow Projector renderer plug-in's DrawTargetObject, written for this project:
// a plain component that keeps its settings; nothing is drawn.
using UnityEngine;

namespace DynamicShadowProjector {
    public class DrawTargetObject : MonoBehaviour {
        public Transform target;
        public bool renderChildren;
    }
}
