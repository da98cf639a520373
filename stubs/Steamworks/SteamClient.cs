// Stand-in for the Steam client library: the Steam client is a sign-in service these machines
// don't have. It acts as a local client: Init succeeds, achievements live in memory for the run,
// and setting and storing them queues the callbacks that RunCallbacks delivers.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultFail = 2
    }

    [AttributeUsage(AttributeTargets.Struct)]
    public class CallbackIdentityAttribute : Attribute
    {
        public int Identity { get; }

        public CallbackIdentityAttribute(int identity)
        {
            Identity = identity;
        }
    }

    [CallbackIdentity(1101)]
    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    [CallbackIdentity(1103)]
    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
    }

    public struct CGameID
    {
        public ulong m_GameID;

        public CGameID(ulong gameID)
        {
            m_GameID = gameID;
        }
    }

    public struct CSteamID
    {
        public ulong m_SteamID;
    }

    internal interface IDispatchable
    {
        int Identity { get; }
        void Dispatch(object data);
    }

    /// <summary>
    /// Calls its handler for each callback of type T that RunCallbacks delivers.
    /// </summary>
    public class Callback<T> : IDispatchable
    {
        private readonly Action<T> handler;

        private Callback(Action<T> handler)
        {
            this.handler = handler;
        }

        public static Callback<T> Create(Action<T> handler)
        {
            Callback<T> callback = new Callback<T>(handler);
            SteamAPI.registered.Add(callback);
            return callback;
        }

        public int Identity
        {
            get { return CallbackIdentities.GetCallbackIdentity(typeof(T)); }
        }

        public void Dispatch(object data)
        {
            handler((T)data);
        }
    }

    public static class SteamAPI
    {
        internal static readonly List<IDispatchable> registered = new List<IDispatchable>();
        private static readonly Queue<KeyValuePair<int, object>> pending = new Queue<KeyValuePair<int, object>>();

        public static bool Init()
        {
            // Always succeeds in this stub, while Steamworks' SteamAPI.Init returns false when it
            // cannot reach a running Steam client.
            return true;
        }

        public static void Shutdown()
        {
            registered.Clear();
            pending.Clear();
        }

        internal static void Post<T>(T data)
        {
            pending.Enqueue(new KeyValuePair<int, object>(CallbackIdentities.GetCallbackIdentity(typeof(T)), data));
        }

        /// <summary>
        /// Hands each queued callback to the handlers registered for its identity.
        /// </summary>
        public static void RunCallbacks()
        {
            while (pending.Count > 0)
            {
                KeyValuePair<int, object> message = pending.Dequeue();
                foreach (IDispatchable callback in registered.ToArray())
                {
                    if (callback.Identity == message.Key)
                        callback.Dispatch(message.Value);
                }
            }
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            // Returns the operating system's user name, where Steamworks returns the signed-in
            // user's Steam persona name.
            return Environment.UserName;
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            // Returns the default id of 0, where Steamworks returns the signed-in user's id.
            return new CSteamID();
        }
    }

    public static class SteamUtils
    {
        public static uint GetAppID()
        {
            // Fixed at 0, where Steamworks returns the running app's id. SteamSingleton's gameID
            // is therefore 0, which matches the callbacks this stub posts.
            return 0;//a local client has no app id
        }
    }

    /// <summary>
    /// Achievements of this run, by name. StoreStats reports each one set since the last store.
    /// </summary>
    public static class SteamUserStats
    {
        /// <summary>
        /// Achievements are held only in memory and are lost when the process ends, while Steam
        /// keeps them on the user's account.
        /// </summary>
        private static readonly HashSet<string> achieved = new HashSet<string>();
        private static readonly List<string> unstored = new List<string>();

        public static bool RequestCurrentStats()
        {
            SteamAPI.Post(new UserStatsReceived_t { m_nGameID = SteamUtils.GetAppID(), m_eResult = EResult.k_EResultOK });
            return true;
        }

        public static bool GetAchievement(string name, out bool achievedAlready)
        {
            achievedAlready = achieved.Contains(name);
            return true;
        }

        public static bool SetAchievement(string name)
        {
            if (achieved.Add(name))
                unstored.Add(name);
            return true;
        }

        public static bool StoreStats()
        {
            foreach (string name in unstored)
                SteamAPI.Post(new UserAchievementStored_t { m_nGameID = SteamUtils.GetAppID(), m_rgchAchievementName = name });
            unstored.Clear();
            return true;
        }
    }
}
