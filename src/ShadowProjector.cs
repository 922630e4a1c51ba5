/*
 * Keeps a projector at a fixed offset and rotation from a target and deactivates itself once the
 * target's GameObject is inactive.
 */
using UnityEngine;

namespace Telolet {
    public class ShadowProjector : ControllableObject {
        public Projector projector;
        public DynamicShadowProjector.DrawTargetObject drawer;
        public Transform target;

        public Vector3 offset;
        public Vector3 rotation;

        public void Recycle(Transform target, float size) {
            this.target = target;
            projector.orthographicSize = size;

            drawer.target = target;
            // Places the projector at once rather than waiting for the next OnPreCull.
            OnPreCull();
        }

        void OnPreCull() {
            if (!target.gameObject.activeSelf) {
                gameObject.SetActive(false);
            }

            transform.position = target.position + offset;
            transform.rotation = Quaternion.Euler(rotation);
        }
    }
}
