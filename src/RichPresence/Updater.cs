/*
 * At scene start, finds the persistent StatusManagement and posts the intro-scene status with
 * Level; if none exists, it removes itself.
 */
using UnityEngine;

namespace RichPresence
{
    public class Updater : MonoBehaviour
    {
        public string Level;

        private StatusManagement Discord;

        public bool Intro;

        private void Start()
        {
            Discord = FindObjectOfType<StatusManagement>();
            if (!Discord) Destroy(this);
            if(Discord) Discord.PostGame(Level, "In the intro scene");
        }
    }
}
