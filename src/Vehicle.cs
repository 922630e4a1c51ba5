using UnityEngine;

namespace Telolet
{
    /// <summary>
    /// Traffic car: drives straight along its lane at velocity. Wrecked by a faster ram or by the
    /// invincible bus, it slows down and is counted in the run's carCrashed.
    /// </summary>
    public class Vehicle : ControllableObject
    {
        public Rigidbody body;
        public Vector3 velocity;
        public int path;
        public bool ragdoll;

        private GameController controller;
        private bool alertShown;

        /// <summary>
        /// Vehicles are reused, so the wreck, the alert and the motion are reset here.
        /// </summary>
        public void Recycle(GameController controller)
        {
            this.controller = controller;
            ragdoll = false;
            alertShown = false;
            transform.rotation = Quaternion.identity;
            body.velocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
        }

        /// <summary>
        /// 0 for a normal car, 1 for a fast one, with even odds.
        /// </summary>
        public int RollNormalOrFast()
        {
            return Random.Range(0, 2);
        }

        public void Eliminate()
        {
            // Only the first hit wrecks and counts it.
            if (ragdoll)
                return;
            ragdoll = true;
            controller.gameResult.carCrashed.Add(1);
        }

        void FixedUpdate()
        {
            if (!ragdoll)
            {
                body.velocity = velocity;
            }
            else
            {
                body.velocity = Vector3.Lerp(body.velocity, Vector3.zero, Global.AIRagdollBrakeFactor);
                body.angularVelocity = Vector3.Lerp(body.angularVelocity, Vector3.zero, Global.AIRagdollBrakeFactor);
            }

            // A faster car closing in from behind the player raises one alert.
            Player player = controller.player;
            float behind = player.transform.position.z - transform.position.z;
            if (!alertShown && !ragdoll && behind > 0f && behind <= Global.AIAlertDistance && velocity.z > player.body.velocity.z)
            {
                alertShown = true;
                controller.ShowAlert(this);
            }
        }

        void OnCollisionEnter(Collision collision)
        {
            if (collision.gameObject.CompareTag(Global.TagInvincible))
            {
                Eliminate();
            }
        }
    }
}
