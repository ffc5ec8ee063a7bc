/*
 * Turns server fault codes into localized error popups. A table built on first use maps each known
 * ErrorCode to display text. Callers first ask CanProcess whether a fault is recognized, then ask
 * GetMessage for the text and GetButtons for the buttons. CanProcess must run before GetMessage:
 * it is the only place that fills the table, and GetMessage reads the table by direct index.
 * GetMessage adds a header and help steps depending on ErrorSource, attaches user info from the
 * base class, and for the three moving-unit limit codes inserts the player's current limit from
 * the user model and static technology data.
 */
using System.Collections.Generic;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Network.GameServer.Utils;
using Assets.ViewModel.Popups;

namespace Assets.Model.Common.Errors.Handlers
{
    /// <summary>
    /// Overrides CanProcess, GetMessage and GetButtons of ErrorHandler. Its only state is the
    /// per-instance message table, so each instance builds and localizes its own copy of every
    /// text.
    /// </summary>
    public class LogicErrorHandler : ErrorHandler
    {
        /// <summary>
        /// Id of the technology whose current level GetUnitLimitMessage compares with its static
        /// level count. The same id is used for the user's technology entry and for the static
        /// object type, so both lookups refer to one technology.
        /// </summary>
        private const int MovingFrontSizeTechnologyId = 1098;

        /// <summary>
        /// Maps each recognized code to text that was already localized when AddCodes ran. It stays
        /// empty until the first CanProcess call, and a Count of zero is the signal that triggers
        /// filling it.
        /// </summary>
        private readonly Dictionary<ErrorCode, string> _errorMessages = new Dictionary<ErrorCode, string>(); 

        /// <summary>
        /// Does no work, so a new instance holds an empty table until CanProcess is first called.
        /// </summary>
        public LogicErrorHandler()
        {
        }

        /// <summary>
        /// Returns true only for a non-null fault whose ErrorCode has an entry in the table. Any
        /// other code, and null, give false. GetMessage is only safe to call for a fault that got
        /// true here.
        /// </summary>
        public override bool CanProcess(FaultDto faultDto)
        {
            // Lazy initialization: the first call fills the table, and later calls skip this
            // because Count is then nonzero. All texts are therefore localized once, at the moment
            // of this first call, and are reused afterwards without asking the localizer again.
            if (_errorMessages.Count == 0) AddCodes();

            // The null check comes first, so a null fault returns false instead of throwing when
            // ErrorCode is read.
            if (faultDto != null && _errorMessages.ContainsKey(faultDto.ErrorCode)) return true;
            return false;
        }

        /// <summary>
        /// Builds the popup text for a fault already accepted by CanProcess. MainMessage is the
        /// table text, with a localized header line in front for the Auth and SignIn sources. The
        /// base class supplies the steps text and the user info. Example: a SignIn fault with
        /// EmailAlreadyInUse gives the sign-in header, a line break, then the email-in-use text,
        /// plus the StepsB steps.
        /// </summary>
        public override CmdErrorMessage GetMessage(FaultDto faultDto, ErrorSource source)
        {
            var message = new CmdErrorMessage();
            // Direct indexing throws KeyNotFoundException for a code missing from the table, or
            // for any code if the table was never filled. A null fault throws
            // NullReferenceException. Neither case is guarded here, which is why CanProcess has to
            // accept the fault first.
            var content = _errorMessages[faultDto.ErrorCode];
            
            // Only Auth and SignIn change the layout of the message; the switch decides both the
            // header and whether steps are shown.
            switch (source)
            {
                case ErrorSource.Auth:
                    message.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-logicErrorDuringAuthentication") + (System.Environment.NewLine) + content;
                    // Both authentication-related sources share the StepsB steps text from the
                    // base class, shown next to the main text.
                    message.StepsMessage = GetSteps(StepsTypeId.StepsB);
                    break;
                case ErrorSource.SignIn:
                    message.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-logicErrorDuringSingIn") + (System.Environment.NewLine) + content;
                    message.StepsMessage = GetSteps(StepsTypeId.StepsB);
                    break;
                // Any other source shows the table text alone, and StepsMessage keeps whatever
                // value a new CmdErrorMessage starts with.
                default:
                    message.MainMessage = content;
                    break;
            }

            // User info from the base class is attached for every source, kept in ExceptionMessage
            // rather than mixed into the main text.
            message.ExceptionMessage = GetUserInfo();

            // Runs last because it may format or fully replace the MainMessage built above. Run
            // earlier, it would format text that the switch then overwrites.
            FillParamsIfNeed(faultDto.ErrorCode, message);

            return message;
        }

