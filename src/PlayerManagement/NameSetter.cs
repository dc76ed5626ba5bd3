/*
 * Applies each networked player's Photon custom properties to their PlayerController and keeps the
 * name labels facing the main camera. GetProperties finds the owner of the given PhotonView and
 * sets the label text. It also picks the skin and the label color when their stored indices are in
 * range, then records the label's transform. Update turns each recorded label toward the camera
 * every frame.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace PlayerManagement
{
    public class NameSetter : MonoBehaviour
    {
        /// <summary>
        /// ColorIndex selects from this array, so valid values run from 0 to 7.
        /// </summary>
        private readonly Color[] _colors = { Color.white, Color.red, Color.green, Color.blue, Color.cyan, Color.magenta, Color.yellow, Color.black };
        private List<Transform> _transforms = new List<Transform>();
        private GameObject _cam;

        private void Start()
        {
            _cam = GameObject.FindGameObjectWithTag("MainCamera");
        }

        public void GetProperties(PhotonView photonView)
        {
            foreach (var player in PhotonNetwork.PlayerList)
            {
                // Only the player who owns the given view passes, so at most one label is set for
                // each call.
                if (!object.Equals(photonView.Owner, player)) continue;
                Debug.Log(player.CustomProperties["Name"]);
                var playerController = photonView.GetComponent<PlayerController>();
                playerController.Name.text = player.CustomProperties["Name"] as string;
                var skins = GameManagement.GameManager.Instance.skins;
                // An index that is missing, not an int, or out of range leaves the skin unchanged;
                // with 2 skins, SkinIndex 3 is ignored.
                if (player.CustomProperties["SkinIndex"] is int skinIndex && skinIndex >= 0 && skinIndex < skins.Length)
                {
                    playerController.skin = skins[skinIndex];
                }
                if (player.CustomProperties["ColorIndex"] is int colorIndex && colorIndex >= 0 && colorIndex < _colors.Length)
                {
                    playerController.Name.color = _colors[colorIndex];
                }
                // Duplicates are not filtered, so a second call for the same view adds the label
                // again.
                _transforms.Add(playerController.Name.transform);
            }
        }

        
        private void Update()
        {
            // The camera is looked up again each frame until one tagged MainCamera exists.
            if (!_cam)
            {
                Start();
                if (!_cam) return;
            }
            for (var i = 0; i < _transforms.Count; i++)
            {
                try
                {
                    _transforms[i].LookAt(_cam.transform);
                }
                catch (Exception)
                {
                    // A destroyed label throws when it is used, so it is removed here. Stepping i
                    // back keeps the next element, which has shifted into slot i, from being
                    // skipped.
                    _transforms.Remove(_transforms[i]);
                    i--;
                }
            }
        }
    }
}
