// Stand-in for Photon PUN's network and its game server, which cannot run here: the room's players,
// filled by whoever plays the network's part as they join, and the views that they own.
using System.Collections;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Realtime
{
    public class Player
    {
        public Hashtable CustomProperties { get; } = new Hashtable();
    }
}

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static Player[] PlayerList = new Player[0];
    }

    public class PhotonView : MonoBehaviour
    {
        public Player Owner;
    }
}
