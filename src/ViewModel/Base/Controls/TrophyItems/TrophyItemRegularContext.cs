/*
 * Fills the bound properties of one reward item from a trophy parameters object and reacts to
 * clicks on it. Set stores the parameters and derives each property from them: the amount comes
 * from DoubleValue or Count depending on the kind, the icon from GetIconIndex, and the teleport id
 * only for sector teleports. OnClick later reads the stored parameters and TrophyType, so it acts
 * on whatever the last Set gave. SetFake fills only the type, resource and value of a placeholder
 * item and leaves the stored parameters as they were.
 */
using System;
using System.Linq;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.UnitInfo;
using Types = Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types;

namespace Assets.ViewModel.Base.Controls.TrophyItems
{
    /// <summary>
    /// View model for one reward item, filled from the trophy parameters the helpers build.
    /// </summary>
    public class TrophyItemRegularContext : SimpleContext, ISettableContext2<Trophies.Parameters>, IFakeableContext
    {
        /// <summary>
        /// Kinds whose amount is in DoubleValue; for the rest Count is the amount shown.
        /// </summary>
        private static readonly Types[] AmountInDoubleValue =
        {
            Types.Resources, Types.DragonResources, Types.AllianceResources, Types.VipPointsItem,
            Types.ConstructionBlocks, Types.Robberies,
        };

        /// <summary>
        /// The trophy kind as its int value; OnClick compares it with Gem and Troops.
        /// </summary>
        public readonly IntProperty TrophyType = new IntProperty();
        /// <summary>
        /// The rounded DoubleValue for the kinds in AmountInDoubleValue, otherwise Count.
        /// </summary>
        public readonly StringProperty Value = new StringProperty();
        /// <summary>
        /// StringValue when present, otherwise Count as text.
        /// </summary>
        public readonly StringProperty ItemsQuantity = new StringProperty();
        /// <summary>
        /// Empty when the trophy has no positive duration.
        /// </summary>
        public readonly StringProperty Duration = new StringProperty();
        /// <summary>
        /// The dragon resource for DragonResources trophies, the plain resource for every other
        /// kind.
        /// </summary>
        public readonly IntProperty ResourceType = new IntProperty();
        public readonly IntProperty TroopsType = new IntProperty();
        public readonly IntProperty TimeBoostType = new IntProperty();
        public readonly IntProperty RatingType = new IntProperty();
        public readonly IntProperty ResourceBoostType = new IntProperty();
        public readonly IntProperty TournamentTypeId = new IntProperty();
        /// <summary>
        /// Chosen per kind by GetIconIndex.
        /// </summary>
        public readonly IntProperty IconIndex = new IntProperty();
        /// <summary>
        /// True only for kinds listed in Trophies.ItemsWithTopIndex.
        /// </summary>
        public readonly BoolProperty TopIndexVisibility = new BoolProperty(false);

        /// <summary>
        /// Random (0) or directed (1) teleport; null for other kinds.
        /// </summary>
        public int? SectorTeleportTypeId { get; private set; }
        public BlackMarketPackType UpgradePackTypeId { get; private set; }
        public long Weight { get; private set; }

        /// <summary>
        /// Starts as an empty parameters object, so GetCurrentParams and OnClick have an object to
        /// read before the first Set.
        /// </summary>
        private Trophies.Parameters _params = new Trophies.Parameters();

        /// <summary>
        /// Returns the last non-null parameters given to Set, or the initial empty object.
        /// </summary>
        public Trophies.Parameters GetCurrentParams()
        {
            return _params;
        }

