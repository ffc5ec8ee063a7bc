/*
 * Exposes the user's trigger promotions from the game data. The read-only base finds the current
 * promotion; TriggerWrapper also asks the server for pack definitions that open promotions refer
 * to but TriggerManager has not cached, at most once per five seconds, and moves a promotion from
 * Init to IsRead. RefreshTriggerPacks returns whether a request was started, in which case
 * OnChanged is raised when it succeeds.
 */
using Assets.Model.Gameplay;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Events;
using Assets.Model.Base.Gameplay.Triggers.Commands;
using Assets.Model.Base.Gameplay.Triggers.Data;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Network.GameServer;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Triggers
{
    public abstract class TriggerWrapperReadOnly
    {
        protected UserGameData GameData;
        public UserEvent OnChanged = new UserEvent("TriggerWrapper.OnChanged");

        protected TriggerWrapperReadOnly(User user)
        {
            GameData = user.GameData.MustBeUpdatable();
        }

        protected UserTriggerData TriggerData { get { return GameData.TriggerData; } }

        /// <summary>
        /// False for missing data, a missing list or an empty list, letting callers skip the
        /// queries below.
        /// </summary>
        protected bool HasTriggerData
        {
            get
            {
                return TriggerData != null && TriggerData.TriggerPromotions != null && TriggerData.TriggerPromotions.Count > 0;
            }
        }

        public UserTriggerPromotion GetActivePromotion()
        {
            if (!HasTriggerData)
            {
                return null;
            }

            DateTime now = AppModel.ServerTime.UtcNow;
            return this.TriggerData.TriggerPromotions
                .FirstOrDefault(tp => tp.ValidTillOnClient > now && tp.State < TriggerPromotionStateId.Purchased);
        }
    }

    public class TriggerWrapper : TriggerWrapperReadOnly
    {
        private DateTime _lastRequestTime = DateTime.MinValue;
        private readonly TimeSpan _requestTimeout = TimeSpan.FromSeconds(5);

        public TriggerWrapper(User user)
            :base(user)
        {
        }

        public bool RefreshTriggerPacks()
        {
            if (!HasTriggerData)
            {
                return false;
            }

            DateTime now = AppModel.ServerTime.UtcNow;

            // Uses >= while GetActivePromotion uses >, so a promotion whose client deadline equals
            // now is still counted here.
            List<int> triggerPackIds = TriggerData.TriggerPromotions
               .Where(tp => tp.ValidTillOnClient >= now && tp.State < TriggerPromotionStateId.Purchased)
               .Select(tp => tp.TriggerPackId)
               .ToList();

            List<int> knownPacks = AppModel.Triggers.GetKnownPackIds();

            // Except yields distinct ids. Example: promotions on packs 3, 3 and 5 with 5 cached
            // leave only 3 to request.
            List<int> packsToRequest = triggerPackIds.Except(knownPacks).ToList();

            // Throttle example: a request at 10:00:00 makes a call at 10:00:03 return false, while
            // one at 10:00:06 proceeds.
            if (packsToRequest.Count == 0 || _lastRequestTime.Add(this._requestTimeout) > now)
            {
                return false;
            }

            var getPackCmd = new GetTriggerPacksCmd();
            var cmd = getPackCmd.IfOk(_ => OnChanged.Enqueue());
            // Stamped before execution, so the next request waits five seconds whatever this one's
            // outcome.
            _lastRequestTime = now;
            cmd.Execute();
            return true;
        }

        public void MarkPromotionAsRead(long promotionId)
        {
            if (!HasTriggerData)
            {
                return;
            }
            UserTriggerPromotion promotion = TriggerData.TriggerPromotions.FirstOrDefault(tp => tp.PromotionId == promotionId);
            // Unknown ids and promotions past Init are left as they are.
            if (promotion == null || promotion.State != TriggerPromotionStateId.Init)
            {
                return;
            }
            promotion.State = TriggerPromotionStateId.IsRead;
        }
    }
}