        /// <summary>
        /// Every fault gets an OK button. Auth and SignIn sources also get Support, joined by
        /// bitwise OR so both flags are set in one value. Only the source decides this; the fault
        /// itself is not inspected.
        /// </summary>
        public override DialogResult GetButtons(FaultDto faultDto, ErrorSource source)
        {
            // Starts from Ok so that sources not named in the switch still get a single OK button.
            var result = DialogResult.Ok;

            switch (source)
            {
                case ErrorSource.Auth:
                case ErrorSource.SignIn:
                    result = result | DialogResult.Support;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Only the three moving-unit limit codes need values filled in at runtime; any other code
        /// leaves the message unchanged. Each case passes a selector that picks its own count from
        /// the same MovingUnitCount limits, along with the key of the text shown when the
        /// technology is fully upgraded.
        /// </summary>
        private void FillParamsIfNeed(ErrorCode code, CmdErrorMessage message)
        {
            switch (code)
            {
                case ErrorCode.Unit_CaravanMovingLimitReached:
                    // Caravans take CaravansCount from the limits and use their own max-level
                    // text.
                    GetUnitLimitMessage(message, c => c.CaravansCount, "model-logic-errorManager-caravanMovingLimitReachedTechMaxLevel");
                    break;
                case ErrorCode.Unit_AttackMovingLimitReached:
                    GetUnitLimitMessage(message, c => c.AttackCount, "model-logic-errorManager-attackMovingLimitReachedTechMaxLevel");
                    break;
                case ErrorCode.Unit_ReconMovingLimitReached:
                    GetUnitLimitMessage(message, c => c.ReconCount, "model-logic-errorManager-attackMovingLimitReachedTechMaxLevel");
                    break;
            }
        }

        /// <summary>
        /// Reads the current user and takes one count from the user's moving-unit limits through
        /// limitSelector. It then writes that number into MainMessage with string.Format. If the
        /// user's MovingFrontSizeTechnologyId technology has reached its static level count, the
        /// current text is replaced by the ifMaxLevelKey text first. Example: a limit of 3 and the
        /// text "Only {0} caravans can move" give "Only 3 caravans can move".
        /// </summary>
        private void GetUnitLimitMessage(CmdErrorMessage message, System.Func<MovingUnitCount, int> limitSelector, string ifMaxLevelKey)
        {
            // Starts at zero and is assigned inside the user block, so it is still available for
            // formatting after that block closes.
            var limit = 0;
            // The using block disposes the user object when it ends. The limit and any replacement
            // text are copied out into a local and into message before then.
            using (var user = AppModel.ReadUser())
            {
                // GetMovingUnitCountLimit returns the limits for all kinds of moving unit at once.
                // The selector picks the one that matches the error code, so this one method
                // serves all three codes.
                limit = limitSelector(user.Technologies.GetMovingUnitCountLimit());
                // The user's technology entry supplies the current level, and the static object
                // type for the same id supplies how many levels exist in total.
                var tech = user.Technologies[MovingFrontSizeTechnologyId];
                var techType = StaticData.GetObjectType(MovingFrontSizeTechnologyId);
                // A level equal to or above LevelsCount means no further upgrade of this
                // technology can raise the limit, so the message switches to the max-level text.
                if (tech.Level >= techType.SaleableInfo.LevelsCount)
                {
                    // Replaces the whole MainMessage, including any Auth or SignIn header and the
                    // table text that GetMessage put there.
                    message.MainMessage = Localizer.Instance.Localize(ifMaxLevelKey);
                }
            }
            // Formats whichever text is current, outside the user block. String.Format ignores an
            // argument that has no placeholder, so a text without {0} passes through unchanged. A
            // stray single brace in the text, or a placeholder index above zero, makes Format
            // throw a FormatException.
            message.MainMessage = string.Format(message.MainMessage, limit);
        }

        #region Init

        /// <summary>
        /// Registers every code this handler accepts, each with text resolved immediately through
        /// Loc. It is called once, from CanProcess. Because Add overwrites, a code registered twice
        /// keeps only its last text. Several codes share one key and so show identical text.
        /// </summary>
        private void AddCodes()
        {
            // Store and in-app purchase failures are handled here like game rule errors, using the
            // same popup flow and buttons.
            Add(ErrorCode.InAppPurchaseError, Loc("model-logic-errorManager-InAppPurchaseError"));
            Add(ErrorCode.InAppItemAlreadyOwned, Loc("model-logic-errorManager-InAppItemAlreadyOwned"));
            Add(ErrorCode.InAppHasNotMyPayments, Loc("model-logic-errorManager-InAppHasNotMyPayments"));
            Add(ErrorCode.InAppInitFailed, Loc("model-logic-errorManager-InAppInitFailed"));
            Add(ErrorCode.InAppBillingUnavailable, Loc("model-logic-errorManager-InAppBillingUnavailable"));
            Add(ErrorCode.InAppInventoryLoadFailed, Loc("model-logic-errorManager-InAppInventoryLoadFailed"));
            Add(ErrorCode.InAppConsumeFailed, Loc("model-logic-errorManager-InAppConsumeFailed"));
            Add(ErrorCode.InAppEmptyProducts, Loc("model-logic-errorManager-InAppEmptyProducts"));

            // Network and server availability codes also get a table entry, so CanProcess accepts
            // them as well.
            Add(ErrorCode.GameServerNetworkErrorWithRestart, Loc("model-logic-errorManager-GameServerNetworkErrorWithRestart"));
            Add(ErrorCode.GameServerNetworkError, Loc("model-logic-errorManager-GameServerNetworkError"));
            Add(ErrorCode.AuthServerUnavaliable, Loc("model-logic-errorManager-AuthServerUnavaliable"));
            Add(ErrorCode.GameServerUnavaliable, Loc("model-logic-errorManager-GameServerUnavaliable"));

            // Unrelated authentication codes share generic keys: two show the internal-error text,
            // and the next six show the malformed-request text. From the message alone the player
            // cannot tell these codes apart.
            Add(ErrorCode.WrongAppId, Loc("model-auth-errorManager-internalError"));
            Add(ErrorCode.CannotUpdateSession, Loc("model-auth-errorManager-internalError"));
            Add(ErrorCode.UserNotFound, Loc("model-auth-errorManager-malformRequest"));
            Add(ErrorCode.WrongUserSecurityKey, Loc("model-auth-errorManager-malformRequest"));
            Add(ErrorCode.SocialIdIsBoundToAnotherGlobalId, Loc("model-auth-errorManager-malformRequest"));
            Add(ErrorCode.InvalidClusterId, Loc("model-auth-errorManager-malformRequest"));
            Add(ErrorCode.ThereIsNoSecureConnection, Loc("model-auth-errorManager-malformRequest"));
            Add(ErrorCode.UserDoesNotHaveGlobalUd, Loc("model-auth-errorManager-malformRequest"));
            Add(ErrorCode.PasswordIsEmpty, Loc("model-auth-errorManager-PasswordIsEmpty"));
            Add(ErrorCode.EmailOrPasswordEmpty, Loc("model-auth-errorManager-EmailOrPasswordEmpty"));
            Add(ErrorCode.GlobalUserValidationFailed, Loc("model-auth-errorManager-GlobalUserValidationFailed"));
            Add(ErrorCode.CannotCreateGlobalUser, Loc("model-auth-errorManager-CannotCreateGlobalUser"));
            Add(ErrorCode.GlobalIdIsBoundToAnotherSocialId, Loc("model-auth-errorManager-GlobalIdIsBoundToAnotherSocialId"));
            Add(ErrorCode.EmailAlreadyInUse, Loc("model-auth-errorManager-emailAlreadyInUse"));
            Add(ErrorCode.FacebookValidationFailed, Loc("model-auth-errorManager-facebookValidationFailed"));

            Add(ErrorCode.ServerUnknown, Loc("model-logic-errorManager-unknown"));

            Add(ErrorCode.Generic_InvalidClientVersion, Loc("model-logic-errorManager-invalidClientVersion"));

            Add(ErrorCode.AccountRestriction_CanNotBeAttacked, Loc("model-logic-errorManager-AccountRestriction_CanNotBeAttacked"));
            Add(ErrorCode.AccountRestriction_MessagesSendingForbidden, Loc("model-logic-errorManager-AccountRestriction_MessagesSendingForbidden"));
            Add(ErrorCode.AccountRestriction_TradingUnitsForbidden, Loc("model-logic-errorManager-AccountRestriction_TradingUnitsForbidden"));
            
            Add(ErrorCode.ServerUnavailable, Loc("model-logic-errorManager-update"));
            Add(ErrorCode.Generic_ObjectNotFound, Loc("model-logic-errorManager-objectNotFound"));
            Add(ErrorCode.Generic_ObjectTypeMismatch, Loc("model-logic-errorManager-objectTypeMistmatch"));
            Add(ErrorCode.Generic_ObjectsDataMismatch, Loc("model-logic-errorManager-objectDataMistmatch"));
            Add(ErrorCode.Generic_InvalidObjectLevel, Loc("model-logic-errorManager-invalidObjectLevel"));
            Add(ErrorCode.Generic_NotEnoughResources, Loc("model-logic-errorManager-notEnoughResources"));
            Add(ErrorCode.Generic_TroopsWrongCount, Loc("model-logic-errorManager-troopWrongCount"));
            Add(ErrorCode.Generic_UserLevelsMismatch, Loc("model-logic-errorManager-userLevelsMistmatch"));
            Add(ErrorCode.Generic_ObjectTypeNotFound, Loc("model-logic-errorManager-objectTypeNotFound"));
            Add(ErrorCode.Generic_InvalidObjectType, Loc("model-logic-errorManager-invalidObjectType"));
            Add(ErrorCode.Generic_NotEnoughFriends, Loc("model-logic-errorManager-notEnoughFriends"));
            Add(ErrorCode.Generic_UserIsNotFriend, Loc("model-logic-errorManager-Generic_UserIsNotFriend"));
            Add(ErrorCode.Generic_InsufficientUserLevel, Loc("model-logic-errorManager-Generic_InsufficientUserLevel"));
            // Keys are passed exactly as written. From here on some keys drop the
            // model-logic-errorManager prefix, and the localizer is asked only for the exact
            // string given.
            Add(ErrorCode.Generic_WrongResources, Loc("Generic_WrongResources"));
            Add(ErrorCode.Generic_WrongTroops, Loc("Generic_WrongTroops"));
            Add(ErrorCode.Generic_UserIsNotPlacedOnMap, Loc("message_userIsNotPlacedOnMap"));
            Add(ErrorCode.Generic_FunctionalityIsDisabledForUser, Loc("Generic_FunctionalityIsDisabledForUser"));
            Add(ErrorCode.Generic_FunctionalityIsDisabled, Loc("Generic_FunctionalityIsDisabled"));
            Add(ErrorCode.Generic_UserIsUnderElderProtection, Loc("Generic_UserIsUnderElderProtection"));

            Add(ErrorCode.Shop_ObjectCannotBeBought, Loc("model-logic-errorManager-objectCannotBeBought"));
            Add(ErrorCode.Shop_NotEnoughResources, Loc("model-logic-errorManager-shopNotEnoughResources"));
            Add(ErrorCode.Shop_RequiredObjectMissing, Loc("model-logic-errorManager-showRequiredObjectMissing"));
            Add(ErrorCode.Shop_ObjectOfSameGroupInProgress, Loc("model-logic-errorManager-shopObjectOfSameGroupInProgress"));
            Add(ErrorCode.Shop_ObjectLimitReached, Loc("model-logic-errorManager-shopObjectLimitReached"));
            Add(ErrorCode.Shop_MaximumLevelReached, Loc("model-logic-errorManager-shopMaximumLevelReached"));
            Add(ErrorCode.Shop_ExistingObjectsOfSameTypeShouldHaveMaxLevel, Loc("model-logic-errorManager-shopExistingObjectsOfSameTypeShouldHaveMaxLevel"));
            Add(ErrorCode.Shop_TroopsWrongCountToBuy, Loc("model-logic-errorManager-shopTroopsWrongCountToBuy"));
            Add(ErrorCode.Shop_TooLowMoneyBalance, Loc("model-logic-errorManager-ShopTooLowMoneyBalance"));
            Add(ErrorCode.Shop_ConstructionWorkersCountLimitReached, Loc("model-logic-errorManager-ShopConstructionWorkersCountLimitReached"));
            Add(ErrorCode.Shop_TroopsQueueLimitReached, Loc("model-logic-errorManager-Shop_TroopsQueueLimitReached"));
            
            Add(ErrorCode.Drawing_AlreadyExists, Loc("model-logic-errorManager-drawingAlreadyExists"));
            Add(ErrorCode.Drawing_NotCollected, Loc("model-logic-errorManager-drawingNotCollected"));
            Add(ErrorCode.Drawing_NotFound, Loc("model-logic-errorManager-drawingNotFound"));
            Add(ErrorCode.Drawing_PartNotFound, Loc("model-logic-errorManager-drawingPartNotFound"));
            Add(ErrorCode.Drawing_UserStationAlreadyClicked, Loc("model-logic-errorManager-Drawing_UserStationAlreadyClicked"));

            Add(ErrorCode.Technology_AlreadyExists, Loc("model-logic-errorManager-technologyAlreadyExists"));

            Add(ErrorCode.Sector_RegularBuildingsSquare, Loc("model-logic-errorManager-sectorRegularBuildingsSquare"));
            Add(ErrorCode.Sector_DefensiveBuildingsSquare, Loc("model-logic-errorManager-sectorDefenciveBuildingsSquare"));
            Add(ErrorCode.Sector_WallsAreLongerThenPossible, Loc("model-logic-errorManager-sectorWallAreLongerThanPossible"));
            Add(ErrorCode.Sector_InvalidName, Loc("model-logic-errorManager-sectorInvalidName"));
            Add(ErrorCode.Sector_ScenesDataMismatch, Loc("model-logic-errorManager-sectorScenesDataMistmatch"));
            Add(ErrorCode.Sector_BuildingIsNotBroken, Loc("model-logic-errorManager-sectorBuildingIsNotBroken"));
            Add(ErrorCode.Sector_YouAlreadyRepairedBuildingForUserToday, Loc("model-logic-errorManager-sectorYouAlreadyRepairedBuildingForUserToday"));
            Add(ErrorCode.Sector_CannotHideBuilding, Loc("model-logic-errorManager-Sector_BuildingCouldNotBeClicked"));
            Add(ErrorCode.Sector_BuildingHasNoLocalStorage, Loc("model-logic-errorManager-Sector_BuildingHasNoLocalStorage"));
            Add(ErrorCode.Sector_TooEarlyToCollectResources, Loc("model-logic-errorManager-Sector_TooEarlyToCollectResources"));
            Add(ErrorCode.Sector_BuildingCanBeRepairedByOwnerOnly, Loc("model-logic-errorManager-Sector_BuildingCanBeRepairedByOwnerOnly"));

            Add(ErrorCode.Trading_NotEnoughCaravans, Loc("model-logic-errorManager-tradingNotEnoughCaravans"));
            Add(ErrorCode.Trading_InvalidOffer, Loc("model-logic-errorManager-tradingInvalidOffer"));
            Add(ErrorCode.Trading_SameResourcesOffered, Loc("model-logic-errorManager-tradingSameResourcesOffered"));
            Add(ErrorCode.Trading_SameDrawingsOffered, Loc("model-logic-errorManager-tradingSameDrawingsOffered"));
            Add(ErrorCode.Trading_InvalidExchangeRate, Loc("model-logic-errorManager-tradingInvalidExchangeRate"));
            Add(ErrorCode.Trading_OfferAlreadyAcceptedOrRemovedByOwner, Loc("model-logic-errorManager-tradingOfferAleadyAcceptedOrRemovedByOwner"));
            Add(ErrorCode.Trading_CapacityDailyLimitReached, Loc("model-logic-errorManager-tradingDailyAcceptOfferLimitReached"));

            Add(ErrorCode.Boost_ObjectIdNotSet, Loc("model-logic-errorManager-boostObjectIdNotSet"));
            Add(ErrorCode.Boost_BoostNotFound, Loc("model-logic-errorManager-boostNotFound"));
            Add(ErrorCode.Boost_ObjectNotFoundOrNotConstructing, Loc("model-logic-errorManager-boostNotFoundOrNotCostructing"));
            Add(ErrorCode.Boost_ResourceMiningBoostAlreadyActive, Loc("model-logic-errorManager-boostResourceMiningBoostAlreadyActive"));
            Add(ErrorCode.Boost_CannotBoostBrokenBuilding, Loc("model-logic-errorManager-boostCannotBoostBrokenBuilding"));
            Add(ErrorCode.Boost_CannotBoostBuilding, Loc("model-logic-errorManager-boostCannotBoostBuilding"));

            Add(ErrorCode.Points_ObjectHasZeroLevel, Loc("model-logic-errorManager-pointsObjectHasZeroLevel"));
            Add(ErrorCode.Points_ObjectIsConstructing, Loc("model-logic-errorManager-pointsObjectIsConstructing"));
            Add(ErrorCode.Points_NegativeAmountToAdd, Loc("model-logic-errorManager-pointsNegativeAmountToAdd"));

            Add(ErrorCode.UserResourceFlow_LimitReached, Loc("model-logic-errorManager-userResourceFlowLimitReached"));
            Add(ErrorCode.UserResourceFlow_ResourceCaravansTotalDailyLimitReached, Loc("model-logic-errorManager-userResourceFlowResourceCaravansTotalDailyLimitReached"));
            Add(ErrorCode.UserResourceFlow_ResourceCaravansUserDailyLimitReached, Loc("model-logic-errorManager-userResourceFlowResourceCaravansUserDailyLimitReached"));
            Add(ErrorCode.UserResourceFlow_DrawingCaravansTotalDailyLimitReached, Loc("model-logic-errorManager-userResourceFlowDrawingCaravansTotalDailyLimitReached"));
            Add(ErrorCode.UserResourceFlow_ReceipientIncommingLimitReached, Loc("model-logic-errorManager-UserResourceFlow_ReceipientIncommingLimitReached"));
            Add(ErrorCode.UserResourceFlow_ReceipientIncommingDrawigsLimitReached, Loc("model-logic-errorManager-UserResourceFlow_ReceipientIncommingDrawigsLimitReached"));

            Add(ErrorCode.Treasure_InvalidBoxRequest, Loc("model-logic-errorManager-treasureInvalidBoxRequest"));
            Add(ErrorCode.Treasure_OpenedBoxesLimitReached, Loc("model-logic-errorManager-treasureOpenedBoxesLimitReached"));
            Add(ErrorCode.Treasure_OpenedFriendsBoxesLimitReached, Loc("model-logic-errorManager-treasureOpenedFriendsBoxesLimitReached"));

            Add(ErrorCode.Troops_CannotPerformHostileActionsAgainstAllies, Loc("model-logic-errorManager-troopsCannotPerformHostileActionsAgainstAllies"));
            Add(ErrorCode.Troops_UnitSizeLimitReached, Loc("model-logic-errorManager-troopsUnitSizeLimitReached"));

            Add(ErrorCode.Kit_AlreadyBoughtToday, Loc("model-logic-errorManager-kitAlreadyBoughtToday"));

            Add(ErrorCode.Kit_WrongUserLevel, Loc("model-logic-errorManager-kitInsufficientLevel"));
            Add(ErrorCode.Kit_CommandCenterRequired, Loc("model-logic-errorManager-kitCommandCenterRequired"));

            Add(ErrorCode.Cancel_ObjectNotFoundOrNotConstructing, Loc("model-logic-errorManager-cancelObjectNotFoundOrNotConstructing"));
            Add(ErrorCode.Cancel_CouldNotCancelTradingOfferUnit, Loc("model-logic-errorManager-cancelCouldNotCancelTradingOfferUnit"));
            Add(ErrorCode.Cancel_CancellationPeriodIsOver, Loc("model-logic-errorManager-cancelCancellationPeriodIsOver"));
            Add(ErrorCode.Cancel_CouldCancelMovingForwardUnitOnly, Loc("model-logic-errorManager-cancelCouldCancelMovingForwardUnitOnly"));
            Add(ErrorCode.Cancel_CancelAlreadyInProgress, Loc("model-logic-errorManager-cancelAlreadyInProgress"));
            Add(ErrorCode.Cancel_CancelIsNotAllowed, Loc("model-logic-errorManager-cancelIsNotAllowed"));
            Add(ErrorCode.Cancel_ResourcesFlowLimitReached, Loc("Cancel_ResourcesFlowLimitReached"));
            
            Add(ErrorCode.Unit_UnitNotFound, Loc("model-logic-errorManager-unitNotFound"));
            Add(ErrorCode.Unit_UserIsNotUnitOwner, Loc("model-logic-errorManager-unitUserIsNotUnitOwner"));
            // These three texts are the ones FillParamsIfNeed later passes to string.Format with
            // the moving-unit limit. A {0} in them is replaced by the number, and any literal
            // brace has to be doubled.
            Add(ErrorCode.Unit_CaravanMovingLimitReached, Loc("model-logic-errorManager-caravanMovingLimitReached"));
            Add(ErrorCode.Unit_AttackMovingLimitReached, Loc("model-logic-errorManager-attackMovingLimitReached"));
            Add(ErrorCode.Unit_ReconMovingLimitReached, Loc("model-logic-errorManager-reconMovingLimitReached"));

            Add(ErrorCode.Mine_MineNotFound, Loc("model-logic-errorManager-mineNotFound"));
            Add(ErrorCode.Mine_UserIsNotMineOwner, Loc("model-logic-errorManager-mineUserIsNotMineOwner"));
            Add(ErrorCode.Mine_MineIsClosed, Loc("model-logic-errorManager-mineIsClosed"));
            Add(ErrorCode.Mine_TooEarlyToCollect, Loc("model-logic-errorManager-mineTooEarlyToCollect"));
            Add(ErrorCode.Mine_CountLimitReached, Loc("model-logic-errorManager-mineCountLimitReached"));
            Add(ErrorCode.Mine_LevelIsTooHigh, Loc("Generic_UserIsNotPlacedOnMap_title"));
            Add(ErrorCode.Mine_LevelIsTooLow, Loc("Generic_UserIsNotPlacedOnMap_title"));

            Add(ErrorCode.SpecialOffer_OfferIndexOutOfRange, Loc("model-logic-errorManager-SpecialOffer_OfferIndexOutOfRange"));
            Add(ErrorCode.SpecialOffer_BoughtOffersLimitReached, Loc("model-logic-errorManager-SpecialOffer_BoughtOffersLimitReached"));
            Add(ErrorCode.SpecialOffer_OfferAlreadyBought, Loc("model-logic-errorManager-SpecialOffer_OfferAlreadyBought"));
            Add(ErrorCode.SpecialOffer_BoughtObjectsLimitReached, Loc("model-logic-errorManager-SpecialOffer_BoughtObjectsLimitReached"));
            Add(ErrorCode.SpecialOffer_CoordinatesNotSetForBuilding, Loc("model-logic-errorManager-SpecialOffer_CoordinatesNotSetForBuilding"));

            Add(ErrorCode.FailedToAddCreaditStrangeVotesValue, Loc("model-logic-errorManager-failedToAddCreditStrangeVotesValue"));

            Add(ErrorCode.Message_MessageLimitPerDayReached, Loc("model-logic-errorManager-messageLimitPerDayReached"));
            Add(ErrorCode.Message_AllianceLeaderMessagesDailyLimitReached, Loc("model-logic-errorManager-allianceLeaderMessagesDailyLimitReached"));
            Add(ErrorCode.Message_AllianceDeputiesMessagesDailyLimitReached, Loc("model-logic-errorManager-allianceDeputiesMessagesDailyLimitReached"));

            Add(ErrorCode.Cyborg_UserIsNotFriend, Loc("model-logic-errorManager-Cyborg_UserIsNotFriend"));
            Add(ErrorCode.Cyborg_CyborgLaboratoryRequired, Loc("model-logic-errorManager-Cyborg_CyborgLaboratoryRequired"));
            Add(ErrorCode.Cyborg_CyborgIsAlreadyCreatedFromUser, Loc("model-logic-errorManager-Cyborg_CyborgIsAlreadyCreatedFromUser"));
            Add(ErrorCode.Cyborg_CyborgIsAlreadyCreatedForGivenUser, Loc("model-logic-errorManager-Cyborg_CyborgIsAlreadyCreatedForGivenUser"));
            Add(ErrorCode.Cyborg_CyborgsCreatedDailyLimitReached, Loc("model-logic-errorManager-Cyborg_CyborgsCreatedDailyLimitReached"));
            Add(ErrorCode.Cyborg_CyborgsCreatedForOtherUserDailyLimitReached, Loc("model-logic-errorManager-Cyborg_CyborgsCreatedForOtherUserDailyLimitReached"));
            Add(ErrorCode.Cyborg_TotalCyborgsLimitReached, Loc("model-logic-errorManager-Cyborg_TotalCyborgsLimitReached"));

            // From this group on, most keys are the ErrorCode member name itself, so the lookup
            // uses that name as the key.
            Add(ErrorCode.Artifact_ArtifactNotFound, Loc("Artifact_ArtifactNotFound"));
            Add(ErrorCode.Artifact_CouldNotMoveExpiringArtifact, Loc("Artifact_CouldNotMoveExpiringArtifact"));
            Add(ErrorCode.Artifact_CouldNotMoveArtifactToTemporaryStorage, Loc("Artifact_CouldNotMoveArtifactToTemporaryStorage"));
            Add(ErrorCode.Artifact_InvalidStorageIdsLength, Loc("Artifact_InvalidStorageIdsLength"));
            Add(ErrorCode.Artifact_InvalidActiveSlot, Loc("Artifact_InvalidActiveSlot"));
            Add(ErrorCode.Artifact_InvalidActiveSlotSet, Loc("Artifact_InvalidActiveSlotSet"));
            Add(ErrorCode.Artifact_StorageSlotsLimitReached, Loc("Artifact_StorageSlotsLimitReached"));
            Add(ErrorCode.Artifact_InsufficientUserLevel, Loc("Artifact_InsufficientUserLevel"));
            Add(ErrorCode.Artifact_CouldNotFindFreeStorageSlot, Loc("Artifact_CouldNotFindFreeStorageSlot"));
            Add(ErrorCode.Artifact_ArsenalBuildingNeeded, Loc("Artifact_ArsenalBuildingNeeded"));

            Add(ErrorCode.Location_LocationIsNotMine, Loc("Location_LocationIsNotMine"));
            Add(ErrorCode.Location_UserIsNotInAlliance, Loc("Location_UserIsNotInAlliance"));
            Add(ErrorCode.Location_CouldNotSendReinforcementToEnemyOrEmptyTower, Loc("Location_CouldNotSendReinforcementToEnemyOrEmptyTower"));
            Add(ErrorCode.Location_MaximumTowerLevelReached, Loc("Location_MaximumTowerLevelReached"));
            Add(ErrorCode.Location_TowerIsNotOccupied, Loc("Location_TowerIsNotOccupied"));
            Add(ErrorCode.Location_NotEnoughAntigenForMutation, Loc("Location_NotEnoughAntigenForMutation"));
            Add(ErrorCode.Location_TowerIsTooFarToSendAntigen, Loc("Location_TowerIsTooFarToSendAntigen"));
            Add(ErrorCode.Location_TooLowTowerLevel, Loc("Location_TooLowTowerLevel"));
            Add(ErrorCode.Location_UserIsNotAllowedToUseAntigen, Loc("Location_UserIsNotAllowedToUseAntigen"));
            Add(ErrorCode.Location_NotEnoughTimeInAllianceToContributeResources, Loc("Location_NotEnougimeInAllianceToContributeResources"));
            Add(ErrorCode.Location_ExceedDailyLimitForTowerUpdates, Loc("Location_ExceedDailyLimitForTowerUpdates"));
            
            Add(ErrorCode.Raid_RaidLocationNotFound, Loc("Raid_RaidLocationNotFound"));

            Add(ErrorCode.Resurrection_WrongTroopsPassed, Loc("Resurrection_WrongTroopsPassed"));

            Add(ErrorCode.Alliance_UserAlreadyInAlliance, Loc("Alliance_UserAlreadyInAlliance"));
            Add(ErrorCode.Alliance_LeaderNotFound, Loc("Alliance_LeaderNotFound"));
            Add(ErrorCode.Alliance_NotFound, Loc("Alliance_NotFound"));
            Add(ErrorCode.Alliance_Deleted, Loc("Alliance_Deleted"));
            Add(ErrorCode.Alliance_UserIsNotAllianceMember, Loc("Alliance_UserIsNotAllianceMember"));
            Add(ErrorCode.Alliance_LeaderShouldDelegateRank, Loc("Alliance_LeaderShouldDelegateRank"));
            Add(ErrorCode.Alliance_LowMemberRank, Loc("Alliance_LowMemberRank"));
            Add(ErrorCode.Alliance_MembersLimitReached, Loc("Alliance_MembersLimitReached"));
            Add(ErrorCode.Alliance_InvitationsLimitReached, Loc("Alliance_InvitationsLimitReached"));
            Add(ErrorCode.Alliance_UserIsNotAllowedToChangeHisRank, Loc("Alliance_UserIsNotAllowedToChangeHisRank"));
            Add(ErrorCode.Alliance_CannotChangeRankOfEqualMember, Loc("Alliance_CannotChangeRankOfEqualMember"));
            Add(ErrorCode.Alliance_InvalidName, Loc("Alliance_InvalidName"));
            Add(ErrorCode.Alliance_InvalidShortName, Loc("Alliance_InvalidShortName"));
            Add(ErrorCode.Alliance_InvalidFlag, Loc("Alliance_InvalidFlag"));
            Add(ErrorCode.Alliance_UserAlreadyInvited, Loc("Alliance_UserAlreadyInvited"));
            Add(ErrorCode.Alliance_UserAlreadyRequested, Loc("Alliance_UserAlreadyRequested"));
            Add(ErrorCode.Alliance_InvitationNotFound, Loc("Alliance_InvitationNotFound"));
            Add(ErrorCode.Alliance_UserIsNotInvited, Loc("Alliance_UserIsNotInvited"));
            Add(ErrorCode.Alliance_UserRequestLimitReached, Loc("Alliance_UserRequestLimitReached"));
            Add(ErrorCode.Alliance_RequestNotFound, Loc("Alliance_RequestNotFound"));
            Add(ErrorCode.Alliance_UserCannotRemoveHimself, Loc("Alliance_UserCannotRemoveHimself"));
            Add(ErrorCode.Alliance_CannotSetRankHigherOrEqualThanCurrentUserRank, Loc("Alliance_CannotSetRankHigherOrEqualThanCurrentUserRank"));
            Add(ErrorCode.Alliance_CannotRemoveEqualOrHigherRankUser, Loc("Alliance_CannotRemoveEqualOrHigherRankUser"));
            Add(ErrorCode.Alliance_TooLongText, Loc("Alliance_TooLongText"));
            Add(ErrorCode.Alliance_RequestsLimitReached, Loc("Alliance_RequestsLimitReached"));
            Add(ErrorCode.Alliance_InvalidId, Loc("Alliance_InvalidId"));
            Add(ErrorCode.Alliance_DiplomacyStatusesLimitReached, Loc("Alliance_DiplomacyStatusesLimitReached"));
            Add(ErrorCode.Alliance_ExtensionsNotSupported, Loc("Alliance_ExtensionsNotSupported"));
            Add(ErrorCode.Alliance_ExtensionNotFound, Loc("Alliance_ExtensionNotFound"));
            Add(ErrorCode.Alliance_AllianceIsGreaterOrEqualsToExtension, Loc("Alliance_AllianceIsGreaterOrEqualsToExtension"));
            Add(ErrorCode.Alliance_ExtensionAlreadyBought, Loc("Alliance_ExtensionAlreadyBought"));
            Add(ErrorCode.Alliance_SmallerExtensionShouldBeBoughtFirst, Loc("Alliance_SmallerExtensionShouldBeBoughtFirst"));
            Add(ErrorCode.Alliance_UserWasRemovedLessThan7DaysAgo, Loc("Alliance_UserWasRemovedLessThan7DaysAgo"));
            Add(ErrorCode.Alliance_ShortNameAlreadyTaken, Loc("Alliance_ShortNameAlreadyTaken"));
            Add(ErrorCode.Alliance_IncorrectLevelToJoinAcademy, Loc("Alliance_IncorrectLevelToJoinAcademy"));
            Add(ErrorCode.Alliance_AcademyLimitReached, Loc("Alliance_AcademyLimitReached"));
            Add(ErrorCode.Alliance_CannotInitiateAttackInTrialPeriod, Loc("Alliance_CannotInitiateAttackInTrialPeriod"));
            Add(ErrorCode.Alliance_CannotPromoteUserToLeaderInTrialPeriod, Loc("Alliance_CannotPromoteUserToLeaderInTrialPeriod"));
            Add(ErrorCode.Alliance_UserAlreadyInOtherAlliance, Loc("Alliance_UserAlreadyInOtherAlliance"));

            Add(ErrorCode.BlackMarket_DrawingPurchaseDailyLimitReached, Loc("BlackMarket_DrawingPurchaseDailyLimitReached"));
            Add(ErrorCode.BlackMarket_TroopsPurchaseDailyLimitReached, Loc("BlackMarket_TroopsPurchaseDailyLimitReached"));
            Add(ErrorCode.BlackMarket_StrategyTroopsPurchaseDailyLimitReached, Loc("BlackMarket_StrategyTroopsPurchaseDailyLimitReached"));
            Add(ErrorCode.BlackMarket_TechnologyShouldBeLearnedOrBeNearestToLearn, Loc("BlackMarket_TechnologyShouldBeLearnedOrBeNearestToLearn"));
            Add(ErrorCode.BlackMarket_TechnologyShouldBeNearestToLearn, Loc("BlackMarket_TechnologyShouldBeNearestToLearn"));
            Add(ErrorCode.BlackMarket_CannotActivateBoughtItem, Loc("BlackMarket_CannotActivateBoughtItem"));

            Add(ErrorCode.Skill_NotEnoughSkillPoints, Loc("Skill_NotEnoughSkillPoints"));
            Add(ErrorCode.Skill_NotEnoughSkillPoints, Loc("Skill_SkillImprovementInProgress"));
            Add(ErrorCode.Skill_RequiredSkillMissing, Loc("Skill_RequiredSkillMissing"));
            Add(ErrorCode.Skill_MaximumLevelReached, Loc("Skill_MaximumLevelReached"));
            Add(ErrorCode.Skill_SkillNotFound, Loc("Skill_SkillNotFound"));
            Add(ErrorCode.Skill_WrongPointsAmountToDiscard, Loc("Skill_WrongPointsAmountToDiscard"));
            Add(ErrorCode.Skill_DiscardWillBreakSkillDependencies, Loc("Skill_DiscardWillBreakSkillDependencies"));
            Add(ErrorCode.Skill_CouldNotDiscardPointsFromImprovingSkill, Loc("Skill_CouldNotDiscardPointsFromImprovingSkill"));
            Add(ErrorCode.Skill_SkillInstantIsNotInProgress, Loc("Skill_SkillInstantIsNotInProgress"));

            Add(ErrorCode.ResourcesConversion_TypeNotFound, Loc("ResourcesConversion_TypeNotFound"));
            Add(ErrorCode.ResourcesConversion_JobAlreadyInProgress, Loc("ResourcesConversion_JobAlreadyInProgress"));
            Add(ErrorCode.ResourcesConversion_InvalidScaleFactor, Loc("ResourcesConversion_InvalidScaleFactor"));
            Add(ErrorCode.ResourcesConversion_StorageLimitWillBeExceeded, Loc("forms_biochips_alert_name"));

            Add(ErrorCode.Occupation_UserHasNoOccupantUnit, Loc("model-logic-errorManager-Occupation_UserHasNoOccupantUnit"));
            Add(ErrorCode.Occupation_UserIsAlreadyOccupied, Loc("model-logic-errorManager-Occupation_UserIsAlreadyOccupied"));
            Add(ErrorCode.Occupation_UserIsNotOccupied, Loc("model-logic-errorManager-Occupation_UserIsNotOccupied"));
            Add(ErrorCode.Occupation_OccupiedUsersLimitReached, Loc("model-logic-errorManager-Occupation_OccupiedUsersLimitReached"));
            Add(ErrorCode.Occupation_WrongResourceTypeIdToCollect, Loc("model-logic-errorManager-Occupation_WrongResourceTypeIdToCollect"));
            Add(ErrorCode.Occupation_TooEarlyToCollectResources, Loc("model-logic-errorManager-Occupation_TooEarlyToCollectResources"));

            Add(ErrorCode.Payment_StatusFailed, Loc("Payment_StatusFailed"));
            Add(ErrorCode.Payment_StatusInitedProcessing, Loc("Payment_StatusInitedProcessing"));
            Add(ErrorCode.Payment_InvalidReciept, Loc("Payment_InvalidReciept"));

            Add(ErrorCode.CooperativeAttack_UserIsNotInAlliance, Loc("model-logic-errorManager-CooperativeAttack_UserIsNotInAlliance"));
            Add(ErrorCode.CooperativeAttack_ToLowRankToAttack, Loc("model-logic-errorManager-CooperativeAttack_ToLowRankToAttack"));
            Add(ErrorCode.CooperativeAttack_TooManySupportUsersSelected, Loc("model-logic-errorManager-CooperativeAttack_TooManySupportUsersSelected"));
            Add(ErrorCode.CooperativeAttack_WrongSupportUserSelected, Loc("model-logic-errorManager-CooperativeAttack_WrongSupportUserSelected"));
            Add(ErrorCode.CooperativeAttack_SupportUserReinforcementNotFound, Loc("model-logic-errorManager-CooperativeAttack_SupportUserReinforcementNotFound"));
            Add(ErrorCode.CooperativeAttack_SupportUserNotEnoughReinforcementsFound, Loc("model-logic-errorManager-CooperativeAttack_SupportUserNotEnoughReinforcementsFound"));
        }

        /// <summary>
        /// Uses the indexer rather than Dictionary.Add, so registering a code again replaces its
        /// text instead of throwing ArgumentException.
        /// </summary>
        private void Add(ErrorCode code, string message)
        {
            _errorMessages[code] = message;
        }

        /// <summary>
        /// Static shortcut to the shared Localizer instance. It does no caching of its own, so each
        /// call asks the localizer again; the table in AddCodes is what keeps the results.
        /// </summary>
        private static string Loc(string key)
        {
            return Localizer.Instance.Localize(key);
        }

        #endregion

    }
}
