/*
 * Star particles that home toward a destination: each frame every live particle moves a fixed
 * fraction of the way to the destination plus an offset.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Telolet.UI {
    public class CollectedStars : MonoBehaviour {
        private ParticleSystem.Particle[] particleList;

        public ParticleSystem particles;

        public Transform destination;
        public Vector3 destinationOffset;
        public float lerp;

        void Awake() {
            // Buffer sized once to maxParticles so GetParticles can return every live particle
            // without reallocating.
            particleList = new ParticleSystem.Particle[particles.main.maxParticles];
        }

        public void Emit(int count) {
            particles.Emit(count);
        }

        void Update() {
            int numParticlesAlive = particles.GetParticles(particleList);
            if (numParticlesAlive > 0) {
                var targetPosition = destination.position + destinationOffset;
                for (int i = 0; i < numParticlesAlive; i++) {
                    var particle = particleList[i];
                    // lerp is a per-frame fraction, not time-scaled: with 0.1 a particle closes
                    // 10% of its remaining gap each frame.
                    particleList[i].position = Vector3.Lerp(particle.position, targetPosition, lerp);
                }

                // Particles are structs, so edits to the buffer reach the system only through
                // SetParticles.
                particles.SetParticles(particleList, numParticlesAlive);
            }
        }
    }
}
