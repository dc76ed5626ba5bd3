using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace PlayerManagement
{
    /// <summary>
    /// The player's controller, enabled on the local player and disabled on remote ones; it carries
    /// the name label and skin, and keeps what lies within the interaction sphere's reach.
    /// </summary>
    public class PlayerController : MonoBehaviour
    {
        public TextMeshPro Name;
        public GameObject skin;
        public readonly List<GameObject> inReach = new List<GameObject>();

        public void InteractionCubeEnter(GameObject other)
        {
            inReach.Add(other);
        }

        public void InteractionCubeExit(GameObject other)
        {
            inReach.Remove(other);
        }
    }
}
