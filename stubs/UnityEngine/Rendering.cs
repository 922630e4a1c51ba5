// Stand-in for the game engine's rendering-side types (values are kept, nothing is drawn), written for this project from its callers.
using System;
using System.Collections.Generic;
using System.Net;

namespace UnityEngine {
    public class Material : Object {
        public Color color = Color.white;

        public Material() { }
        /// <summary>
        /// Only name and color are copied; Unity copies the shader and every property.
        /// </summary>
        public Material(Material source) {
            name = source.name;
            color = source.color;
        }
    }

    public static class Shader {
        private static readonly Dictionary<string, float> globalFloats = new Dictionary<string, float>();

        public static void SetGlobalFloat(string name, float value) {
            globalFloats[name] = value;
        }
    }

    public static class RenderSettings {
        public static Material skybox = new Material { name = "Skybox" };
        public static Color ambientSkyColor = Color.white;
        public static Color fogColor = Color.white;
    }

    public class MeshRenderer : Component {
        public Material sharedMaterial;
        private Material ownMaterial;

        // The first read copies the shared material for this renderer; later reads give that copy.
        public Material material {
            get {
                if (ownMaterial == null || !ReferenceEquals(ownMaterial, sharedMaterial)) {
                    ownMaterial = sharedMaterial == null ? new Material() : new Material(sharedMaterial);
                    sharedMaterial = ownMaterial;
                }
                return ownMaterial;
            }
            set {
                sharedMaterial = value;
                ownMaterial = value;
            }
        }

        /// <summary>
        /// Bounds are always a unit box at the position; Unity takes them from the mesh.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.one);
    }

    public class Camera : Behaviour {
        public float fieldOfView = 60f;
        public float[] layerCullDistances = new float[32];

        public static Camera main {
            get {
                foreach (Camera camera in FindObjectsOfType<Camera>()) {
                    if (camera.enabled && camera.gameObject.CompareTag("MainCamera")) return camera;
                }
                return null;
            }
        }

        // fieldOfView is the vertical angle; the ray starts at the camera's position.
        public Ray ScreenPointToRay(Vector3 screenPos) {
            float aspect = (float)Screen.width / Screen.height;
            float tanHalf = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = (screenPos.x / Screen.width * 2f - 1f) * tanHalf * aspect;
            float y = (screenPos.y / Screen.height * 2f - 1f) * tanHalf;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
        }
    }

    public class Projector : Behaviour {
        public float orthographicSize = 10f;
    }

    public class Animator : Behaviour {
        public float speed = 1f;

        /// <summary>
        /// Rebind does nothing here; in Unity it rebinds animated properties and resets the
        /// Animator.
        /// </summary>
        public void Rebind() { }
    }

    public class ParticleSystem : Component {
        public struct Particle {
            public Vector3 position;
        }

        public struct MainModule {
            private readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public int maxParticles { get => system.maxParticles; set => system.maxParticles = value; }
        }

        public struct EmissionModule {
            private readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public float rateOverTimeMultiplier { get => system.rateOverTimeMultiplier; set => system.rateOverTimeMultiplier = value; }
        }

        /// <summary>
        /// Particles are only added by Emit and replaced by SetParticles; nothing moves, ages or
        /// spawns them over time, unlike Unity, where the emission rate adds particles each frame.
        /// </summary>
        private List<Particle> particles = new List<Particle>();
        private int maxParticles = 1000;
        private float rateOverTimeMultiplier = 10f;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public void Emit(int count) {
            for (int i = 0; i < count && particles.Count < maxParticles; i++) {
                particles.Add(new Particle { position = transform.position });
            }
        }

        public int GetParticles(Particle[] arr) {
            int count = Math.Min(particles.Count, arr.Length);
            particles.CopyTo(0, arr, 0, count);
            return count;
        }

        public void SetParticles(Particle[] arr, int size) {
            particles.Clear();
            for (int i = 0; i < size && i < arr.Length; i++) particles.Add(arr[i]);
        }
    }

    public class Texture2D : Object {
        private int width, height;

        // An 8x8 white baseline JPEG: one grey channel, one block whose DC value is white and no AC terms.
        private static readonly byte[] BlankJpeg = BuildBlankJpeg();

        public Texture2D(int width, int height) {
            this.width = width;
            this.height = height;
        }

        // There is no screen to read from, so the texture stays blank.
        public void ReadPixels(Rect source, int destX, int destY) { }

        public void Apply() { }

        /// <summary>
        /// Every texture encodes to the same 8x8 image whatever its size; Unity encodes the
        /// texture's own pixels.
        /// </summary>
        public byte[] EncodeToJPG() => (byte[])BlankJpeg.Clone();

        private static byte[] BuildBlankJpeg() {
            var b = new List<byte> { 0xFF, 0xD8 };                                  // start of image
            b.AddRange(new byte[] { 0xFF, 0xDB, 0x00, 0x43, 0x00 });               // quantisation table 0: all 8
            for (int i = 0; i < 64; i++) b.Add(8);
            b.AddRange(new byte[] { 0xFF, 0xC0, 0x00, 0x0B, 8, 0, 8, 0, 8, 1, 1, 0x11, 0 }); // 8x8, one component
            b.AddRange(new byte[] { 0xFF, 0xC4, 0x00, 0x14, 0x00, 1 });            // DC table: one code "0" for size 7
            b.AddRange(new byte[15]);
            b.Add(7);
            b.AddRange(new byte[] { 0xFF, 0xC4, 0x00, 0x14, 0x10, 1 });            // AC table: one code "0" for end of block
            b.AddRange(new byte[15]);
            b.Add(0);
            b.AddRange(new byte[] { 0xFF, 0xDA, 0x00, 0x08, 1, 1, 0x00, 0, 63, 0 }); // start of scan
            b.AddRange(new byte[] { 0x7F, 0x7F });                                  // bits 0 1111111 0, padded with ones: DC 127*8 = white
            b.AddRange(new byte[] { 0xFF, 0xD9 });                                  // end of image
            return b.ToArray();
        }
    }

    public class Sprite : Object { }

    public static class QualitySettings {
        private static int level = 2;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges) {
            level = index;
        }

        public static int GetQualityLevel() => level;
    }

    public class AndroidJavaClass : IDisposable {
        private readonly string className;

        public AndroidJavaClass(string className) {
            this.className = className;
        }

        // The stand-in device runs API level 23.
        public T GetStatic<T>(string field) {
            if (className == "android.os.Build$VERSION" && field == "SDK_INT") return (T)Convert.ChangeType(23, typeof(T));
            return default(T);
        }

        public void Dispose() { }
    }

    public class WWW {
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }
}
