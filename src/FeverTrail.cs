/*
 * Shifts every live trail particle back in z by the player's maximum depth. Each ResetZ call
 * queues one shift, and Update applies one per frame.
 */
using UnityEngine;

namespace Telolet
{
    public class FeverTrail : MonoBehaviour
    {
        public ParticleSystem particles;
        ParticleSystem.Particle[] particleList;
        int resetZ;

        void Update()
        {
            if (resetZ > 0)
            {
                // The buffer is sized once to the system's particle limit.
                if (particleList == null)
                {
                    particleList = new ParticleSystem.Particle[particles.main.maxParticles];
                }
                int numParticlesAlive = particles.GetParticles(particleList);

                for (int i = 0; i < numParticlesAlive; i++)
                {
                    ParticleSystem.Particle p = particleList[i];
                    // Particle is a struct, so the change is written through the array index, not
                    // through the copy p.
                    particleList[i].position = new Vector3(p.position.x, p.position.y, p.position.z - Global.PlayerMaxDepth);
                }

                particles.SetParticles(particleList, numParticlesAlive);

                resetZ--;
            }
        }

        public void ResetZ()
        {
            resetZ++;
        }
    }
}
