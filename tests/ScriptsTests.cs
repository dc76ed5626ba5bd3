using System;
using System.Collections.Generic;
using System.Reflection;
using Discord;
using GameManagement;
using Photon.Pun;
using Photon.Realtime;
using PlayerManagement;
using RichPresence;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The scripts share the engine's static scene, so each test starts from an empty one.</summary>
    public abstract class SceneTest
    {
        protected SceneTest()
        {
            // Each GameObject's constructor adds a Transform, so destroying every Transform's
            // object clears the whole scene, components included.
            foreach (var transform in Object.FindObjectsOfType<Transform>()) Object.Destroy(transform.gameObject);
            // Network, held keys and frame time are static, so a test that changed them would
            // otherwise leak into the next one.
            PhotonNetwork.PlayerList = new Player[0];
            Input.heldKeys.Clear();
            Time.deltaTime = 0.1f;
        }

        /// <summary>
        /// The body sits at the origin with the Player tag and a Collider, and has no PhotonView. A
        /// remote player is modelled by a disabled controller.
        /// </summary>
        protected static PlayerController SpawnPlayer(bool local)
        {
            var body = new GameObject("Player") { tag = "Player" };
            body.AddComponent<Collider>();
            var controller = body.AddComponent<PlayerController>();
            controller.enabled = local;
            return controller;
        }

        /// <summary>
        /// Clearing first means only one key is ever held, so switching from D to Q never leaves
        /// both pressed.
        /// </summary>
        protected static void Hold(KeyCode key)
        {
            Input.heldKeys.Clear();
            Input.heldKeys.Add(key);
        }
    }

    public class LadderTests : SceneTest
    {
        /// <summary>
        /// The ladder, its foot and the local player's collider are rebuilt for each test by the
        /// constructor.
        /// </summary>
        private readonly LadderScript _ladder;
        private readonly GroundTriggerer _foot;
        private readonly Collider _player;

        public LadderTests()
        {
            _ladder = new GameObject("Ladder").AddComponent<LadderScript>();
            // Only one wall is given, which is the one WallUp reads.
            _ladder.invisibleWall = new List<Collider> { new GameObject("Wall").AddComponent<Collider>() };
            _foot = new GameObject("Foot").AddComponent<GroundTriggerer>();
            _foot.ladderScript = _ladder;
            // The player collider is local, so its ladder movement is what Height measures.
            _player = SpawnPlayer(true).GetComponent<Collider>();
        }

        /// <summary>
        /// The collider shares its body's Transform, so this is the player's height; it starts at
        /// 0.
        /// </summary>
        private float Height => _player.transform.position.y;
        private bool WallUp => _ladder.invisibleWall[0].enabled;

        /// <summary>
        /// Delivers the message with the collider to every script on the target's object.
        /// </summary>
        private static void Send(Component target, string message, Collider other) => target.gameObject.SendMessage(message, other);

        [Fact]
        public void PlayerEnteringClimbsWithDAndComesDownWithQ()
        {
            Send(_ladder, "OnTriggerEnter", _player);
            Assert.True(_ladder.canClimb);
            Hold(KeyCode.D);
            // Two Updates with D held are expected to lift the player from 0 to 1, which is 0.5
            // per Update at the frame time of 0.1 set by the base constructor.
            _ladder.gameObject.SendMessage("Update");
            _ladder.gameObject.SendMessage("Update");
            Assert.Equal(1f, Height, 3);
            Hold(KeyCode.Q);
            _ladder.gameObject.SendMessage("Update");
            // One Update with Q is expected to bring the player back from 1 to 0.5.
            Assert.Equal(0.5f, Height, 3);
        }

        [Fact]
        public void RemotePlayerOnTheLadderBlocksTheLocalOneUntilItLeaves()
        {
            var remote = SpawnPlayer(false).GetComponent<Collider>();
            Send(_ladder, "OnTriggerEnter", remote);
            Send(_ladder, "OnTriggerEnter", _player);
            // While the remote body is on the ladder, the local player's Stay is expected to mark
            // the ladder as in use (climbing true) and forbid climbing.
            Send(_ladder, "OnTriggerStay", _player);
            Assert.True(_ladder.climbing);
            Assert.False(_ladder.canClimb);
            Send(_ladder, "OnTriggerExit", remote);
            // After the remote body leaves, the next Stay is expected to free the ladder again.
            Send(_ladder, "OnTriggerStay", _player);
            Assert.False(_ladder.climbing);
            Assert.True(_ladder.canClimb);
            Hold(KeyCode.D);
            _ladder.gameObject.SendMessage("Update");
            // One climbing Update is expected to lift the player from 0 to 0.5.
            Assert.Equal(0.5f, Height, 3);
        }

        [Fact]
        public void QOnTheGroundDropsTheWallsOnlyWhenNotComingFromTheTop()
        {
            Send(_ladder, "OnTriggerEnter", _player);
            _ladder.onGround = true;
            // Both flags are set directly, with no foot trigger, so only Q's effect on the wall is
            // tested.
            _ladder.FromTop = true;
            Hold(KeyCode.Q);
            _ladder.gameObject.SendMessage("Update");
            // Coming from the top, Q on the ground is expected to leave the wall up.
            Assert.True(WallUp);
            _ladder.FromTop = false;
            _ladder.gameObject.SendMessage("Update");
            // The same Update with FromTop cleared is expected to disable the wall.
            Assert.False(WallUp);
        }

        [Fact]
        public void NonPlayerColliderIsIgnored()
        {
            Send(_ladder, "OnTriggerEnter", _player);
            // The crate keeps the default Untagged tag, unlike the player body tagged Player.
            var crate = new GameObject("Crate").AddComponent<Collider>();
            Send(_ladder, "OnTriggerEnter", crate);
            Send(_ladder, "OnTriggerStay", crate);
            Send(_ladder, "OnTriggerExit", crate);
            Assert.True(_ladder.canClimb);
            Assert.False(_ladder.climbing);
            // After the crate's enter, stay and exit, the ladder is expected to still hold the
            // player's object.
            Assert.Same(_player.gameObject, _ladder.player);
        }

        [Fact]
        public void EnteringTheFootDropsTheWallsAndSetsOnGroundAndLeavingClearsIt()
        {
            Send(_ladder, "OnTriggerEnter", _player);
            // The player is on the ladder first, so the foot has a player whose walls and ground
            // state it can change.
            Send(_foot, "OnTriggerEnter", _player);
            Assert.False(WallUp);
            Assert.True(_ladder.onGround);
            Send(_foot, "OnTriggerExit", _player);
            Assert.False(_ladder.onGround);
        }

        [Fact]
        public void FootClearsFromTopOnlyWhenThePlayerCannotClimb()
        {
            _ladder.FromTop = true;
            _ladder.canClimb = true;
            Send(_foot, "OnTriggerEnter", _player);
            Send(_foot, "OnTriggerStay", _player);
            // While canClimb is true, staying on the foot is expected to keep FromTop.
            Assert.True(_ladder.FromTop);
            _ladder.canClimb = false;
            Send(_foot, "OnTriggerStay", _player);
            // Once canClimb is false, the next Stay is expected to clear FromTop.
            Assert.False(_ladder.FromTop);
        }

        [Fact]
        public void FootNudgesThePlayerDownOnEnterAndOnLeavingFromTheTop()
        {
            // The ladder's player is set by hand, without a ladder enter, so the foot alone moves
            // the body.
            _ladder.player = _player.gameObject;
            _ladder.canClimb = true;
            _ladder.FromTop = true;
            Send(_foot, "OnTriggerEnter", _player);
            // Entering the foot is expected to lower the body from 0 to -0.5.
            Assert.Equal(-0.5f, Height, 3);
            Send(_foot, "OnTriggerExit", _player);
            // Leaving while FromTop is true is expected to lower it by another 0.5, to -1.
            Assert.Equal(-1f, Height, 3);
            _ladder.FromTop = false;
            Send(_foot, "OnTriggerExit", _player);
            // Leaving with FromTop cleared is expected to leave the height at -1.
            Assert.Equal(-1f, Height, 3);
        }
    }

    public class PlayerTests : SceneTest
    {
        [Fact]
        public void InteractionSphereAddsAndRemovesWhatIsWithinReach()
        {
            var player = SpawnPlayer(true);
            var sphere = new GameObject("Sphere").AddComponent<InteractionSphere>();
            // The field is non-public, so reflection points the sphere at the player. If the field
            // were renamed, GetField would return null and SetValue would throw.
            typeof(InteractionSphere).GetField("playerController", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(sphere, player);
            var glass = new GameObject("Glass").AddComponent<Collider>();
            var tap = new GameObject("Tap").AddComponent<Collider>();
            sphere.gameObject.SendMessage("OnTriggerEnter", glass);
            sphere.gameObject.SendMessage("OnTriggerEnter", tap);
            sphere.gameObject.SendMessage("OnTriggerExit", glass);
            // The glass left the sphere, so only the tap is expected in reach; the comparison is
            // element by element and in order.
            Assert.Equal(new[] { tap.gameObject }, player.inReach);
        }

        /// <summary>
        /// Set by Room, which each name test calls before spawning.
        /// </summary>
        private NameSetter _names;
        private GameObject _camera;

        /// <summary>
        /// Spawns a local player owned by the given network player, puts its label at (x, 0, 0),
        /// and only then passes the view to GetProperties, so the label exists when it is filled.
        /// </summary>
        private PlayerController Spawn(Player owner, float x)
        {
            var player = SpawnPlayer(true);
            var view = player.gameObject.AddComponent<PhotonView>();
            view.Owner = owner;
            player.Name = new GameObject("Label").AddComponent<TextMeshPro>();
            player.Name.transform.position = new Vector3(x, 0f, 0f);
            _names.GetProperties(view);
            return player;
        }

        /// <summary>
        /// The camera is tagged MainCamera, and two skins make 0 and 1 the only valid skin indexes.
        /// PlayerList is set after NameSetter's Start, as in a room that players join later.
        /// </summary>
        private void Room(params Player[] players)
        {
            _camera = new GameObject("Camera") { tag = "MainCamera" };
            new GameObject("GameManager").AddComponent<GameManager>().skins = new[] { new GameObject("Skin 0"), new GameObject("Skin 1") };
            _names = new GameObject("Names").AddComponent<NameSetter>();
            _names.gameObject.SendMessage("Start");
            PhotonNetwork.PlayerList = players;
        }

        [Fact]
        public void NameSetterAppliesTheOwnersPropertiesAndTurnsTheLabelToTheCamera()
        {
            var ana = new Player { CustomProperties = { ["Name"] = "Ana", ["SkinIndex"] = 1, ["ColorIndex"] = 2 } };
            Room(ana, new Player { CustomProperties = { ["Name"] = "Ben", ["SkinIndex"] = 0, ["ColorIndex"] = 1 } });
            _camera.transform.position = new Vector3(0f, 0f, -5f);
            var player = Spawn(ana, 0f);
            _names.gameObject.SendMessage("Update");
            Assert.Equal("Ana", player.Name.text);
            // SkinIndex 1 is expected to pick the second skin, named Skin 1.
            Assert.Equal("Skin 1", player.skin.name);
            // ColorIndex 2 is expected to colour the label green.
            Assert.Equal(Color.green, player.Name.color);
            // The label at the origin and the camera at z -5 give a facing of (0, 0, -1) when the
            // label looks at the camera.
            Assert.Equal(-1f, player.Name.transform.forward.z, 3);
        }

        [Fact]
        public void IndexesOutOfRangeOrMissingLeaveSkinAndColourAsTheyWere()
        {
            // With two skins, SkinIndex 2 is past the end, and ColorIndex -1 is below the start.
            var wrong = new Player { CustomProperties = { ["Name"] = "Ana", ["SkinIndex"] = 2, ["ColorIndex"] = -1 } };
            var missing = new Player { CustomProperties = { ["Name"] = "Ben" } };
            Room(wrong, missing);
            foreach (var player in new[] { Spawn(wrong, 0f), Spawn(missing, 1f) })
            {
                Assert.Null(player.skin);
                // Both labels are expected to keep the default white and no skin.
                Assert.Equal(Color.white, player.Name.color);
            }
        }

        [Fact]
        public void DestroyedLabelIsDroppedWhileTheOthersStillTurn()
        {
            var ana = new Player { CustomProperties = { ["Name"] = "Ana" } };
            var ben = new Player { CustomProperties = { ["Name"] = "Ben" } };
            Room(ana, ben);
            var gone = Spawn(ana, 0f);
            var kept = Spawn(ben, 0f);
            Object.Destroy(gone.Name.gameObject);
            _camera.transform.position = new Vector3(3f, 0f, 0f);
            _names.gameObject.SendMessage("Update");
            // The camera at (3, 0, 0) and the kept label at the origin give a facing of (1, 0, 0).
            Assert.Equal(1f, kept.Name.transform.forward.x, 3);
        }
    }

    public class PresenceTests : SceneTest
    {
        /// <summary>
        /// Whole Unix seconds, matching the timestamps the presence script is expected to show.
        /// </summary>
        private static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        private static StatusManagement StartPresence()
        {
            var presence = new GameObject("Presence").AddComponent<StatusManagement>();
            // AddComponent runs Awake only; Start is sent here by hand.
            presence.gameObject.SendMessage("Start");
            return presence;
        }

        [Fact]
        public void StartShowsTheMainMenuFromNowAndUpdateRunsTheCallbacks()
        {
            var before = Now;
            var status = StartPresence();
            var shown = status.activityManager.Shown;
            Assert.Equal("In the Main Menu", shown.State);
            // The start timestamp is expected to fall between the times read just before and just
            // after Start.
            Assert.InRange(shown.Timestamps.Start, before, Now);
            Result? result = null;
            status.activityManager.UpdateActivity(new Activity(), r => result = r);
            // Update is expected to run the queued callbacks, which sets result to Ok.
            status.gameObject.SendMessage("Update");
            Assert.Equal(Result.Ok, result);
        }

        [Fact]
        public void LobbyInGameAndPostGameSetWhatTheAppShows()
        {
            var status = StartPresence();
            status.Lobby("Room 1", true, true);
            Assert.Equal(("In a lobby", "Room 1"), (status.activityManager.Shown.Details, status.activityManager.Shown.State));
            status.InGame(true, "Bar", 300);
            var game = status.activityManager.Shown;
            Assert.Equal(("In a game (Multiplayer)", "Bar"), (game.Details, game.State));
            // A duration of 300 is expected to put the end exactly 300 seconds after the start.
            Assert.Equal(game.Timestamps.Start + 300, game.Timestamps.End);
            status.InGame(false, "Bar", 60);
            Assert.Equal("In a game (Story Mode)", status.activityManager.Shown.Details);
            status.PostGame("Bar", "Won");
            var post = status.activityManager.Shown;
            // After the game, the outcome is expected as the details, the level as the state, and
            // both timestamps zeroed.
            Assert.Equal(("Won", "Bar", 0L, 0L), (post.Details, post.State, post.Timestamps.Start, post.Timestamps.End));
        }

        [Fact]
        public void LobbyKeepsItsTimerUnlessToldToResetIt()
        {
            var status = StartPresence();
            status.Lobby("Room 1", false, false);
            // Without a reset, the lobby is expected to show a start of 0 rather than the time
            // Start showed.
            Assert.Equal(("Creating a lobby", 0L), (status.activityManager.Shown.Details, status.activityManager.Shown.Timestamps.Start));
            var before = Now;
            // With the reset flag set, the start is expected to become the current time.
            status.Lobby("Room 1", false, true);
            Assert.InRange(status.activityManager.Shown.Timestamps.Start, before, Now);
        }

        [Fact]
        public void SecondInstanceDestroysItselfBeforeMakingAClient()
        {
            var first = StartPresence();
            var second = StartPresence();
            // Both the component and its whole object are expected to be destroyed, and no chat
            // client is expected to have been made.
            Assert.False(second);
            Assert.False(second.gameObject);
            Assert.Null(second.discord);
            // Calling PostGame on the destroyed duplicate must not throw.
            second.PostGame("Bar", "Won");
            Assert.Equal(new[] { first }, Object.FindObjectsOfType<StatusManagement>());
        }

        [Fact]
        public void FailingCallbacksRemoveTheComponent()
        {
            var status = StartPresence();
            status.discord.Dispose();
            status.gameObject.SendMessage("Update");
            Assert.False(status);
            // Only the component is expected to go, while its object stays in the scene; an
            // exception escaping Update would instead fail the test.
            Assert.True(status.gameObject);
        }

        [Fact]
        public void UpdaterReportsTheIntroSceneForItsLevel()
        {
            var status = StartPresence();
            var updater = new GameObject("Intro").AddComponent<Updater>();
            updater.Level = "Bar";
            updater.gameObject.SendMessage("Start");
            // The intro report is expected to carry the Updater's Level as the state.
            Assert.Equal(("In the intro scene", "Bar"), (status.activityManager.Shown.Details, status.activityManager.Shown.State));
        }

        [Fact]
        public void UpdaterWithoutAPresenceManagerRemovesItself()
        {
            // The constructor has cleared the scene, so no StatusManagement exists for this
            // Updater to find.
            var updater = new GameObject("Intro").AddComponent<Updater>();
            updater.gameObject.SendMessage("Start");
            Assert.False(updater);
        }
    }
}
