/*
 * Keeps one Discord Rich Presence connection alive across scenes and publishes the activity for
 * each game phase. Start destroys any extra copies, then InitDiscord creates the client, hooks
 * logging, fetches the activity manager and posts the main menu status. Update pumps Discord
 * callbacks every frame, and any exception destroys the component, which makes OnDestroy dispose
 * the client. The public phase methods each build an Activity and send it, and they return early
 * while no client exists.
 */
using System;
using Discord;
using GameManagement;
using UnityEngine;

namespace RichPresence
{
    public class StatusManagement : MonoBehaviour
    {
        public Discord.Discord discord;
        public ActivityManager activityManager;

        /// <summary>
        /// Lobby start time in Unix seconds. It is kept between Lobby calls and replaced only when
        /// resetTimer is true.
        /// </summary>
        [SerializeField]
        private long timestamp;

        private bool _isReady;

        public void Start()
        {
            // The count includes this instance, so a result above 1 means another already exists;
            // the newcomer removes its whole GameObject before connecting.
            if (FindObjectsOfType<StatusManagement>().Length > 1)
            {
                Destroy(gameObject);
                return;
            }
            InitDiscord();
        }

        /// <summary>
        /// Receives SDK messages at Debug level and above.
        /// </summary>
        private void LogProblemsFunction(LogLevel level, string message)
        {
            Debug.Log($"Discord:{level} - {message}");
        }

        private void Update()
        {
            try
            {
                // Runs pending SDK callbacks, including the UpdateActivity results below.
                discord.RunCallbacks();
            }
            catch (Exception)
            {
                // Only this component is removed; OnDestroy then disposes the client.
                Destroy(this);
                Debug.Log("Discord : An error has happened. It has been destroyed");
            }
        }

        private void OnDestroy()
        {
            // discord stays null when construction threw, so there is nothing to dispose.
            if (discord == null) return;
            discord.Dispose();
            Debug.Log("Discord: Destroyed");
        }

        private void InitDiscord()
        {
            try
            {
                // The NoRequireDiscord flag stops the SDK from requiring the Discord client, and
                // any construction failure is caught below.
                discord = new Discord.Discord(0L, (ulong)CreateFlags.NoRequireDiscord);
                discord.SetLogHook(LogLevel.Debug, LogProblemsFunction);
                activityManager = discord.GetActivityManager();
                // Keeps the object across scene loads, so later scenes reuse this connection and
                // the Start check rejects their copies.
                DontDestroyOnLoad(this);
                MainMenu();
                Debug.Log("Init succeeded");
            }
            catch (Exception)
            {
                Debug.Log("Discord Init: Failed, cleaning initiated");
                // With the whole object gone, later FindObjectOfType lookups such as Updater's
                // find nothing.
                Destroy(gameObject);
            }
        }


        public void MainMenu()
        {
            if (discord == null) return;
            var epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var cur_time = DateTime.UtcNow - epochStart;
            // Seconds since the Unix epoch, the unit Activity timestamps use; a Start value makes
            // Discord show elapsed time.
            var startTime = (long)cur_time.TotalSeconds;
            var activity = new Activity()
            {
                State = "In the Main Menu",
                Details = "",
                Timestamps =
                {
                    Start = startTime,
                },
                Assets =
                {
                    LargeImage = "bartendulogoingame",
                    LargeText = "Getting in the lobby!",
                },
                Instance = false
            };
            // The callback runs later from RunCallbacks and logs only non-Ok results.
            activityManager.UpdateActivity(activity, (result) =>
            {
                if (result == Result.Ok)
                {
                    return;
                }
                Debug.Log("Main Menu update presence: there was an error!");
            });
        }

        public void Lobby(string state, bool waitingForPlayers, bool resetTimer)
        {
            if (discord == null) return;
            // When resetTimer is false the stored timestamp is reused, so the elapsed timer keeps
            // running across state changes in the same lobby.
            if (resetTimer)
            {
                var epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                var cur_time = DateTime.UtcNow - epochStart;
                timestamp = (long)cur_time.TotalSeconds;
            }
            Activity activity;
            // waitingForPlayers only switches Details between "In a lobby" and "Creating a lobby";
            // everything else is identical.
            if (waitingForPlayers)
            {
                activity = new Activity
                {
                    Details = "In a lobby",
                    State = state,
                    Timestamps =
                    {
                        Start = timestamp
                    },
                    Assets =
                    {
                        LargeImage = "bartendulogoingame",
                        LargeText = "Playing a new game!",
                    },
                    Instance = true
                };
                activityManager.UpdateActivity(activity, (result) =>
               {
                   if (result == Result.Ok)
                   {
                       return;
                   }
                   Debug.Log("Lobby update presence: there was an error!");
               });
                return;
            }

            activity = new Activity()
            {
                Details = "Creating a lobby",
                State = state,
                Timestamps =
                {
                    Start = timestamp
                },
                Assets =
                {
                    LargeImage = "bartendulogoingame",
                    LargeText = "Playing a new game!",
                },
                Instance = true
            };
            activityManager.UpdateActivity(activity, (result) =>
           {
               if (result == Result.Ok)
               {
                   return;
               }
               Debug.Log("Lobby update presence: there was an error!");
           });
        }

        public void InGame(bool multi, string level, long end)
        {
            if (discord == null) return;
            var epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var cur_time = DateTime.UtcNow - epochStart;
            var startTime = (long)cur_time.TotalSeconds;
            // end is a duration in seconds; starting at 1000 with end 300 gives End 1300, which
            // shows a countdown.
            var endTime = startTime + end;
            Activity activity;
            if (multi)
            {
                activity = new Activity()
                {
                    State = level,
                    Details = "In a game (Multiplayer)",
                    Timestamps =
                    {
                        Start = startTime,
                        End = endTime
                    },
                    Assets =
                    {
                        LargeImage = "bartendulogoingame",
                        LargeText = "Playing a new game!",
                    },
                    Instance = true
                };
                activityManager.UpdateActivity(activity, (result) =>
                {
                    // Only Conflict is logged; other failures pass silently.
                    if (result == Result.Conflict)
                    {
                        Debug.Log("Failed : conflict");
                    }
                });
                return;
            }
            activity = new Activity()
            {
                State = level,
                Details = "In a game (Story Mode)",
                Timestamps =
                {
                    Start = startTime,
                    End = endTime
                },
                Assets =
                {
                    LargeImage = "bartendulogoingame",
                    LargeText = "Playing a new game!",
                },
                Instance = true
            };
            activityManager.UpdateActivity(activity, (result) =>
            {
                if (result == Result.Conflict)
                {
                    Debug.Log("Failed : conflict");
                }
            });

        }

        /// <summary>
        /// Sets no timestamps, which clears the timer.
        /// </summary>
        public void PostGame(string levelname, string details)
        {
            if (discord == null) return;
            var activity = new Activity()
            {
                State = levelname,
                Details = details,
                Assets =
                {
                    LargeImage = "bartendulogoingame",
                    LargeText = "Playing a new game!",
                },
                Instance = true
            };
            // As in InGame, only a Conflict result is logged.
            activityManager.UpdateActivity(activity, (result) =>
            {
                if (result == Result.Conflict)
                {
                    Debug.Log("Failed : conflict");
                }
            });
        }
    }

}
