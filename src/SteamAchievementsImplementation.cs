/*
 * Sends unlocked achievement ids to a store backend. AchievementsStoreSpecificImplementation is
 * the single-method contract the achievements manager calls. The Steam version sets the
 * achievement and stores stats through Steamworks.NET, and registers callbacks that log the
 * results of stat requests and stores. Each Steam call is skipped when SteamManager is not
 * initialized.
 */
using Steamworks;
using UnityEngine;

namespace RalsaNo
{
    public abstract class AchievementsStoreSpecificImplementation
    {
        public abstract void SetAchievement(string achievementId);
    }

    public class SteamAchievementsImplementation : AchievementsStoreSpecificImplementation
    {
        //Callbacks essential for updating data. i.e. Stats + Achievements
        protected Callback<UserStatsReceived_t> m_UserStatsReceived;
        /// <summary>
        /// The callback objects are kept in fields so their registrations stay referenced for as
        /// long as this object lives.
        /// </summary>
        protected Callback<UserStatsStored_t> m_UserStatsStored;
        protected Callback<UserAchievementStored_t> m_UserAchievementStored;
        /// <summary>
        /// Filled only when Steam is initialized at construction; the callbacks compare incoming
        /// game ids against it and ignore other games.
        /// </summary>
        private CGameID gameID;
        

        public SteamAchievementsImplementation()
        {
            m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
            m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);

            m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
            if (SteamManager.Initialized)
            {
                gameID = new CGameID(SteamUtils.GetAppID());
                Debug.Log("Steam Initialized");
                // Requests the current user's stats; the result arrives through
                // OnUserStatsReceived.
                SteamUserStats.RequestCurrentStats();
            }
        }

        public override void SetAchievement(string achievementId)
        {
            if (SteamManager.Initialized)
            {
                Debug.Log("Steam - Got achievement: " + achievementId);
                SteamUserStats.SetAchievement(achievementId);
                // StoreStats follows every SetAchievement so each unlock is uploaded at once; the
                // results come back through OnUserStatsStored and OnAchievementStored.
                SteamUserStats.StoreStats();
            }

        }

        void OnUserStatsReceived(UserStatsReceived_t callback)
        {
            if ((ulong)gameID != callback.m_nGameID)
                return;

            if (EResult.k_EResultOK != callback.m_eResult)
            {
                Debug.LogWarning("RequestStats - failed, " + callback.m_eResult);
                return;
            }

        }

        //Occurs after store () Storage of stats. This is a Good moment to nevigate away.
        void OnUserStatsStored(UserStatsStored_t pCallback)
        {
            if ((ulong)gameID != pCallback.m_nGameID)
                return;

            if (EResult.k_EResultOK != pCallback.m_eResult)
            {
                // An InvalidParam result gets its own message and returns early.
                if (EResult.k_EResultInvalidParam == pCallback.m_eResult)
                {
                    Debug.LogWarning("StoreStats - some failed to validate");
                    return;
                }

                Debug.LogWarning("StoreStats - failed, " + pCallback.m_eResult);
            }
        }

        //Triggered after the current user gets an achievement from this game
        void OnAchievementStored(UserAchievementStored_t callback)
        {
            //We may get callbacks for other games' stats arriving, ignore them
            if ((ulong)gameID != callback.m_nGameID)
                return;

            // A nonzero maximum marks a progress notification rather than an unlock, and only that
            // case is logged.
            if (0 != callback.m_nMaxProgress)
            {
                Debug.LogWarning("Achievement '" + callback.m_rgchAchievementName + "' progress callback, (" +
                                 callback.m_nCurProgress + "," + callback.m_nMaxProgress + ")");
            }
        }


    }
}
