/*
 * Makes a character's meshes hop at random intervals. A countdown between the min and max jump
 * times starts each hop, then the meshes rise and fall under half gravity until they reach world y
 * 0.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Telolet
{
    public class Character : ControllableObject
    {
        public Transform meshes;

        float jumpVelocity;
        bool jumping;
        float nextJump;

        void OnEnable()
        {
            jumping = false;
            nextJump = UnityEngine.Random.Range(Global.AICharJumpMinTime, Global.AICharJumpMaxTime);
        }

        void Update()
        {
            if (!jumping)
            {
                nextJump -= Time.deltaTime;
                if(nextJump <= 0f)
                {
                    // A per-frame step, not scaled by frame time.
                    jumpVelocity = 0.35f;
                    jumping = true;
                    nextJump = UnityEngine.Random.Range(Global.AICharJumpMinTime, Global.AICharJumpMaxTime);
                }
            }

            if (jumping)
            {
                meshes.transform.position = new Vector3(meshes.transform.position.x, meshes.transform.position.y + jumpVelocity, meshes.transform.position.z);
                // Dividing by timeScale undoes its scaling of deltaTime, so slow motion does not
                // slow the fall; the 0.1 floor keeps a pause from dividing by zero.
                jumpVelocity += Physics.gravity.y * Time.deltaTime * 0.5f / Mathf.Max(0.1f, Time.timeScale);
                if(meshes.transform.position.y <= 0f)
                {
                    meshes.transform.position = new Vector3(meshes.transform.position.x, 0f, meshes.transform.position.z);
                    jumping = false;
                }
            }
        }
    }
}
