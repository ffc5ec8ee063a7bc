/*
 * Fills one bindable view-model for a single reward entry, and later reacts to a tap on it. Each
 * Set* method takes the reward's Parameters, writes the observable properties that kind of reward
 * uses (type, value, title, info, description, visibility flags) and usually Weight, then returns
 * the same instance so the caller can chain or collect it. Properties a Set* call does not touch
 * keep whatever they held before. OnClick reads TrophyType back to choose an action: it opens unit
 * info for troops, invokes the stored gem callback for gems, or confirms and then sends an
 * activate command for gem chests. That command opens the chest result popup when it succeeds.
 */
using System;
using System.Globalization;
using System.Linq;
using Assets.Model.Base.Common;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Common.Misc;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Gems;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.ViewModel.Base.Forms.UnitInfo;
using Assets.ViewModel.Base.Popups;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.ViewModel.Base.Controls
{
    /// <summary>
    /// Implements IFakeableContext through SetFake; the rest of the public surface is the bindable
    /// properties below.
    /// </summary>
    public class TrophyItemContext : SimpleContext, IFakeableContext
    {
        /// <summary>
        /// Holds a Types enum value stored as int; OnClick casts it back to Types to pick the click
        /// action.
        /// </summary>
        public readonly IntProperty           TrophyType       = new IntProperty();
        public readonly StringProperty        Value            = new StringProperty();
        public readonly IntProperty           ResourceType     = new IntProperty();
        public readonly IntProperty           TroopsType       = new IntProperty();
        public readonly IntProperty           TimeBoostType    = new IntProperty();
        public readonly IntProperty           TroopBoostType   = new IntProperty();
        public readonly IntProperty           RatingType       = new IntProperty();
        public readonly IntProperty           ResourceBoostType= new IntProperty();
        public readonly IntProperty           TroopKindId      = new IntProperty();
        public readonly IntProperty           VipIndex         = new IntProperty();
        public readonly IntProperty           TournamentTypeId = new IntProperty();
        public readonly StringProperty        ItemsQuantity    = new StringProperty();
        public readonly StringProperty        Title            = new StringProperty();
        public readonly StringProperty        Info             = new StringProperty();
        public readonly StringProperty        Description      = new StringProperty();
        /// <summary>
        /// Set to true only by SetBoostItem, and only for time and resource boosts.
        /// </summary>
        public readonly BoolProperty          TopIndexVisibility = new BoolProperty(false);
        public readonly BoolProperty          TitleVisibility    = new BoolProperty(false);
        /// <summary>
        /// Defaults to true; SetResourceItem is the only method here that overwrites it.
        /// </summary>
        public readonly BoolProperty          ShowPacksQuantity = new BoolProperty(true);
        public readonly BoolProperty          ShowDescription   = new BoolProperty();
        public readonly StringProperty        GlobalMissionIconUrl = new StringProperty();

        /// <summary>
        /// Copied from Parameters.Weight by every Set* method except SetRatingItem and SetFake,
        /// which leave it unchanged.
        /// </summary>
        public long Weight { get; private set; }
        
        public TrophyItemContext SetResourceItem(Parameters param)
        {
            ShowDescription.Set(param.Source.ShowDescription);
            TrophyType.Set((int)Types.Resource);
            // With SwapValueAndCount the pack count is shown; otherwise the amount is rounded half
            // away from zero, so 2.5 becomes 3 and -2.5 becomes -3.
            Value.Set(param.Source.SwapValueAndCount ? param.Count : (long)Math.Round(param.DoubleValue, MidpointRounding.AwayFromZero));
            // The pack counter appears only when the source allows it and the count is non-zero; a
            // count of 0 hides it even when ShowCount is true.
            ShowPacksQuantity.Set(param.Source.ShowCount && (param.Count != 0));
            ResourceType.Set((int)param.Resource);
            Title.Set(param.DoubleValue);
            ItemsQuantity.Set(param.Count);
            Weight = param.Weight;
            // Stays empty for any resource type not listed in the switch, so Description and the
            // name slot in Info come out blank for those types.
            var resourceName = string.Empty;
            switch (param.Resource)
            {
                case ResourceTypeId.Money:
                    resourceName = Localizer.Instance.Localize("forms-radar-resourceType-money");
                    break;
                case ResourceTypeId.Uranium:
                    resourceName = Localizer.Instance.Localize("forms-radar-resourceType-uranium");
                    break;
                case ResourceTypeId.Titanite:
                    resourceName = Localizer.Instance.Localize("forms-radar-resourceType-titanite");
                    break;
                case ResourceTypeId.GoldMoney:
                    resourceName = Localizer.Instance.Localize("forms-radar-resourceType-goldMoney");
                    break;
                case ResourceTypeId.BlackCrystals:
                    resourceName = Localizer.Instance.Localize("forms-blackMarket-protoCrystalsTabName");
                    break;
            }
            Description.Set(resourceName);
            // The amount in Info uses Math.Round's default to-even rounding, so 2.5 shows as 2
            // here while Value above shows 3.
            Info.Set(String.Format(Localizer.Instance.Localize("controls-trophyItem-resourceInfo"), resourceName, Math.Round(param.DoubleValue)));
            return this;
        }

        public TrophyItemContext SetTroopItem(Parameters param)
        {
            ShowDescription.Set(param.Source.ShowDescription);
            TrophyType.Set((int)Types.Troops);
            Value.Set(param.Count);
            TroopsType.Set((int)param.Troop);
            // ShowTitleWithoutCount uses the plain unit name; otherwise the helper builds a name
            // from the troop id and the count.
            Title.Set(param.Source.ShowTitleWithoutCount ?
                StaticData.GetObjectType((int)param.Troop).Name :
                TrophyHelper.SetName(Types.Troops, (int)param.Troop, param.Count));
            TitleVisibility.Set(true);
            LocalizedText description = StaticData.GetObjectType((int)param.Troop).Name;
            // Copies the Title just set, so this line has to stay after the Title assignment.
            Info.Set(Title.Value);
            Description.Set(description);
            TroopKindId.Set(TrophyHelper.GetTroopKingId((int) param.Troop));
            Weight = param.Weight;
            return this;
        }

        /// <summary>
        /// Returns null instead of this when a tournament trophy has no TournamentType or when the
        /// quest state resolves to null. ShowDescription is already written by then, and for
        /// tournament kinds TournamentTypeId too.
        /// </summary>
        public TrophyItemContext SetGlobalEventTrophy(UserReadContext user, Parameters quantitativeParams, SourceDependedParameters sourceParams)
        {
            ShowDescription.Set(sourceParams.ShowDescription);
            string bonusName = string.Empty;
            // Starts as a fresh non-null state, so PvpPoints and unlisted kinds pass the null
            // check below. Only the GlobalQuestBonus and tournament branches can replace it with
            // null.
            QuestState state = new QuestState();
            var isTournament = quantitativeParams.TournamentType.HasValue;
            switch (quantitativeParams.Trophy)
            {
                case Types.PvpPoints:
                    bonusName = Localizer.Instance.Localize("forms-battleResult-trophy-pvpPoints");
                    break;
                case Types.GlobalQuestBonus:
                    state = user.GlobalEvents.GlobalMission;
                    break;
                case Types.TournamentPvpPoints:
                    if (!isTournament)
                    {
                        return null;
                    }
                    state = TournamentHelper.GetTournament(user, quantitativeParams.TournamentType.Value);
                    bonusName = TournamentHelper.GetTournamentPointsName(quantitativeParams.TournamentType.Value);
                    // Stores the tournament enum value reduced by one, so an enum value of 1 is
                    // stored as 0.
                    TournamentTypeId.Set((int)(quantitativeParams.TournamentType.Value)-1);
                    break;
                case Types.TournamentPvePoints:
                    if (!isTournament)
                    {
                        return null;
                    }
                    state = TournamentHelper.GetTournament(user, quantitativeParams.TournamentType.Value);
                    bonusName = TournamentHelper.GetTournamentPointsName(quantitativeParams.TournamentType.Value);
                    TournamentTypeId.Set((int)(quantitativeParams.TournamentType.Value) - 1);
                    break;
            }
            if (state == null)
            {
                return null;
            }
            // Only kinds that received no explicit name in the switch, such as GlobalQuestBonus,
            // take their name from the quest state.
            if (bonusName == string.Empty)
            {
                bonusName = GlobalEventsHelper.GetBonusName(user, state);
            }
            Description.Set(bonusName);
            TrophyType.Set((int)quantitativeParams.Trophy);
            Value.Set(quantitativeParams.Count);
            TitleVisibility.Set(true);
            GlobalMissionIconUrl.Set(GlobalEventsHelper.GetGlobalMissionBonusIcon(user, state));
            Weight = quantitativeParams.Weight;
            return this;
        }

        public TrophyItemContext SetPointsItem(Parameters param)
        {
            ShowDescription.Set(param.Source.ShowDescription);
            switch (param.Trophy)
            {
                case Types.Experience:
                    Description.Set(Localizer.Instance.Localize("forms-battleResult-trophy-experiance"));
                    // Experience gets its Info from a localized template filled with the raw
                    // DoubleValue; Antigen below sets only Description and leaves Info as it was.
                    Info.Set(Localizer.Instance.Localize("popups-sessionChestLoyaltyPopup-trophyItemInfo-experience", param.DoubleValue));
                    break;
                case Types.Antigen:
                    Description.Set(Localizer.Instance.Localize("forms-battleResult-trophy-antigen"));
                    break;
                case Types.SkillPoints:
                    // ShowTitleWithoutCount picks a label without a number; otherwise the template
                    // is filled with the point amount.
                    Info.Set(param.Source.ShowTitleWithoutCount ? 
                        Localizer.Instance.Localize("forms-blackMarket-protoCrystals-skillPoint") :
                        Localizer.Instance.Localize("forms-obelisk-points", param.DoubleValue));
                    break;
                case Types.VipPoints:
                    Info.Set(param.Source.ShowTitleWithoutCount ? 
                    Localizer.Instance.Localize("forms-blackMarket-items-vipTab-vipPoints") :
                    Localizer.Instance.Localize("popups-sessionChestLoyaltyPopup-trophyItemInfo-vipPoints", param.DoubleValue));
                    break;
            }
            // These common fields are written for every trophy kind, including kinds that match no
            // case above.
            TrophyType.Set((int)param.Trophy);
            Value.Set(param.DoubleValue);
            Title.Set(TrophyHelper.SetName(param.Trophy, null, param.DoubleValue));
            TitleVisibility.Set(true);
            Weight = param.Weight;
            return this;
        }

        /// <summary>
        /// Does not touch ShowDescription, so it keeps its previous value for VIP, worker and
        /// construction-block items.
        /// </summary>
        public TrophyItemContext SetVipItem(Parameters param)
        {
            TrophyType.Set((int)param.Trophy);
            // Count is the default Value; VipPointsItem and ConstructionBlocks replace it with
            // DoubleValue below.
            Value.Set(param.Count);
            switch (param.Trophy)
            {
                case Types.VipPointsItem:
                    // DoubleValue is truncated to int before the helper maps it to an icon index,
                    // so 3.9 is looked up as 3.
                    VipIndex.Set((int)TrophyHelper.GetVipPointsType((int)param.DoubleValue));
                    Title.Set(TrophyHelper.SetName(param.Trophy, null, param.DoubleValue));
                    TitleVisibility.Set(true);
                    Info.Set(Localizer.Instance.Localize("popups-sessionChestLoyaltyPopup-trophyItemInfo-vipPoints",
                            param.Source.SwapValueAndCount ? (object)param.DoubleValue : param.Count));
                    Value.Set(param.DoubleValue);
                break;
                case Types.VipActivator:
                    VipIndex.Set((int)TrophyHelper.GetVipActivatorType((int)param.DoubleValue));
                    // DoubleValue is read as a duration in seconds and turned into readable text.
                    Title.Set(GetTimeString(param.DoubleValue));
                    ItemsQuantity.Set(param.Count);
                    TitleVisibility.Set(true);
                    Info.Set(Localizer.Instance.Localize("popups-sessionChestLoyaltyPopup-trophyItemInfo-vipActivators",
                            param.Source.SwapValueAndCount ? (object)GetTimeString(param.DoubleValue, true) : param.Count.ToString(CultureInfo.InvariantCulture)));
                    break;
                case Types.Worker:
                    Info.Set(Localizer.Instance.Localize("forms-buildingShop-workers_workerName"));
                    break;
                case Types.ConstructionBlocks:
                    Value.Set(param.DoubleValue);
                    ItemsQuantity.Set(param.Count);
                    break;
            }
            Weight = param.Weight;
            return this;
        }

        /// <summary>
        /// Sets only type, rating kind, value and ShowDescription; Weight, Title and the visibility
        /// flags keep their previous values.
        /// </summary>
        public TrophyItemContext SetRatingItem(Parameters param)
        {
            ShowDescription.Set(param.Source.ShowDescription);
            TrophyType.Set((int) Types.Rating);
            RatingType.Set((int)param.Rating);
            Value.Set(param.DoubleValue);
            return this;
        }

        public TrophyItemContext SetBoostItem([NotNull] Parameters param)
        {
            TrophyType.Set((int)param.Trophy);
            switch (param.Trophy)
            {
                case Types.TimeBoost:
                    TimeBoostType.Set(param.TimeBoostIndex);
                    // For time boosts the text form goes into the quantity badge, and the numeric
                    // count goes into Value and Title.
                    ItemsQuantity.Set(param.StringValue);
                    Value.Set(param.Count);
                    Title.Set(param.Count);
                    Info.Set(string.Format(Localizer.Instance.Localize("controls-trophyItem-timeBoosterInfo"), param.StringValue));
                    // Uses the same template as Info but fills it with the count instead of
                    // StringValue.
                    Description.Set(string.Format(Localizer.Instance.Localize("controls-trophyItem-timeBoosterInfo"), param.Count));
                    break;
                case Types.ResourceBoost:
                    ResourceBoostType.Set(param.ResourceBoostIndex);
                    Value.Set(param.Count);
                    Title.Set(TrophyHelper.SetName(param.Trophy, param.BoostId, param.Count));
                    // Detailed mode shows the text value in the badge; any other mode shows the
                    // count, formatted with the invariant culture.
                    ItemsQuantity.Set((param.Source.Mode == ParametersSource.SourceMode.Detailed) ? param.StringValue : param.Count.ToString(CultureInfo.InvariantCulture));
                    Info.Set(String.Format(Localizer.Instance.Localize("controls-trophyItem-resourceBoosterInfo"), param.StringValue));
                    Description.Set(string.Format(Localizer.Instance.Localize("controls-trophyItem-resourceBoosterInfo"), param.Count));
                    break;
                case Types.TroopsBoost:
                    Info.Set(string.Format(Localizer.Instance.Localize("controls-trophyItem-troopBoosterInfo"), param.StringValue));
                    ItemsQuantity.Set(param.StringValue);
                    Title.Set(param.Count);
                    Value.Set(param.Count);
                    // Troop boosts reuse TimeBoostIndex for their icon type.
                    TroopBoostType.Set(param.TimeBoostIndex);
                    break;
            }
            
            // The title is hidden for resource boosts, and the index badge is shown only for time
            // and resource boosts.
            TitleVisibility.Set((param.Trophy != Types.Resource) && (param.Trophy != Types.ResourceBoost));
            TopIndexVisibility.Set((param.Trophy == Types.TimeBoost) || (param.Trophy == Types.ResourceBoost));
            Weight = param.Weight;
            return this;
        }

        public TrophyItemContext SetGemItem(Parameters quantitativeParams)
        {
            TrophyType.Set((int)quantitativeParams.Trophy);
            Value.Set(quantitativeParams.Count);
            // The title, which holds the count for chests, is shown only for positive counts.
            TitleVisibility.Set(quantitativeParams.Count > 0);
            ShowDescription.Set(quantitativeParams.Source.ShowDescription);
            Weight = quantitativeParams.Weight;
            switch (quantitativeParams.Trophy)
            {
                case Types.GemChest:
                    // These private fields are read by OnClick, so a chest entry keeps the id and
                    // count it was filled with until another gem call overwrites them.
                    _gemChestCantBeOpen = quantitativeParams.GemChestCantBeOpen;
                    _chestId = quantitativeParams.TypeId;
                    // Count is truncated to int; OnClick compares this value with 1 to choose
                    // between the single-chest and multi-chest dialogs.
                    _chestCount = (int)quantitativeParams.Count;
                    IconIndex.Set(GemsHelper.GetChestIconIndex(_chestId));
                    Title.Set(_chestCount);
                    GemChestBonus.Set(GemsHelper.IsGemChestBonus(_chestId));
                    Info.Set(Localizer.Instance.Localize("popups-gems-openedChestPopup-title"));
                    break;
                case Types.Gem:
                    // The gem is enabled only when its state is ActivationIsAllowed; any other
                    // state disables it.
                    GemControl.Set(new GemContext.Params
                    {
                        Id = quantitativeParams.GemId,
                        TypeId = quantitativeParams.TypeId,
                        Level = quantitativeParams.GemLevel,
                        Enabled = GemActivationState.ActivationIsAllowed == quantitativeParams.GemState,
                    });
                    // Reads the level back from GemControl, so this must follow the Set call
                    // above.
                    GemsLevel.Set(Localizer.Instance.Localize("froms-gems-gemItem-level", GemControl.Level.Value));
                    GemActivationStateId.Set((int) quantitativeParams.GemState);
                    // OnClick invokes this callback for gem items, so it has to be supplied before
                    // a gem entry can be clicked.
                    OnGemSelectedAction = quantitativeParams.OnGemSelected;
                    break;
                case Types.GemRemoval:
                    IconIndex.Set(GemsHelper.GetRemovalIconIndex(quantitativeParams.TypeId));
                    break;
            }
            return this;
        }

        /// <summary>
        /// Turns the entry into a money reward of 50 for placeholder display; all other properties
        /// keep their values.
        /// </summary>
        public void SetFake()
        {
            TrophyType.Set((int)Types.Resource);
            ResourceType.Set((int)ResourceTypeId.Money);
            Value.Set(50);
        }

        /// <summary>
        /// Receives the gem id, gem type id and gem level, in that order, from OnClick.
        /// </summary>
        public Action<long, int, int> OnGemSelectedAction;

        private int _chestId;
        private int _chestCount;
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly StringProperty GemsLevel = new StringProperty();
        public readonly IntProperty GemActivationStateId = new IntProperty();
        public readonly BoolProperty GemChestBonus = new BoolProperty();
        public GemContext GemControl = new GemContext();
        /// <summary>
        /// When true, tapping a chest entry shows no dialog and does nothing.
        /// </summary>
        private bool _gemChestCantBeOpen;
        /// <summary>
        /// Converts seconds to a TimeSpan before formatting, so 3600 becomes a one-hour span;
        /// ignoreWeeks is passed through unchanged.
        /// </summary>
        private string GetTimeString(double value, bool ignoreWeeks = false)
        {
            return DateFormatHelper.GetDateTimeString(TimeSpan.FromSeconds(value), DateFormatModes.Full, false, true, ignoreWeeks);
        }

        /// <summary>
        /// A count above one asks the server to open all chests at once. The result popup then
        /// receives no gem list, only the chest count, while a single chest passes the gems
        /// returned in the response.
        /// </summary>
        private static void OpenChest(int chestId, int chestCount = 1)
        {
            var openAll = chestCount > 1;
            new ActivateBlackMarketItemCmd(chestId, openAll).IfOk(delegate(IGameCmd cmd)
            {
                // If the finished command is not an ActivateBlackMarketItemCmd, no popup opens.
                var buyGemChestCmd = cmd as ActivateBlackMarketItemCmd;
                if (buyGemChestCmd == null)
                {
                    return;
                }
                AppViewModel.Popups.Open(PopupType.OpenGemChestPopup, new OpenGemChestPopupContext.State
                {
                    Gems = openAll ? null : buyGemChestCmd.Response.Value.ChestActivationResult.Gems,
                    ChestsCount = chestCount,
                });
            }).Execute();
        }

        /// <summary>
        /// Dispatches on the stored trophy type; types other than troops, gems and gem chests do
        /// nothing on click.
        /// </summary>
        public void OnClick()
        {
            switch ((Types) TrophyType.Value)
            {
                case Types.Troops:
                    // Closes open popups first so the unit info form is not hidden behind them.
                    AppViewModel.Popups.CloseAllPopups();
                    var objectType = StaticData.GetObjectType(TroopsType.Value);
                    AppViewModel.Forms.Open(FormType.UnitInfoForm,
                        new UnitInfoContext.State(objectType, UnitInfoContext.UnitSource.NonBuyingSource, null, TroopsOwnerType.Own));
                    return;
                case Types.Gem:
                    OnGemSelectedAction((long)GemControl.Id, GemControl.TypeId, GemControl.Level);
                    return;
                case Types.GemChest:
                    if (!_gemChestCantBeOpen)
                    {
                        // A single chest gets a yes/no confirmation, and only Yes opens it.
                        if (_chestCount == 1)
                        {
                            AppViewModel.Dialogs.OpenMessageBox(
                            Localizer.Instance.Localize("popup-openChestPopup-conformationMessage"),
                            DialogResult.Yes | DialogResult.No,
                            true,
                            (result) =>
                            {
                                if (result == DialogResult.Yes)
                                {
                                    OpenChest(_chestId, _chestCount);
                                }
                            });
                        }
                        else
                        {
                            // For several chests, Yes opens all of them and Ok opens just one; any
                            // other result does nothing.
                            AppViewModel.Dialogs.OpenMessageBox(
                                Localizer.Instance.Localize("popup-openChestPopup-conformationMessage-openMoreThenOneChest-Text"),
                                DialogResult.Ok | DialogResult.Yes, 
                                true,
                                (result) =>
                                {
                                    switch (result)
                                    {
                                        case DialogResult.Yes:
                                            OpenChest(_chestId, _chestCount);
                                            break;
                                        case DialogResult.Ok:
                                            OpenChest(_chestId,1);
                                            break;   
                                    }
                                },
                                Localizer.Instance.Localize("popup-openChestPopup-conformationMessage-openMoreThenOneChest-buttonOpenAll"),
                                Localizer.Instance.Localize("forms-gems-craftingGemsControl-popupButtonOpenChestName"));
                        }
                        
                    }
                // Returns whether or not a dialog was shown.
                return;
            }
        }
    }
}
