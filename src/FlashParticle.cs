/*
 * Keeps a particle effect at an offset from the player, emitting in proportion to forward speed
 * while accelerating, and turns it off at the lowest quality level.
 */
using UnityEngine;

namespace Telolet
{
    public class FlashParticle : MonoBehaviour
    {
        public Player player;
        public ParticleSystem particles;
        public Vector3 offset;

        void Start()
        {
            if (QualitySettings.GetQualityLevel() == 0)
            {
                gameObject.SetActive(false);
            }
        }

        void Update()
        {
            var emission = particles.emission;
            if (!player.isAccelerating)
            {
                emission.rateOverTimeMultiplier = 0f;
            }
            else
            {
                // Negative forward velocity clamps to no emission.
                emission.rateOverTimeMultiplier = Mathf.Max(0f, player.velocity.z);
            }
            transform.position = player.transform.position + offset;
        }
    }
}
