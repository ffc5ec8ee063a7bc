/*
 * Lazily created singleton that tells the normalization process when the active VIP period has run
 * out.
 */
using System;
using Assets.Model.Gameplay.Normalization;

namespace Assets.Model.Gameplay.Vip
{
    public class UserVipNormalizable : INormalizable
    {
        #region Singleton

        private static UserVipNormalizable _instance;
        private static readonly Object SyncObj = new Object(); 

        public static UserVipNormalizable Instance
        {
            get
            {
                // Double-checked locking: the second null test inside the lock stops two threads
                // from each creating an instance.
                if (_instance == null)
                {
                    lock (SyncObj)
                    {
                        if (_instance == null) _instance = new UserVipNormalizable();
                    }
                }
                return _instance;
            }
        }
        #endregion

        public INEvent GetNextEvent(UserEditContext user, DateTime time)
        {
            if (!AppModel.Settings.Features.VipEnabled) return null;
            // An event is produced only when EndTime is at or before the given time; e.g. EndTime
            // 12:00 and time 12:00 yields NEventVipState.
            if (!user.Vip.HasData || user.Vip.ActiveState == null || user.Vip.ActiveState.EndTime > time) return null;
            return new NEventVipState(user.Vip.ActiveState);
        }
    }
}
