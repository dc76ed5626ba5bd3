/*
 * Marks the ground zone at a ladder's foot. While an enabled player is inside, it turns off the
 * ladder's invisible walls, sets onGround, and clears FromTop once climbing is no longer possible.
 * All of this state lives on the shared LadderScript, which reads these flags in its own Update.
 */
using UnityEngine;

namespace PlayerManagement
{
	public class GroundTriggerer : MonoBehaviour
	{
		public LadderScript ladderScript;

		private void OnTriggerEnter(Collider other)
		{
			if (!other) return;
			if (other.gameObject.CompareTag("Player") && other.gameObject.GetComponent<PlayerController>().enabled)
			{
				foreach (var invisibleWall in ladderScript.invisibleWall)
				{
					invisibleWall.enabled = false;
				}
				ladderScript.onGround = true;
				// FromTop is cleared here only after the player has also left the ladder's own
				// trigger, where canClimb becomes false.
				if (!ladderScript.canClimb && ladderScript.FromTop)
				{
					ladderScript.FromTop = false;
				}
				if (ladderScript.player)
				{
					// Gives a small downward push at 5 units per second for one frame, which helps
					// seat the player on the ground.
					ladderScript.player.transform.Translate(Vector3.down * (Time.deltaTime * 5f));
				}

			}
		}

		private void OnTriggerStay(Collider other)
		{
			if (!other) return;
			if (other.gameObject.CompareTag("Player") && other.gameObject.GetComponent<PlayerController>().enabled)
			{
				foreach (var invisibleWall in ladderScript.invisibleWall)
				{
					invisibleWall.enabled = false;
				}
				ladderScript.onGround = true;
				if (!ladderScript.canClimb && ladderScript.FromTop)
				{
					ladderScript.FromTop = false;
				}
			}
		}

		private void OnTriggerExit(Collider other)
		{
			if (!other) return;
			if (!other.gameObject.CompareTag("Player") || !other.gameObject.GetComponent<PlayerController>().enabled) return;
			// On exit the walls are left as they are, and LadderScript's OnTriggerStay re-enables
			// them now that onGround is false.
			ladderScript.onGround = false;
			if (ladderScript.FromTop && ladderScript.player)
			{
				ladderScript.player.transform.Translate(Vector3.down * (Time.deltaTime * 5f));
			}
		}
	}
}
