/*
 * Static helpers that turn a user's troop choices into values for troop forms: travel time and
 * speed text, attack, defense and intelligence totals with strategy bonuses, antigen totals,
 * resource capacity and troop counts. Travel time first resolves the target's map position from
 * the user or location notes in AppModel or from the user's raids, then asks the user's unit model
 * for a duration. Stat totals come either from form rows (TroopItemContext), whose SendTroop
 * values are recalculated in place before they are read, or from a dictionary of counts keyed by
 * scene object type. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units.Payloads;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Forms.TroopsInfo.TroopItem;
using Assets.Model.Gameplay.Units;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class TroopsParametersHelper
    {
        /// <summary>
        /// Returns "??" when the target position cannot be resolved, throws when the user has no
        /// map position, and otherwise formats the travel duration in short form.
        /// </summary>
        public static string GetTroopsTime(UserReadContext user, TroopsPayload troopsPayload, MapObjectTypeId mapObjectType, long targetId, Action loadLocations, bool isDinamicMine)
        {
            var targetMapPos = GetTargetMapPos(user, mapObjectType, targetId, loadLocations);
            if (targetMapPos == null)
            {
                // This return comes before the user-position check, so an unresolved target yields
                // "??" even when the user is not on the map.
                return "??";
            }
            if (user.MapPos == null)
            {
                throw new Exception("Current user has not been put on map");
            }
            // A null payload or an empty troop set gives a zero duration without calling
            // GetTimeSpan.
            var timeSpan = troopsPayload == null || troopsPayload.Troops.IsEmpty ?
                    TimeSpan.Zero :
                    user.Units.GetTimeSpan(troopsPayload, targetId, mapObjectType, user.MapPos, targetMapPos, true, isDinamicMine);

            return FormatHelper.GetDateTimeString(timeSpan, DateFormatModes.Short, false, true, false, false);

        }
        /// <summary>
        /// For UserOrLocation the sign of targetId picks the source: zero or above is a user note
        /// key, and a negative id is a location note keyed by its absolute value, so -15 looks up
        /// LocationNotes[15].
        /// </summary>
        public static MapPos GetTargetMapPos(UserReadContext user, MapObjectTypeId mapObjectType, long targetId, Action loadLocations)
        {
            switch (mapObjectType)
            {
                case MapObjectTypeId.UserOrLocation:
                    if (targetId >= 0)
                    {
                        var userNote = AppModel.UserNotes[targetId];
                        return userNote != null ? userNote.MapPos : null;
                    }

                    var locationNote = AppModel.LocationNotes[Math.Abs(targetId)];
                    if (locationNote == null)
                    {
                        // When the location note is missing, the optional loadLocations callback
                        // is invoked and null is still returned, so GetTroopsTime shows "??" until
                        // a later call finds the note.
                        if (loadLocations != null)
                        {
                            loadLocations();
                        }
                        return null;
                    }
                    return locationNote.MapPos;


                case MapObjectTypeId.RaidLocation:
                    // The raid key is the absolute value of targetId after narrowing it to int.
                    var raidLocation = user.Raids[Math.Abs((int)targetId)];
                    return raidLocation != null ? raidLocation.MapPos : null;

                // Other target types have no position here, which makes GetTroopsTime return "??".
                default:
                    return null;
            }
        }

        /// <summary>
        /// Speed stays 0 when troops are null or empty; the value is printed with two decimals
        /// followed by the localized unit, so 12.345 becomes "12.35" and the unit.
        /// </summary>
        public static string GetSpeedString(UserReadContext user, MapObjectTypeId targetTypeId, Troops troops, bool isDynamicMine = false)
        {
            var val = 0.0;

            if (troops != null && troops.CountByType != null && !troops.IsEmpty)
            {

                val = user.Units.GetSpeed(troops, isDynamicMine);
            }
            return string.Format("{0:0.00} {1}", val, Localizer.Instance.Localize("forms-common-kmPerHour"));
        }

        /// <summary>
        /// Only rows whose slider value is above zero are counted. When separate is false every row
        /// adds to all three stats; when true a row adds only to the stat matching its kind.
        /// </summary>
        public static void CalculateTroopsInfo(UserReadContext user, IEnumerable<TroopItemContext> troopsList,
            out float attack, out float defense, out float speed, out float intelligence, bool separate)
        {
            attack = 0;
            defense = 0;
            intelligence = 0;
            speed = 0;
            foreach (TroopItemContext troop in troopsList.Where(troop => troop.SendTroop.SliderSelectorValue.Value > 0))
            {
                troop.SendTroop.CalculateTroopInfo(user);
                var kindId = (TroopsKindId)troop.KindId.Value;

                attack += !separate || kindId == TroopsKindId.Attacking ? (float)troop.SendTroop.TroopAttack : 0f;
                defense += !separate || kindId == TroopsKindId.Defensive ? (float)troop.SendTroop.TroopDefense : 0f;
                intelligence += !separate || kindId == TroopsKindId.Recon ? (float)troop.SendTroop.TroopIntelligence : 0f;

                // Rows with TroopTypeIndex 2 also add their current strategy bonus to the stat of
                // their kind, whatever separate is.
                if (troop.TroopTypeIndex.Value == 2)
                {
                    float attackBonus, defenseBonus, intelligenceBonus;
                    AddStrategyBonus(troop.StrategyTroop.CurrBonus, kindId, out attackBonus, out defenseBonus, out intelligenceBonus);
                    attack += attackBonus;
                    defense += defenseBonus;
                    intelligence += intelligenceBonus;
                }

                // Zero marks speed as unset, so the first row sets it and later rows lower it,
                // giving the slowest speed: 30, 20, 25 gives 20. A value below 0.001 is replaced
                // by the next row's speed.
                if ((double)troop.SendTroop.TroopSpeed < speed || Math.Abs(speed) < 0.001)
                {
                    speed = (float)troop.SendTroop.TroopSpeed;
                }
            }
        }

        /// <summary>
        /// Own troops use the bonus-aware power methods and other owners use the Pure variants.
        /// Defense uses average defender power, and intelligence comes only from recon troops.
        /// </summary>
        public static void GetBattleParameters(UserReadContext user, Dictionary<SceneObjectType, TroopsCount> troops, TroopsOwnerType ownerType, TroopsFilterCategories troopsCategory, out double attack, out double deffense, out double intelligence)
        {
            attack = 0.0;
            deffense = 0.0;
            intelligence = 0.0;

            if (troops == null)
            {
                return;
            }

                // Entries without TroopsInfo contribute nothing, including no strategy bonus.
                foreach (var t in troops.Where(t => t.Key.TroopsInfo != null))
                {
                    var troopsInfo = t.Key.TroopsInfo;
                    // A null TotalCount counts as zero troops.
                    var count = t.Value.TotalCount == null ? 0 : t.Value.TotalCount.Value;

                    if (ownerType == TroopsOwnerType.Own)
                    {
                        attack += user.Troops.GetAttackPower(t.Key) * count;
                        deffense += user.Troops.GetAverageDefenderPower(t.Key) * count;

                        if (troopsInfo.KindId == TroopsKindId.Recon)
                        {
                            intelligence += user.Troops.GetReconPower(t.Key) * count;
                        }

                    }

                    else
                    {
                        attack += user.Troops.GetPureAttackPower(t.Key) * count;
                        deffense += user.Troops.GetPureAverageDefenderPower(t.Key) * count;
                        if (troopsInfo.KindId == TroopsKindId.Recon)
                        {
                            intelligence += user.Troops.GetPureReconPower(t.Key) * count;
                        }
                    }

                    // No strategy bonus is added for common filter categories or for types without
                    // support parameters.
                    if (UnitHelper.CommonFilterCategories.Contains(troopsCategory) || troopsInfo.SupportParameters == null)
                    {
                        continue;
                    }

                    var supportGroup = troopsInfo.SupportParameters.GetSupportedGroup(troopsInfo.KindId);

                    // Counts are taken from the same dictionary for every type in this type's
                    // supported group, keyed by type Id, with null totals counted as zero.
                    var troopCountByType = troops.Where(kvp => supportGroup.Contains(kvp.Key.Id)).ToDictionary(v => v.Key.Id, v => v.Value.TotalCount == null ? 0 : v.Value.TotalCount.Value);

                    var currBonus = user.Troops.GetStrategyCurrentBonus(t.Key, troopCountByType);
                    var maxBonus = user.Troops.GetStrategyMaxBonus(t.Key, count);

                    // The bonus is capped by the maximum for this type's count and added once per
                    // type, not per troop: a current bonus of 50 with a maximum of 30 adds 30.
                    var strategyBonusDelta = (float)Math.Min(currBonus, maxBonus);

                    switch (troopsInfo.KindId)
                    {
                        case TroopsKindId.Attacking:
                            attack += strategyBonusDelta;
                            break;

                        case TroopsKindId.Defensive:
                            deffense += strategyBonusDelta;
                            break;

                        case TroopsKindId.Recon:
                            intelligence += strategyBonusDelta;
                            break;
                    }
                }

        }

        /// <summary>
        /// Puts val into the one output that matches kindId; any other kind leaves all three
        /// outputs at zero.
        /// </summary>
        public static void AddStrategyBonus(
            double val,
            TroopsKindId kindId,
            out float attackBonus,
            out float defenseBonus,
            out float intelligenceBonus)
        {
            attackBonus = 0;
            defenseBonus = 0;
            intelligenceBonus = 0;

            switch (kindId)
            {
                case TroopsKindId.Attacking:
                    attackBonus = (float)val;
                    break;
                case TroopsKindId.Defensive:
                    defenseBonus = (float)val;
                    break;
                case TroopsKindId.Recon:
                    intelligenceBonus = (float)val;
                    break;
            }
        }

        /// <summary>
        /// Rows must pass two filters, an input selector above zero here and a slider value above
        /// zero inside CalculateTroopsAntigen.
        /// </summary>
        public static float GetTroopsAntigen(UserReadContext user, IEnumerable<TroopItemContext> troopsCollection)
        {
            float antigen;
            var chosenTroops = troopsCollection.Where(t => t.SendTroop.InputSelectorValue.Value > 0);
            CalculateTroopsAntigen(user, chosenTroops, out antigen);
            return antigen;
        }
        public static void CalculateTroopsAntigen(UserReadContext user, IEnumerable<TroopItemContext> troopsList,
            out float antigen)
        {
            antigen = 0;
            foreach (TroopItemContext troop in troopsList.Where(troop => troop.SendTroop.SliderSelectorValue.Value > 0))
            {
                // Antigen is recalculated for each row before SelectedTroopsAntigen is read.
                troop.SendTroop.CalculateAntigenInfo(user);
                antigen += (float)troop.SendTroop.SelectedTroopsAntigen;
            }
        }

        /// <summary>
        /// Antigen for a single unit of the given type.
        /// </summary>
        public static double GetSingleTroopAntigen(UserReadContext user, int typeId)
        {
            return GetSingleTroopAntigen(user, typeId, 1);
        }
        public static double GetSingleTroopAntigen(UserReadContext user, int typeId, long count)
        {
            return user.Troops.TroopsToAntigenWithBonuses(typeId, count);
        }

        public static double GetTotalResCapacity(UserReadContext user, Troops troops, TroopsKindId kindId)
        {
            // Null troops give zero capacity.
            return troops == null ? 0 : user.Troops.GetTroopsResourcesCapacity(troops, kindId);
        }

        public static int GetTotalTroopsAmount(Troops troops)
        {
            // Null troops give zero; otherwise Capacity() is narrowed to int.
            return troops == null ? 0 : (int)troops.Capacity();
        }

        public static int GetTotalTroopsAmount(Dictionary<int, long> troops)
        {
            // Each count is narrowed to int before summing, and a null dictionary gives zero.
            return troops == null ? 0 : troops.Sum(troop => (int)troop.Value);
        }
    }
}
