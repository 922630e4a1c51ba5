/*
 * Base for menus that ease the main camera toward a per-menu position, closing 10% of the gap per
 * UpdateCamera call.
 */
using UnityEngine;

namespace Telolet.UI {
    public class MenuBase : MonoBehaviour {
        public Camera mainCamera;
        public Vector3 cameraPosition;

        public void UpdateCamera() {
            mainCamera.transform.position = Vector3.Lerp(mainCamera.transform.position, cameraPosition, 0.1f);
        }
    }
}
