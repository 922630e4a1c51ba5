/*
 * A spinning coin that is counted once when collected. Collection shrinks it to zero scale instead
 * of deactivating it, and Recycle restores scale, rotation and the flag for reuse.
 */
using UnityEngine;

namespace Telolet
{
    public class Coin : ControllableObject
    {
        public GameController controller;
        public bool collected;

        public void Recycle(GameController controller)
        {
            collected = false;
            transform.rotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            this.controller = controller;
        }

        public void Collect()
        {
            // Guards against a second count when triggers repeat before Recycle.
            if (collected)
                return;
            collected = true;
            transform.localScale = Vector3.zero;
            controller.CollectCoin();
        }

        void Update()
        {
            transform.Rotate(Vector3.up * Global.CoinAngularVelocity * Time.deltaTime);
        }

        void OnTriggerEnter(Collider collider)
        {
            if (collider == null)
                return;
            // Only colliders tagged invincible pick coins up here.
            if (collider.gameObject.CompareTag(Global.TagInvincible))
            {
                Collect();
            }
        }
    }
}