        /// <summary>
        /// A null trophy leaves the item as it was.
        /// </summary>
        public virtual void Set(UserReadContext user, Trophies.Parameters param)
        {
            // Every property keeps its previous value, and _params is not replaced.
            if (param == null)
                return;
            _params = param;
            TrophyType.Set((int)param.Trophy);
            // Midpoints round away from zero: a DoubleValue of 2.5 shows 3, and 1234.4 shows 1234.
            if (AmountInDoubleValue.Contains(param.Trophy))
                Value.Set((long)Math.Round(param.DoubleValue, MidpointRounding.AwayFromZero));
            else
                Value.Set(param.Count);
            ItemsQuantity.Set(param.StringValue ?? param.Count.ToString());
            // A duration of 90 seconds becomes a 1 min 30 s span formatted in the full mode; 0 or
            // less gives an empty string.
            Duration.Set(param.Duration > 0 ? TimeSpan.FromSeconds(param.Duration).GetDateTimeString(Assets.Model.Common.Misc.DateFormatModes.Full) : string.Empty);
            ResourceType.Set(param.Trophy == Types.DragonResources ? (int)param.DragonResource : (int)param.Resource);
            TroopsType.Set((int)param.Troop);
            TimeBoostType.Set(param.TimeBoostIndex);
            RatingType.Set((int)param.Rating);
            ResourceBoostType.Set(param.ResourceBoostIndex);
            // 0 when the trophy has no tournament type.
            TournamentTypeId.Set(param.TournamentType.HasValue ? (int)param.TournamentType.Value : 0);
            IconIndex.Set(GetIconIndex(param));
            TopIndexVisibility.Set(Trophies.ItemsWithTopIndex.Contains(param.Trophy));
            // Only for sector teleports: 1 when directed, 0 when random; null for every other
            // kind.
            SectorTeleportTypeId = param.Trophy == Types.SectorTeleport ? (param.SectorTeleportDirectedType ? 1 : 0) : (int?)null;
            UpgradePackTypeId = param.PackType;
            Weight = param.Weight;
        }

        /// <summary>
        /// Gem chests and removals map their TypeId through GemsHelper, daily resets use the quest
        /// kind, alliance resources use their resource type, and all other kinds use TypeId as it
        /// is.
        /// </summary>
        private static int GetIconIndex(Trophies.Parameters param)
        {
            switch (param.Trophy)
            {
                case Types.GemChest:
                    return GemsHelper.GetChestIconIndex(param.TypeId);
                case Types.GemRemoval:
                    return GemsHelper.GetRemovalIconIndex(param.TypeId);
                case Types.ResetDaily:
                    return param.DailyQuestKind;
                case Types.AllianceResources:
                    return (int)param.AllianceResourceType;
                default:
                    return param.TypeId;
            }
        }

        /// <summary>
        /// Placeholder item of 50 money. Only these three properties change, so the rest keep
        /// earlier values and _params is untouched.
        /// </summary>
        public void SetFake()
        {
            TrophyType.Set((int)Types.Resources);
            ResourceType.Set((int)ResourceTypeId.Money);
            Value.Set(50);
        }

        /// <summary>
        /// Troop rewards open a detail form and a gem goes to the selection its storage gave; every
        /// other kind ignores clicks.
        /// </summary>
        public void OnClick()
        {
            // A gem trophy with a selection callback passes its gem id, type id and level to it
            // and does nothing else.
            if (TrophyType.Value == (int)Types.Gem && _params.OnGemSelected != null)
            {
                _params.OnGemSelected(_params.GemId, _params.TypeId, _params.GemLevel);
                return;
            }
            // Every kind but troops stops here, including a gem without a callback.
            if (TrophyType.Value != (int)Types.Troops)
                return;
            // Open popups are closed before the unit form is opened.
            AppViewModel.Popups.CloseAllPopups();
            // Maps the stored troop type back to its static object type.
            var unitType = StaticData.GetObjectType(TroopsType.Value);
            // Opens the unit form as a non-buying view of the player's own troops.
            AppViewModel.Forms.Open(FormType.UnitInfoForm, new UnitInfoContext.State(unitType, UnitInfoContext.UnitSource.NonBuyingSource, null, Assets.ViewModel.Controls.TroopsOwnerType.Own));
        }
    }
}
