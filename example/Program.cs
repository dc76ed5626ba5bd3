// The start: plays the Unity engine's and the Photon network's part for the scripts. It builds one
// scene as the editor would, sends Start, frames and the trigger messages that physics would raise,
// calls the scripts' public calls as the rest of the game would, and prints what a player would see.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameManagement;
using Photon.Pun;
using Photon.Realtime;
using PlayerManagement;
using RichPresence;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

// Each simulated frame reports 0.1 seconds through Time.deltaTime, and Frame never changes this
// value.
Time.deltaTime = 0.1f;

// 1. Presence client, and the intro scene's report.
var presence = new GameObject("Presence");
// AddComponent has already run Awake, so Start must be sent by hand, as the engine would do before
// the first frame.
var status = presence.AddComponent<StatusManagement>();
presence.SendMessage("Start");
// Frame sends Update to every script in the scene.
Frame();
ShowPresence("main menu");
var intro = new GameObject("Intro");
// Level is set before Start is sent, so the intro report that Start makes carries it.
intro.AddComponent<Updater>().Level = "The bar";
intro.SendMessage("Start");
Frame();
ShowPresence("intro");

// 2. Presence updates, as the menus and levels call them.
status.Lobby("Room 42 (1/4)", true, true);
ShowPresence("lobby, waiting");
status.Lobby("Room 42 (1/4)", false, false);
ShowPresence("lobby, creating");
// A duration of 300 puts the shown end 300 seconds after the shown start.
status.InGame(true, "The bar", 300);
ShowPresence("multiplayer game");
status.InGame(false, "The bar", 300);
ShowPresence("story game");
status.PostGame("The bar", "Level complete");
Frame();
ShowPresence("after the game");

// 3. Name labels: two players join the room; Ben's SkinIndex is out of range.
var camera = new GameObject("Main Camera") { tag = "MainCamera" };
camera.transform.position = new Vector3(0f, 2f, -10f);
var manager = new GameObject("GameManager").AddComponent<GameManager>();
// Two skins make 0 and 1 the only valid skin indexes. Ana's 1 picks the second skin, and Ben's 7
// is past the end.
manager.skins = new[] { new GameObject("Bartender skin"), new GameObject("Waiter skin") };
var names = new GameObject("NameSetter").AddComponent<NameSetter>();
names.gameObject.SendMessage("Start");
// The list is filled after NameSetter's Start, as players join a room that is already running.
PhotonNetwork.PlayerList = new[]
{
    new Player { CustomProperties = { ["Name"] = "Ana", ["SkinIndex"] = 1, ["ColorIndex"] = 1 } },
    new Player { CustomProperties = { ["Name"] = "Ben", ["SkinIndex"] = 7, ["ColorIndex"] = 3 } },
};
// Ana is the local player at x 0 and Ben a remote one at x 4; each label sits 2 units above its
// body.
var ana = Spawn(PhotonNetwork.PlayerList[0], true, 0f);
var ben = Spawn(PhotonNetwork.PlayerList[1], false, 4f);
Frame();
foreach (var player in new[] { ana, ben })
{
    // A player with no skin prints as the default. The check uses the engine Object's bool
    // conversion, which is false for null and for destroyed objects.
    var skin = player.skin ? player.skin.name : "default skin";
    Console.WriteLine($"label \"{player.Name.text}\" in {player.Name.color}, {skin}, facing {player.Name.transform.forward}");
}
// Destroying the label object also destroys its Transform, whose LookAt would throw, so the next
// frame shows that Ana's label still turns.
Object.Destroy(ben.Name.gameObject);
camera.transform.position = new Vector3(10f, 2.5f, 0f);
Frame();
Console.WriteLine($"Ben's label destroyed; Ana's turns to the moved camera: facing {ana.Name.transform.forward}");

