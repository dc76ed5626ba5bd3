using UnityEngine;

namespace GameManagement
{
    /// <summary>
    /// The game's manager, reachable through Instance once it has woken; skins are the player skins
    /// that the scene gives it.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        public static GameManager Instance;
        public GameObject[] skins;

        private void Awake()
        {
            Instance = this;
        }
    }
}
