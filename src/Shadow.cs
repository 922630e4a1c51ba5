/*
 * Keeps this object at the target's position plus an offset each frame, lying flat at 90° about X
 * and turning only with the target's yaw.
 */
using UnityEngine;

namespace Telolet {
    public class Shadow : MonoBehaviour {
        public Transform target;
        public Vector3 offset;

        void Update() {
            if (target == null) {
                return;
            }

            transform.position = target.position + offset;
            transform.rotation = Quaternion.Euler(90f, target.rotation.eulerAngles.y, 0f);
        }
    }
}
