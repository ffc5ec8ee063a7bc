/*
 * Read-only view of the user's VIP data and the bonuses it grants. Each bonus getter returns zero
 * while there is no VIP data or no active period. Otherwise it reads one field of the static level
 * info for the current VIP level. That level info must exist, since the result is dereferenced
 * directly.
 */
using System.Reflection;
using Assets.Model.Common.Events;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Vip.Data;

namespace Assets.Model.Gameplay.Vip
{
    public abstract class VipWrapperReadOnly
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        protected UserGameData GameData;
        protected UserWrapper User;

        public bool LevelUpOnSignIn { get; set; }
        /// <summary>
        /// Public event objects shared with subscribers; VipWrapper queues them after level and
        /// active-period changes.
        /// </summary>
        public UserEvent VipLevelChanged = new UserEvent("VipWrapper.VipLevelChanged");
        public UserEvent VipActiveStateChanged = new UserEvent("VipWrapper.VipActiveStateChanged");
        public bool HasData { get { return GameData.VipData != null; } }

        /// <summary>
        /// Only VipLevel falls back to 0 without VIP data. ActiveState, DaysInSerie, VipPoints and
        /// VipPointsToAddNext read VipData directly and need HasData to be true.
        /// </summary>
        public VipState ActiveState { get { return GameData.VipData.ActiveState; } }
        public int VipLevel { get { return HasData ? GameData.VipData.VipLevel : 0; } }
        public int DaysInSerie { get { return GameData.VipData.DaysInSerie; } }

        public int VipPoints { get { return GameData.VipData.VipPoints; } }
        public int VipPointsToAddNext { get { return GameData.VipData.VipPointsToAddNext; } }

        protected VipWrapperReadOnly(User user, UserWrapper wrapper)
        {
            // User is the wrapper through which VipWrapper reaches the user's units, black market
            // and normalization time.
            GameData = user.GameData.MustBeUpdatable();
            User = wrapper;
        }

        public Resources GetResourcesMiningBonus()
        {
            // The six components follow the Resources constructor order: the level's credits,
            // uranium and titanite production accelerations fill positions two to four, with zeros
            // elsewhere.
            if (!HasData || ActiveState == null) return new Resources(0, 0, 0, 0, 0, 0);
            VipLevelInfo info = StaticData.Current.VipData.GetVipLevelInfo(GameData.VipData.VipLevel);
            return new Resources(0, info.CreditsProductionAcceleration, info.UraniumProductionAcceleration,
                info.TitaniteProductionAcceleration, 0, 0);
        }

        public int GetCaravanCapacityBonus()
        {
            if (!HasData || ActiveState == null) return 0;
            return StaticData.Current.VipData.GetVipLevelInfo(GameData.VipData.VipLevel).CaravanCapacityBonus;
        }

        public int GetRobberyCounterBonus()
        {
            if (!HasData || ActiveState == null) return 0;
            return StaticData.Current.VipData.GetVipLevelInfo(GameData.VipData.VipLevel).RobberyCountBonus;
        }

        public double GetAttackBonus()
        {
            if (!HasData || ActiveState == null) return 0;
            return StaticData.Current.VipData.GetVipLevelInfo(GameData.VipData.VipLevel).AttackBonus;
        }

        public double GetDeffenseBonus()
        {
            if (!HasData || ActiveState == null) return 0;
            return StaticData.Current.VipData.GetVipLevelInfo(GameData.VipData.VipLevel).DefenseBonus;
        }

        public double GetTrainingTimeBonus()
        {
            if (!HasData || ActiveState == null) return 0;
            return StaticData.Current.VipData.GetVipLevelInfo(GameData.VipData.VipLevel).DefenseBonus;
        }

        public double GetSpeedBonus()
        {
            if (!HasData || ActiveState == null) return 0;
            return StaticData.Current.VipData.GetVipLevelInfo(GameData.VipData.VipLevel).SpeedBonus;
        }

        public double GetDynamicMineSpeedBonus()
        {
            if (!HasData || ActiveState == null) return 0;
            return StaticData.Current.VipData.GetVipLevelInfo(GameData.VipData.VipLevel).DynamicMineSpeedBonus;
        }

        public double GetRaidSpeedBonus()
        {
            if (!HasData || ActiveState == null) return 0;
            return StaticData.Current.VipData.GetVipLevelInfo(GameData.VipData.VipLevel).RaidSpeedBonus;
        }

        public double GetCapacityBonus()
        {
            if (!HasData || ActiveState == null) return 0;
            return StaticData.Current.VipData.GetVipLevelInfo(GameData.VipData.VipLevel).CapacityBonus;
        }
    }
}
