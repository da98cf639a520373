/*
 * Tracks which achievements are unlocked, so each is sent to Steam at most once per run. OnEnable
 * must run first to record the app id and register both callbacks. While Initialized is true,
 * Update pumps callbacks, calls RequestCurrentStats until it returns true, and retries StoreStats
 * each frame until it succeeds. The stats reply fills the unlocked set; setAchievement marks a new
 * achievement and flags a store.
 */
using System;
using System.Collections.Generic;
using Steamworks;

namespace CurseOfTheCrescentIsleDX.Steamworks
{
    /// <summary>
    /// Grants achievements through Steam. It asks once for the user's stats to learn which
    /// achievements are already unlocked, and stores the stats after one is set.
    /// </summary>
    public class SteamSingleton
    {
        private CGameID gameID;
        private Callback<UserStatsReceived_t> userStatsReceived;
        private Callback<UserAchievementStored_t> userAchievementStored;
        private bool requestedStats;
        private bool storeStats;
        private HashSet<Achievement> unlocked = new HashSet<Achievement>();

        public bool Initialized { get; set; }

        public void OnEnable()
        {
            gameID = new CGameID(SteamUtils.GetAppID());
            userStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
            userAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
        }

        public void Update()
        {
            if (!Initialized)
                return;

            // Callbacks are delivered only here, so OnUserStatsReceived and OnAchievementStored
            // run on the thread that calls Update.
            SteamAPI.RunCallbacks();

            if (!requestedStats)
                requestedStats = SteamUserStats.RequestCurrentStats();

            if (storeStats)
                storeStats = !SteamUserStats.StoreStats();
        }

        public void setAchievement(Achievement achievement)
        {
            if (!Initialized || unlocked.Contains(achievement))
                return;

            unlocked.Add(achievement);
            SteamUserStats.SetAchievement(achievement.ToString());
            storeStats = true;
        }

        private void OnUserStatsReceived(UserStatsReceived_t received)
        {
            if (received.m_nGameID != gameID.m_GameID || received.m_eResult != EResult.k_EResultOK)
                return;

            // The Achievement enum names must match the API names in Steam, because ToString gives
            // the name that is sent and queried.
            foreach (Achievement achievement in Enum.GetValues(typeof(Achievement)))
            {
                bool achieved;
                // Only adds entries. A name that Steam does not know makes GetAchievement return
                // false, and that name is skipped.
                if (SteamUserStats.GetAchievement(achievement.ToString(), out achieved) && achieved)
                    unlocked.Add(achievement);
            }
        }

        private void OnAchievementStored(UserAchievementStored_t stored)
        {
            if (stored.m_nGameID == gameID.m_GameID)
                Console.WriteLine("Stored achievement " + stored.m_rgchAchievementName);
        }
    }
}
