/*
 * Read access to the user's gem data, plus the OnChanged and OnStateChanged events that the gem
 * commands enqueue. Troop bonus queries both go through GetActiveGemBonuses, which keeps the
 * active gems whose type affects the given troop type and yields each gem's bonus for its current
 * level. GetTroopsBonusAttack sums the attack values, and GetTroopsBonusDefence picks the defence
 * field that matches the attacking group.
 */
using Assets.Model.Common.Events;
using Assets.Model.Gameplay.Gems.Data;
using Assets.Model.Gameplay.Users;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.Model.Gameplay.Gems
{
    public class GemWrapperReadOnly
    {
        /// <summary>
        /// UpgradeGemCmd requires exactly this many gem ids.
        /// </summary>
        public const int GemsCountToUpgrade = 2;
        /// <summary>
        /// Cap on active gems; the commands compare against the literal 3.
        /// </summary>
        public const int ActiveGemsCountLimit = 3;

        protected UserGameData GameData;
        
        public UserEvent OnChanged = new UserEvent("GemWrapper.OnChanged");
        public UserEvent<SceneObject> OnStateChanged = new UserEvent<SceneObject>("GemWrapper.OnStateChanged");

        protected GemWrapperReadOnly(User user)
        {
            GameData = user.GameData.MustBeUpdatable();
        }

        public bool HasData => GameData.GemData != null;
        
        /// <summary>
        /// Gems and ActiveGems dereference GemData without a HasData check, so GemData must be set
        /// before they are used.
        /// </summary>
        public List<SceneObject> Gems => GameData.GemData.Gems;
        public List<SceneObject> ActiveGems => GameData.GemData.ActiveGems;

        /// <summary>Slots opened for gems; null when the server keeps no list.</summary>
        public List<int> ActivatedSlots => HasData ? GameData.GemData.ActivatedSlots : null;
        
        /// <summary>
        /// List.Find returns null when no inactive gem has the id, which is the case the commands
        /// check for.
        /// </summary>
        public SceneObject Get(long id)
        {
            return GameData.GemData.Gems.Find(so => so.Id == id);
        }

        public SceneObject GetActive(long id)
        {
            return GameData.GemData.ActiveGems.Find(so => so.Id == id);
        }
        
        public int? ActiveGemsCount
        {
            get
            {
                // Reports 0 when there is no data or gems are disabled; otherwise it returns the
                // stored value, which may be null.
                if (HasData == false || AppModel.Settings.Features.Unit.GemsEnabled == false)
                    return 0;
                return GameData.GemData.ActiveGemsCount;
            }
        }

        /// <summary>
        /// Sum of the attack bonuses of the active gems that affect the troop type.
        /// </summary>
        public double GetTroopsBonusAttack(SceneObjectType troopType)
        {
            // e.g. two matching gems with attack bonuses of 0.1 and 0.05 give 0.15.
            return GetActiveGemBonuses(troopType).Sum(bonus => bonus.AttackBonus);
        }

        /// <summary>
        /// Sum of the defence bonuses, against the given group, of the active gems that affect the
        /// troop type.
        /// </summary>
        public double GetTroopsBonusDefence(SceneObjectType troopType, TroopsGroupId groupId)
        {
            double total = 0;
            foreach (var bonus in GetActiveGemBonuses(troopType))
            {
                // Each group and its "2" variant read the same field; any other group adds
                // nothing.
                switch (groupId)
                {
                    case TroopsGroupId.Infantry:
                    case TroopsGroupId.Infantry2:
                        total += bonus.DefenceInfantryBonus;
                        break;
                    case TroopsGroupId.Armoured:
                    case TroopsGroupId.Armoured2:
                        total += bonus.DefenceArmouredBonus;
                        break;
                    case TroopsGroupId.Artillery:
                    case TroopsGroupId.Artillery2:
                        total += bonus.DefenceArtilleryBonus;
                        break;
                    case TroopsGroupId.Aerospace:
                    case TroopsGroupId.Aerospace2:
                        total += bonus.DefenceAerospaceBonus;
                        break;
                }
            }
            return total;
        }

        /// <summary>
        /// The bonuses, at their current level, of the active gems that affect the troop type.
        /// </summary>
        private IEnumerable<GemBonus> GetActiveGemBonuses(SceneObjectType troopType)
        {
            // Lazily evaluated iterator, which yields nothing when there is no data or no active
            // list.
            if (!HasData || ActiveGems == null)
                yield break;
            foreach (var gem in ActiveGems)
            {
                var info = gem.Type.GemInfo;
                // Skips gems with no gem info or whose affected types do not include this troop
                // type.
                if (info == null || info.AffectedTypes == null || !info.AffectedTypes.Contains(troopType.Id))
                    continue;
                // A missing level info or bonus for the gem's level is skipped.
                var levelInfo = info.GetLevelInfo(gem.Level);
                if (levelInfo != null && levelInfo.Bonus != null)
                    yield return levelInfo.Bonus;
            }
        }
    }
}
