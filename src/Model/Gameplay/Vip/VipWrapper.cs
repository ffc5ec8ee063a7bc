/*
 * Changes a user's VIP data: adding or undoing points from activated items, which moves the VIP
 * level, and starting, prolonging or undoing an active VIP period. Each level gained grants one
 * activation of black market item 502. It is used at once when no period is active; the rest go to
 * the user's black market items. The undo methods reverse this using flags stored in
 * ItemActivationState. Starting or removing a period updates construction acceleration. Level and
 * state changes are announced through the queued VipLevelChanged and VipActiveStateChanged events.
 */
using Assets.Model.Common.Events;
using Assets.Model.Common.Logging;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Shop.BlackMarket;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Vip.Data;

using Assets.Model.Gameplay.Static.Data;
namespace Assets.Model.Gameplay.Vip
{
    public class VipWrapper : VipWrapperReadOnly
    {
        public VipWrapper(User user, UserWrapper wrapper) : base(user, wrapper) { }

        /// <summary>
        /// Hides the base read-only property with a setter that also queues VipActiveStateChanged;
        /// changing EndTime on the existing state does not queue it.
        /// </summary>
        public VipState ActiveState
        {
            get { return GameData.VipData.ActiveState; }
            set
            {
                GameData.VipData.ActiveState = value;
                VipActiveStateChanged.Enqueue();
            }
        }

        public static bool VipFeatureEnabled(UserReadContext user)
        {
            // For a null user the global feature flag decides alone; otherwise the user must also
            // have VIP data.
            var enabled = AppModel.Settings.Features.VipEnabled;
            if (enabled && user != null) enabled = user.Vip.HasData;
            return enabled;
        }

        public void AddPoints(ItemActivationState state)
        {
            // VIP data is created before the point data check, so an item without points still
            // leaves a UserVipData behind.
            InitializeIfNeed();

            if (state.Item.VipPointsData == null) return;

            var userVipData = GameData.VipData;
            int oldLevel = GameData.VipData.VipLevel;
            VipLevelInfo next = StaticData.Current.VipData.GetVipLevelInfo(userVipData.VipLevel + 1);


            userVipData.VipPoints += state.Item.VipPointsData.Points;



            // Climbs while the next level's threshold is reached. E.g. level 1 with 90 points plus
            // 20 gives 110; with thresholds of 100 for level 2 and 200 for level 3, the loop stops
            // at level 2.
            while (next != null && next.PointsToGet <= userVipData.VipPoints)
            {
                userVipData.VipLevel = next.Level;
                next = StaticData.Current.VipData.GetVipLevelInfo(userVipData.VipLevel + 1);
            }
            // The flag is kept in the activation state so UndoAddPoints knows whether to clear the
            // period started here.
            state.VipStateActivated = AddBonusActiveState(oldLevel, VipLevel);

            if (state.VipStateActivated)
            {
                GameData.ConstructionData.UpdateAcceleration(UserEditContext.Current, User.Normalization.Time);
            }
            if (GameData.VipData.VipLevel > oldLevel)
            {
                User.Units.IncRobberyCounterByVip(state);
            }
            VipLevelChanged.Enqueue();

        }

        public void UndoAddPoints(ItemActivationState state)
        {
            InitializeIfNeed();

            if (state.Item.VipPointsData == null) return;

            var userVipData = GameData.VipData;
            int oldLevel = GameData.VipData.VipLevel;
            int points = state.Item.VipPointsData.Points;


            userVipData.VipPoints -= points;

            // Steps down while the current level's threshold exceeds the remaining points; stops
            // at the first level that has no info.
            while (true)
            {
                // E.g. level 2 with threshold 100, and 110 points minus 20 leaving 90, drops to
                // level 1; the loop then checks level 1's threshold the same way.
                VipLevelInfo current = StaticData.Current.VipData.GetVipLevelInfo(userVipData.VipLevel);
                if (current == null || current.PointsToGet <= userVipData.VipPoints)
                {
                    break;
                }
                userVipData.VipLevel = current.Level - 1;
            }
            RemoveBonusActiveState(oldLevel, VipLevel, state.VipStateActivated);
            if (state.VipStateActivated)
            {
                GameData.ConstructionData.UpdateAcceleration(UserEditContext.Current, User.Normalization.Time);
            }
            if (GameData.VipData.VipLevel < oldLevel)
            {
                User.Units.UndoIncRobberyCounterByVip(state);
            }
            VipLevelChanged.Enqueue();
        }

        private bool AddBonusActiveState(int oldLevel, int newLevel)
        {
            if (newLevel <= oldLevel) return false;

            bool activated = false;

            var data = GameData.VipData;
            // One activation per level gained; e.g. going from level 1 to 4 with no active period
            // starts one period and adds 2 items.
            int activations = newLevel - oldLevel;

            if (data.ActiveState == null)
            {
                activated = true;
                ActivateVipStateItem(502);
                activations--;
            }
            if (activations > 0) User.BlackMarket.AddItems(502, activations);

            return activated;
        }

        private void RemoveBonusActiveState(int oldLevel, int newLevel, bool stateActivated)
        {
            if (oldLevel <= newLevel) return;
            int activations = oldLevel - newLevel;
            // Mirrors AddBonusActiveState: a period started by the add is cleared through the
            // setter and counts as one of the removed activations.
            if (stateActivated)
            {
                ActiveState = null;
                activations--;
            }
            if (activations > 0) User.BlackMarket.RemoveItems(502, activations);
        }

        public void ActivateOrProlongVipStateItem(ItemActivationState state)
        {
            InitializeIfNeed();
            if (HasData && ActiveState != null)
            {
                // Prolonging adds the item's duration to the current end time and keeps the start
                // time and activator.
                GameData.VipData.ActiveState.EndTime = GameData.VipData.ActiveState.EndTime.AddSeconds(state.Item.VipActivatorData.DurationSeconds);
                return;
            }
            ActivateVipStateItem(state.Item);
        }

        private void ActivateVipStateItem(int itemId)
        {
            BlackMarketItem item = StaticData.Current.BlackMarketData.GetType(itemId);
            if (item == null)
            {
                // An unknown id only logs a warning, and no period is started.
                Log.WarnFormat("Can't find activator [Id: {0}]", itemId);
                return;
            }
            ActivateVipStateItem(item);
        }

        private void ActivateVipStateItem(BlackMarketItem item)
        {
            ActiveState = new VipState
            {
                StartTime = User.Normalization.Time,
                EndTime = User.Normalization.Time.AddSeconds(item.VipActivatorData.DurationSeconds),
                ActivatorId = item.Id
            };
            GameData.ConstructionData.UpdateAcceleration(UserEditContext.Current, User.Normalization.Time);
        }

        public void UndoActivateOrProlongVipStateItem(ItemActivationState state)
        {
            InitializeIfNeed();
            if (HasData && ActiveState != null)
            {
                GameData.VipData.ActiveState.EndTime = GameData.VipData.ActiveState.EndTime.AddSeconds(-state.Item.VipActivatorData.DurationSeconds);
                // After shortening, a period whose end already lies before the server's current
                // UTC time is removed.
                if (GameData.VipData.ActiveState.EndTime < AppModel.ServerTime.UtcNow)
                    GameData.VipData.ActiveState = null;
            }
        }

        private void InitializeIfNeed()
        {
            if (GameData.VipData == null)
            {
                GameData.VipData = new UserVipData();
            }
        }
    }
}
