/*
 * Helpers for the emitter tab that compare an emitter's level with the level the user needs to
 * mutate a troop group, and that gather the player's own troops stationed in an emitter. The
 * header text and the mutation state both read GetRequiredLevelForMutation for the group. The
 * gathered troops are then narrowed by the emitter's antigen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;

namespace Assets.Model.Base.Common.Misc
{
    public static class TroopsInEmitterHelper
    {
        /// <summary>
        /// Writes the required-level header onto the first troop item only. The troops sequence
        /// must not be empty, since First throws on an empty sequence. The header is marked red
        /// when the emitter is below the requirement, for example level 2 when 3 is required.
        /// </summary>
        public static void SetRequiredEmmitterInfo(UserReadContext user, IEnumerable<TroopItemContext> troops, TroopsGroupId groupId, int emitterLevel)
        {
            var format = Localizer.Instance.Localize("forms-emitter-convertionTab-requiredEmitterLevel");
            var requiredLevel = user.Troops.GetRequiredLevelForMutation(groupId);
            var isRedMarked = emitterLevel < requiredLevel;

            var message = String.Format(format, requiredLevel);
            troops.First().SendTroop.SetHeader(isRedMarked, message);
        }

        /// <summary>
        /// A null emitter level gives None. A known level gives SpecialAvailable when it reaches
        /// the required level and SpecialForbidden when it is below. An incoming Forbidden
        /// overrides all of these.
        /// </summary>
        public static TroopMutationType GetTroopsMutationType(UserReadContext user, int? emitterLevel, TroopsGroupId groupId, TroopMutationType troopMutationType)
        {
            var ret = TroopMutationType.None;
            if (emitterLevel != null)
            {
                ret = emitterLevel.Value >= user.Troops.GetRequiredLevelForMutation(groupId)
                    ? TroopMutationType.SpecialAvailable
                    : TroopMutationType.SpecialForbidden;
            }
            if (troopMutationType == TroopMutationType.Forbidden)
                ret = TroopMutationType.Forbidden;

            return ret;
        }

        public static Dictionary<SceneObjectType, TroopsCount> GetTroopsInEmitter(UserReadContext user, Location emitter, TroopsFilterHelper filterHelper)
        {
            var count = new Dictionary<SceneObjectType, TroopsCount>();

            // The emitter is addressed by its negated id as TargetId, and only troops owned by
            // AppModel.UserId match.
            var settings = new TroopsFilterHelper.FilterSettings
                {
                    OwnerId = AppModel.UserId,
                    TargetId = -emitter.Id,
                };
            var troopInEmitter = TroopsFilterHelper.GetFilteredTroops(user, TroopsFilterCategories.AllyUnitInEmitter, settings);

            // Returns the empty dictionary early, so GetAvailableForMutationTroops is only called
            // when some troops were found.
            if (troopInEmitter.Count == 0)
                return count;

            return TroopsFilterHelper.GetAvailableForMutationTroops(troopInEmitter, emitter.GameData.TowerData.Antigen);
        }
    }
}
