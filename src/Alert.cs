/*
 * Shows a warning marker for a vehicle behind the player. Each frame it sits at the vehicle's x,
 * one unit ahead of the player's z, and speeds up its animation as the gap closes. It deactivates
 * once the vehicle is inactive, within the hide distance or too far back. Recycle must run before
 * SetVehicle, because Update reads controller.player.
 */
using UnityEngine;

namespace Telolet
{
    public class Alert : ControllableObject
    {
        private Vehicle vehicle;
        private GameController controller;
        public Animator animator;

        public void Recycle(GameController controller)
        {
            this.controller = controller;
        }

        void Update()
        {
            if(vehicle != null)
            {
                transform.position = new Vector3(vehicle.transform.position.x, transform.position.y, controller.player.transform.position.z + 1f);
                float distance = transform.position.z - vehicle.transform.position.z;
                if(distance < Global.AIAlertDangerDistance)
                {
                    // Runs from 0 at the danger distance to 1 at zero gap; a danger distance of 10
                    // and a gap of 4 give 0.6.
                    float speed = (Global.AIAlertDangerDistance - distance) / Global.AIAlertDangerDistance;
                    animator.speed = speed;
                }
                else
                {
                    animator.speed = 0;
                    animator.Rebind();
                }
                bool invisible = false;
                if (vehicle.transform.position.z > transform.position.z - Global.AIAlertHideDistance)
                {
                    invisible = true;
                }
                else if (controller.player.transform.position.z - vehicle.transform.position.z > Global.AIAlertDistance)
                {
                    invisible = true;
                }
                if (!vehicle.gameObject.activeSelf)
                {
                    invisible = true;
                }
                if (invisible)
                {
                    vehicle = null;
                    gameObject.SetActive(false);
                }
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public void SetVehicle(Vehicle vehicle)
        {
            this.vehicle = vehicle;
            // Runs one pass at once, so the marker is placed, or hidden, in the same frame.
            Update();
        }
    }
}