// 4. The ladder and its foot.
var ladder = new GameObject("Ladder").AddComponent<LadderScript>();
// Two walls are given, though ShowLadder reports only the first.
ladder.invisibleWall = new List<Collider> { new GameObject("Wall left").AddComponent<Collider>(), new GameObject("Wall right").AddComponent<Collider>() };
var foot = new GameObject("Ladder foot").AddComponent<GroundTriggerer>();
foot.ladderScript = ladder;
var anaBody = ana.GetComponent<Collider>();
// Ana touches the foot before the ladder, as a player walking up would.
foot.gameObject.SendMessage("OnTriggerEnter", anaBody);
ladder.gameObject.SendMessage("OnTriggerEnter", anaBody);
ShowLadder("Ana at the foot, enters the ladder");
Input.heldKeys.Add(KeyCode.D);
for (var i = 0; i < 5; i++)
{
    ladder.gameObject.SendMessage("OnTriggerStay", anaBody);
    Frame();
    // Ana leaves the foot after the first climbing frame.
    if (i == 0) foot.gameObject.SendMessage("OnTriggerExit", anaBody);
}
ShowLadder("climbs with D for 5 frames");
var benBody = ben.GetComponent<Collider>();
ladder.gameObject.SendMessage("OnTriggerEnter", benBody);
// Ana is still in the ladder trigger and holding D while Ben occupies the ladder.
ladder.gameObject.SendMessage("OnTriggerStay", anaBody);
Frame();
ShowLadder("Ben takes the ladder, Ana holds D");
ladder.gameObject.SendMessage("OnTriggerExit", benBody);
Input.heldKeys.Clear();
Input.heldKeys.Add(KeyCode.Q);
for (var i = 0; i < 4; i++)
{
    // On the last of the four frames, Ana reaches the foot again.
    if (i == 3) foot.gameObject.SendMessage("OnTriggerEnter", anaBody);
    ladder.gameObject.SendMessage("OnTriggerStay", anaBody);
    Frame();
}
ShowLadder("Ben leaves; Ana comes down with Q onto the foot");
Input.heldKeys.Clear();
ladder.gameObject.SendMessage("OnTriggerExit", anaBody);
foot.gameObject.SendMessage("OnTriggerExit", anaBody);
ShowLadder("Ana steps off");

// 5. Interaction reach.
var sphere = new GameObject("Interaction sphere").AddComponent<InteractionSphere>();
// playerController is non-public, so reflection wires the sphere to Ana. A renamed field would
// make GetField return null and SetValue throw.
typeof(InteractionSphere).GetField("playerController", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(sphere, ana);
var glass = new GameObject("Glass").AddComponent<Collider>();
sphere.gameObject.SendMessage("OnTriggerEnter", glass);
sphere.gameObject.SendMessage("OnTriggerEnter", new GameObject("Tap").AddComponent<Collider>());
sphere.gameObject.SendMessage("OnTriggerExit", glass);
Console.WriteLine($"within Ana's reach: {string.Join(", ", ana.inReach.Select(o => o.name))}");

// 6. A reloaded scene brings a second StatusManagement; then a scene without one.
var reloaded = new GameObject("Presence (reloaded scene)");
var second = reloaded.AddComponent<StatusManagement>();
reloaded.SendMessage("Start");
// A destroyed component converts to false, so this prints True once the second client has removed
// itself.
Console.WriteLine($"second StatusManagement removed: {!second}; clients left: {Object.FindObjectsOfType<StatusManagement>().Length}");
// With the first presence object gone, the scene holds no StatusManagement for the next Updater.
Object.Destroy(presence);
var lonely = new GameObject("Intro without presence").AddComponent<Updater>();
lonely.gameObject.SendMessage("Start");
Console.WriteLine($"Updater without a StatusManagement removed: {!lonely}");

void Frame()
{
    // Each GameObject gets a Transform in its constructor, so each object receives Update once per
    // frame. An object destroyed during the frame has no scripts left to receive it.
    foreach (var transform in Object.FindObjectsOfType<Transform>()) transform.gameObject.SendMessage("Update");
}

void ShowPresence(string step)
{
    // Shown changes as soon as UpdateActivity is called, so printing it needs no RunCallbacks
    // first.
    var shown = status.activityManager.Shown;
    Console.WriteLine($"{step}: the chat app shows \"{shown.Details}\" / \"{shown.State}\", start {shown.Timestamps.Start}, end {shown.Timestamps.End}");
}

PlayerController Spawn(Player owner, bool local, float x)
{
    // The body is named after the owner's Name property and tagged Player, the tag SpawnPlayer
    // also uses.
    var body = new GameObject((string)owner.CustomProperties["Name"]) { tag = "Player" };
    body.transform.position = new Vector3(x, 0f, 0f);
    body.AddComponent<Collider>();
    var view = body.AddComponent<PhotonView>();
    view.Owner = owner;
    var controller = body.AddComponent<PlayerController>();
    // Only the local player's controller stays enabled.
    controller.enabled = local;
    controller.Name = new GameObject("Name label").AddComponent<TextMeshPro>();
    controller.Name.transform.position = new Vector3(x, 2f, 0f);
    // GetProperties runs after the label exists, so it has a label to fill.
    names.GetProperties(view);
    return controller;
}

void ShowLadder(string step)
{
    // Only the first wall's enabled flag is reported.
    var walls = ladder.invisibleWall[0].enabled ? "up" : "down";
    Console.WriteLine($"{step}: height {ana.transform.position.y:F2}, canClimb {ladder.canClimb}, climbing {ladder.climbing}, onGround {ladder.onGround}, walls {walls}");
}
