/*
 * Holds the climbing state shared with GroundTriggerer and moves the player on the ladder. Trigger
 * callbacks set canClimb and remember the player when one with an enabled PlayerController is
 * inside. An object whose controller is disabled sets climbing instead. Update moves the
 * remembered player while canClimb is true and climbing is false.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PlayerManagement
{
    public class LadderScript : MonoBehaviour
    {
        public bool canClimb;
        public bool climbing;
        public GameObject player;
        public List<Collider> invisibleWall;
        public bool onGround;
        public bool FromTop;

        /// <summary>
        /// Climb speed in units per second; at a 0.02 s frame one step is 0.1 units.
        /// </summary>
        private float speed = 5f;

        private void OnTriggerExit(Collider other)
        {
            if (!other) return;
            if (!other.gameObject.GetComponent<PlayerController>()) return;
            // An enabled controller leaving ends climbing ability, while a disabled one clears
            // climbing and so lets the ladder be armed again.
            if (other.gameObject.GetComponent<PlayerController>().enabled)
            {
                canClimb = false;
                return;
            }
            climbing = false;
        }

        private void OnTriggerStay(Collider other)
        {
            // While climbing is set, staying never re-arms the ladder or changes the walls.
            if (!climbing && other.gameObject.CompareTag("Player") && other.gameObject.GetComponent<PlayerController>().enabled)
            {
                canClimb = true;
                player = other.gameObject;
                // Walls stay up while the player is off the ground and drop at the foot, so the
                // player can walk away there.
                if (!onGround)
                {
                    foreach (var wall in invisibleWall)
                    {
                        wall.enabled = true;
                    }
                }
                else
                {
                    foreach (var wall in invisibleWall)
                    {
                        wall.enabled = false;
                    }
                }
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.gameObject.CompareTag("Player")) return;
            if (other.gameObject.GetComponent<PlayerController>().enabled)
            {
                if (climbing) return;
                canClimb = true;
                player = other.gameObject;
                foreach (var wall in invisibleWall)
                {
                    wall.enabled = true;
                }
                return;
            }
            // A player-tagged object with a disabled controller blocks this ladder until it
            // leaves.
            climbing = true;
        }

        private void Update()
        {
            // Without this guard, player could still be unset when it is dereferenced below.
            if (!canClimb || climbing) return;
            // D moves the player up and Q moves the player down. Both keys can act in the same
            // frame, and then the two moves cancel out.
            if (Input.GetKey(KeyCode.D))
            {
                player.transform.Translate(Vector3.up * (Time.deltaTime * speed));
            }

            if (!Input.GetKey(KeyCode.Q)) return;
            // When descending at the bottom, the walls are dropped unless the climb started from
            // the top.
            if (onGround && !FromTop)
            {
                foreach (var wall in invisibleWall)
                {
                    wall.enabled = false;
                }
            }
            player.transform.Translate(Vector3.down * (Time.deltaTime * speed));
        }
    }
}
