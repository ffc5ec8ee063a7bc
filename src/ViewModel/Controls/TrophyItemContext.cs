/*
 * Holds the display state of one reward entry, such as resources, troops, boosters, ratings or VIP
 * items. Each Set overload writes TrophyType plus the properties that kind uses, and returns the
 * same instance for chaining. Properties an overload does not touch keep their previous values, so
 * a reused instance can carry leftovers. OnClick checks the stored TrophyType and opens the unit
 * info form only for troop rewards, and SetFake fills sample resource values for the fake-context
 * interface.
 */
using System.Globalization;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Common.Settings;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.UnitInfo;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls
{
    public class TrophyItemContext : SimpleContext, IFakeableContext
    {
        /// <summary>
        /// Holds a TrophyTypes value as an int. The other type and index properties mean something
        /// only for the matching kind.
        /// </summary>
        public readonly IntProperty TrophyType = new IntProperty();
        public readonly StringProperty Value = new StringProperty();
        public readonly IntProperty ResourceType = new IntProperty();
        public readonly IntProperty TroopsType = new IntProperty();
        public readonly IntProperty TimeBoostType = new IntProperty();
        public readonly IntProperty RatingType = new IntProperty();
        public readonly IntProperty ResourceBoostType = new IntProperty();
        public readonly IntProperty TroopKindId = new IntProperty();
        public readonly IntProperty VipIndex = new IntProperty();
        public readonly StringProperty ItemsQuantity = new StringProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty Info = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        /// <summary>
        /// All visibility flags start off except the pack quantity, which starts shown.
        /// </summary>
        public readonly BoolProperty TopIndexVisibility = new BoolProperty(false);
        public readonly BoolProperty TitleVisibility = new BoolProperty(false);
        public readonly BoolProperty ShowPacksQuantity = new BoolProperty(true);
        public readonly BoolProperty ShowDescription = new BoolProperty();
        public readonly StringProperty GlobalMissionIconUrl = new StringProperty();

        public TrophyItemContext()
        {
        }

        /// <summary>
        /// Resource reward. Value shows count when switchValues is set. Otherwise it shows the
        /// amount cast to long, which truncates, so 12.7 becomes 12. Title keeps the untruncated
        /// amount and ItemsQuantity the count.
        /// </summary>
        public TrophyItemContext Set(ResourceTypeId type, double value, int count = 0, bool switchValues = false, bool showQuantity = true, bool showDescription = false)
        {
            ShowDescription.Set(showDescription);
            TrophyType.Set((int)TrophyTypes.Resources);
            ShowPacksQuantity.Set(showQuantity);
            Value.Set(switchValues ? count : (long)value);
            ResourceType.Set((int)type);
            Title.Set(value);
            ItemsQuantity.Set(count);

            // Resource types without a case leave the description empty.
            var description = string.Empty;
            switch (type)
            {
                case ResourceTypeId.Money:
                    description = "forms-radar-resourceType-money".Localize();
                    break;
                case ResourceTypeId.Uranium:
                    description = "forms-radar-resourceType-uranium".Localize();
                    break;
                case ResourceTypeId.Titanite:
                    description = "forms-radar-resourceType-titanite".Localize();
                    break;
                case ResourceTypeId.GoldMoney:
                    description = "forms-radar-resourceType-goldMoney".Localize();
                    break;
                case ResourceTypeId.BlackCrystals:
                    description = "forms-blackMarket-protoCrystalsTabName".Localize();
                    break;
            }

            Description.Set(description);
            // The localized template gets the resource name as argument 0 and the amount as
            // argument 1.
            Info.Set(string.Format("controls-trophyItem-resourceInfo".Localize(), description, value));
            return this;
        }

        public TrophyItemContext Set(TroopsTypeId type, long count, bool showDescription = false)
        {
            ShowDescription.Set(showDescription);

            TrophyType.Set((int)TrophyTypes.Troops);
            Value.Set(count);
            TroopsType.Set((int)type);
            // The title comes from TrophyHelper. The description is the static object type's name
            // for this troop id, used unlocalized for both Info and Description.
            Title.Set(TrophyHelper.SetName(TrophyTypes.Troops, (int)type, count));
            TitleVisibility.Set(true);
            var description = StaticData.GetObjectType((int)type).Name;
            Info.Set(description);
            Description.Set(description);
            TroopKindId.Set(TrophyHelper.GetTroopKingId((int)type));
            return this;
        }

        /// <summary>
        /// Only PvpPoints and GlobalQuestBonus get a description, and other kinds get an empty one.
        /// Title is not set here, and the global mission icon URL is set for every kind.
        /// </summary>
        public TrophyItemContext Set(UserReadContext user, TrophyTypes type, long count, bool showDescription = false)
        {
            ShowDescription.Set(showDescription);

            var value = string.Empty;
            switch (type)
            {
                case TrophyTypes.PvpPoints:
                    value = "forms-battleResult-trophy-pvpPoints".Localize();
                    break;
                case TrophyTypes.GlobalQuestBonus:
                    var globalMissionId = user.GlobalEvents.GlobalMission.QuestId;
                    // Looks up the quest of the current global mission, and the description stays
                    // empty when the user has no such quest.
                    value = user.Quests[globalMissionId] == null ? string.Empty : user.Quests[globalMissionId].GlobalMissionBonusName;
                    break;
            }
            Description.Set(value);

            TrophyType.Set((int)type);
            Value.Set(count);
            TitleVisibility.Set(true);
            GlobalMissionIconUrl.Set(GlobalEventsHelper.GetGlobalMissionBonusIcon(user));
            return this;
        }

        /// <summary>
        /// Experience and Antigen get a localized description, and any other kind keeps its
        /// previous description.
        /// </summary>
        public TrophyItemContext Set(TrophyTypes type, double value, bool showDescription = false)
        {
            ShowDescription.Set(showDescription);

            switch (type)
            {
                case TrophyTypes.Experience:
                    Description.Set("forms-battleResult-trophy-experiance".Localize());

                    break;
                case TrophyTypes.Antigen:
                    Description.Set("forms-battleResult-trophy-antigen".Localize());

                    break;
            }

            TrophyType.Set((int)type);
            Value.Set(value);
            Title.Set(TrophyHelper.SetName(type, null, value));
            TitleVisibility.Set(true);
            return this;
        }

        /// <summary>
        /// Value shows quantity, while value is read as an id. For the VIP kinds it is cast to int
        /// to pick the icon index and title. Worker only sets Info, and ShowDescription is left
        /// unchanged.
        /// </summary>
        public TrophyItemContext Set(TrophyTypes type, double value, int quantity)
        {
            TrophyType.Set((int)type);
            Value.Set(quantity);

            switch (type)
            {
                case TrophyTypes.VipPointsItem:
                    VipIndex.Set((int)TrophyHelper.GetVipPointsType((int)value));
                    Title.Set(TrophyHelper.SetName(type, null, value));
                    TitleVisibility.Set(true);
                    break;
                case TrophyTypes.VipActivator:
                    VipIndex.Set((int)TrophyHelper.GetVipActivatorType((int)value));
                    Title.Set(TrophyHelper.SetName(type, null, value));
                    TitleVisibility.Set(true);
                    break;
                case TrophyTypes.Worker:
                    Info.Set("forms-buildingShop-workers_workerName".Localize());
                    break;
            }

            return this;
        }

        /// <summary>
        /// TrophyType is always Rating and the specific rating goes into RatingType. Each of the
        /// four ratings gets its own localized description.
        /// </summary>
        public TrophyItemContext Set(RatingTypes type, double value, bool showDescription = false)
        {
            ShowDescription.Set(showDescription);

            TrophyType.Set((int)TrophyTypes.Rating);
            RatingType.Set((int)type);
            Value.Set(value);

            switch (type)
            {
                case RatingTypes.RatingPointsAttacker:
                    Description.Set("forms-battleResult-trophy-rating-attack".Localize());
                    break;
                case RatingTypes.RatingPointsDefender:
                    Description.Set("forms-battleResult-trophy-rating-def".Localize());
                    break;
                case RatingTypes.RatingPointsRaids:
                    Description.Set("forms-battleResult-trophy-rating-raid".Localize());
                    break;
                case RatingTypes.RatingPointsRobber:
                    Description.Set("forms-battleResult-trophy-rating-robber".Localize());
                    break;
            }

            return this;
        }

        /// <summary>
        /// Booster reward. For TimeBoost, value is the text shown as the item count, and quantity
        /// drives Value and Title. For ResourceBoost, switchValues puts quantity into Value as an
        /// invariant-culture string, and the title is built from boostId and quantity. Any other
        /// kind only gets TrophyType and the two flags below.
        /// </summary>
        public TrophyItemContext Set(TrophyTypes type, string value, int quantity, int timeBoostIndex, int resourceBoostIndex, int boostId, bool switchValues = false)
        {
            TrophyType.Set((int)type);
            switch (type)
            {
                case TrophyTypes.TimeBoost:
                    TimeBoostType.Set(timeBoostIndex);
                    ItemsQuantity.Set(value);
                    Value.Set(quantity);
                    Title.Set(quantity);
                    Info.Set(string.Format("controls-trophyItem-timeBoosterInfo".Localize(), value));
                    break;
                case TrophyTypes.ResourceBoost:
                    ResourceBoostType.Set(resourceBoostIndex);
                    Value.Set(switchValues ? quantity.ToString(CultureInfo.InvariantCulture) : value);
                    Title.Set(TrophyHelper.SetName(type, boostId, quantity));
                    ItemsQuantity.Set(value);
                    Info.Set(string.Format("controls-trophyItem-resourceBoosterInfo".Localize(), value));
                    break;
            }

            // Title is hidden for resource boosters and shown for the rest. The top index appears
            // only for the two booster kinds.
            TitleVisibility.Set(type != TrophyTypes.Resources && type != TrophyTypes.ResourceBoost);
            TopIndexVisibility.Set(type == TrophyTypes.TimeBoost || type == TrophyTypes.ResourceBoost);
            return this;
        }

        /// <summary>
        /// Sample content for a fake item: a resources trophy with resource type 0 and value 50.
        /// </summary>
        public void SetFake()
        {
            TrophyType.Set((int)TrophyTypes.Resources);
            ResourceType.Set(0);
            Value.Set(50);
        }

        /// <summary>
        /// Only troop rewards react. The stored troop type id is resolved through StaticData, and
        /// the unit info form opens as a non-buying source with the Own owner type.
        /// </summary>
        public void OnClick()
        {
            if (TrophyType.Value != (int) TrophyTypes.Troops)
                return;

            var unitType = StaticData.GetObjectType(TroopsType.Value);
            AppViewModel.Forms.Open(FormType.UnitInfoForm, new UnitInfoContext.State(unitType, UnitInfoContext.UnitSource.NonBuyingSource, null, TroopsOwnerType.Own));
        }

        /// <summary>
        /// Stored as an int in RatingType, so member order fixes the values: RatingPointsRobber is
        /// 2 and RatingPointsRaids is 3.
        /// </summary>
        public enum RatingTypes
        {
            RatingPointsAttacker,
            RatingPointsDefender,
            RatingPointsRobber,
            RatingPointsRaids
        }

        /// <summary>
        /// Stored as ints in TrophyType and in the switches that read it, so inserting or
        /// reordering members changes what stored values mean.
        /// </summary>
        public enum TrophyTypes
        {
            Resources,
            Experience,
            Troops,
            ResourceBoost,
            TimeBoost,
            SkillPoints,
            Antigen,
            Worker,
            GlobalQuestBonus,
            PvpPoints,
            Rating,
            VipActivator,
            VipPointsItem,
            VipPoints,
            ConstructionBlocks,
            Robberies
        }
    }
}
