/*
 * Culls with a wider field of view than it renders with, so objects just outside the drawn view
 * are kept, and sets a custom cull distance for one layer.
 */
using UnityEngine;

namespace Telolet
{
    [RequireComponent(typeof(Camera))]
    public class CurvedCamera : MonoBehaviour
    {
        public Camera camera;
        public float preCullFOV;
        public float FOV;

        void Reset()
        {
            camera = GetComponent<Camera>();
            preCullFOV = 90f;
            FOV = 60f;
        }

        void Start()
        {
            var distances = new float[32];
            // Zero entries use the far clip plane.
            distances[13] = Global.CurvedCameraCullDistance;
            camera.layerCullDistances = distances;
        }

        void OnPreCull()
        {
            camera.fieldOfView = preCullFOV;
        }

        void OnPreRender()
        {
            camera.fieldOfView = FOV;
        }
    }
}
