/*
 * Supports the emitter's mutation screen. It compares an emitter level with the level the user's
 * troops need to mutate a troop group, and turns that into header text on a troop item or into a
 * mutation state. It also gathers the current user's allied troops stationed in one emitter. Every
 * method is static and keeps no state, reading the user context on each call.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.TroopsInfo.TroopItem;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Static;

using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
namespace Assets.Model.Common.Misc
{
    public static class TroopsInEmitterHelper
    {
        /// <summary>
        /// Only the first item of troops gets the header, so troops must be non-empty or First
        /// throws. The flag is set when emitterLevel is below the requirement, e.g. level 2 against
        /// a required 4 gives true.
        /// </summary>
        public static void SetRequiredEmmitterInfo(UserReadContext user, IEnumerable<TroopItemContext> troops, TroopsGroupId groupId, int emitterLevel)
        {
            var format = Localizer.Instance.Localize("forms-emitter-convertionTab-requiredEmitterLevel");
            var requiredEmitterLevel = user.Troops.GetRequiredLevelForMutation(groupId);
            var isNotEnough = emitterLevel < requiredEmitterLevel;
            var text = string.Format(format, requiredEmitterLevel);

            troops.First().SendTroop.SetHeader(isNotEnough, text);
        }

        /// <summary>
        /// A Forbidden input always wins, even with a null level. Otherwise a null level gives
        /// None, and a level gives Available once it reaches the requirement, e.g. 5 against 5 is
        /// Available and 4 against 5 is Unavailable.
        /// </summary>
        public static TroopMutationType GetTroopsMutationType(UserReadContext user, int? emitterLevel, TroopsGroupId groupId, TroopMutationType troopMutationType)
        {
            var type = TroopMutationType.None;
            if (emitterLevel.HasValue)
            {
                type = emitterLevel.Value >= user.Troops.GetRequiredLevelForMutation(groupId) ? TroopMutationType.Available : TroopMutationType.Unavailable;
            }
            if (troopMutationType == TroopMutationType.Forbidden)
            {
                type = TroopMutationType.Forbidden;
            }
            return type;
        }

        public static Dictionary<SceneObjectType, TroopsCount> GetTroopsInEmitter(UserReadContext user, Location emitter, TroopsFilterHelper filterHelper)
        {
            var result = new Dictionary<SceneObjectType, TroopsCount>();

            // The target is the negated emitter id, the same negative-id form that GetMapPos reads
            // as a location.
            var count = TroopsFilterHelper.GetFilteredTroops(user, TroopsFilterCategories.AllyUnitInEmitter, new TroopsFilterHelper.FilterSettings
            {
                OwnerId = AppModel.UserId,
                TargetId = -emitter.Id
            });

            return count.Count == 0 ? result : TroopsFilterHelper.GetAvailableForMutationTroops(count, emitter.GameData.TowerData.Antigen);
        }
    }
}
