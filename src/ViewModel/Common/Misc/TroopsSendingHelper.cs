#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using TroopsItemHelper = Assets.ViewModel.Base.Common.Misc.TroopsItemHelper;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Normalization;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Units.Payloads;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Controls.Wizard;
using Assets.ViewModel.Forms.CommandCenter;
using Assets.ViewModel.Forms.TechInfo;
using Assets.ViewModel.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Popups;
using Assets.Model.Base.Gameplay.Map;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Core = Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.TechInfo;

#endregion

namespace Assets.ViewModel.Common.Misc
{
    public static class TroopsSendingHelper
    {
        #region Constants
        /// <summary>
        /// Типы заказов атаки
        /// </summary>
        public static readonly TroopsOrderId[] AttackOrderType =
        {
            TroopsOrderId.Robbery,
            TroopsOrderId.Occupation,
            TroopsOrderId.Attack
        };

        /// <summary>
        /// Kind ranking used for Robbery and Occupation. CompareTroopsByKindId ranks kinds by their
        /// index in this list, so attacking troops come before defensive ones, and defensive ones
        /// before recon. The list instance is handed to the comparer as is, so editing it changes
        /// that ordering wherever it is used.
        /// </summary>
        private static readonly List<TroopsKindId> AttackingTroopsSelectionOrder = new List<TroopsKindId>()
        {
            TroopsKindId.Attacking,
            TroopsKindId.Defensive,
            TroopsKindId.Recon
        };
        /// <summary>
        /// Kind ranking used for Reinforcement. It puts defensive troops first, then attacking,
        /// then recon, and is handed to CompareTroopsByKindId in the same way.
        /// </summary>
        private static readonly List<TroopsKindId> DefensiveTroopsSelectionOrder = new List<TroopsKindId>()
        {
            TroopsKindId.Defensive,
            TroopsKindId.Attacking,
            TroopsKindId.Recon
        };
        /// <summary>
        /// Chosen from a troop filter by GetDirectionType. Back makes GetSendButtonText return the
        /// return-troops key instead of the send key.
        /// </summary>
        public enum TroopsDirectionType
        {
            Forvard,
            Back
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Runs the action directly unless a confirmation dialog is needed; in that case the action
        /// runs only if the player answers Yes.
        /// </summary>
        public static void CheckAndWarnNewbie(UserNote note, TroopsOrderId orderId, Action action)
        {
            // True for every order except Intelligence, Robbery and Occupation, so only those
            // three orders can ever reach the dialog.
            var objTypeExist = orderId != TroopsOrderId.Intelligence &&
                               orderId != TroopsOrderId.Robbery &&
                               orderId != TroopsOrderId.Occupation;
            // Despite its name, this holds the negation of the current user's novice-protection
            // check, so it is true when that check is false.
            bool meUnderProtection;
            // Likewise, this is true when the target user note is not under novice protection.
            bool isNoviceUnderProtection;
            // Both flags are read while the user context is open, and it is disposed before any
            // dialog opens, so the callback relies only on the captured flags.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                meUnderProtection = !user.Experience.IsUserUnderNoviceProtection();
                isNoviceUnderProtection = !AppModel.UserNotes.IsUserUnderNoviceProtection(note);
            }
            // The dialog is shown only when all three hold: the current user passes the protection
            // check, the target note does not, and the order is Intelligence, Robbery or
            // Occupation. Otherwise the action runs at once.
            if (meUnderProtection || !isNoviceUnderProtection || objTypeExist)
                action();
            else
            {

                // This is the Yes/No variant; answering No just closes the box and nothing else
                // happens.
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("popups-attakingOnSkilledUserPopup-attakingOnSkilledUser"),
                    DialogResult.Yes | DialogResult.No,
                    true,
                    result =>
                    {
                        if (result == DialogResult.Yes)
                            action();
                    });
            }
        }

        /// <summary>
        /// Returns a localization key, not localized text, so the caller must localize it. Forvard
        /// and any other value give the send key.
        /// </summary>
        public static string GetSendButtonText(TroopsDirectionType directionType)
        {
            return directionType == TroopsDirectionType.Back ? "forms-common-buttonReturnTroops" : "forms-common-buttonSendTroops";
        }

        /// <summary>
        /// The form state takes priority over the direction. SecondState always gives the send key
        /// and FirstState its own key. Only other states fall back to the forward flag: true gives
        /// the send key, false the return key.
        /// </summary>
        public static string GetSendButtonText(bool forward, Assets.ViewModel.Base.Forms.TroopsSending.TroopsSendingContext.FormStates state)
        {
            switch (state)
            {
                case Assets.ViewModel.Base.Forms.TroopsSending.TroopsSendingContext.FormStates.SecondState: return "forms-common-buttonSendTroops";
                case Assets.ViewModel.Base.Forms.TroopsSending.TroopsSendingContext.FormStates.FirstState: return "forms-troopsSending-firstState-buttonText";
            }

            return forward ? "forms-common-buttonSendTroops" : "forms-common-buttonReturnTroops";
        }

        /// <summary>
        /// Localizes the label that matches the number from GetCapabilityValue called with the same
        /// order, map object type and target. The capacity label is used only when
        /// GetShowCapacityFlag is true; otherwise the troop-amount label is used.
        /// </summary>
        public static string GetCapabilityText(TroopsOrderId orderId, MapObjectTypeId mapObjectTypeId, long targetId)
        {
            return Localizer.Instance.Localize
            (
                GetShowCapacityFlag(orderId, mapObjectTypeId, targetId)
                    ? "forms-troopsSending-resourceCapacity"
                    : "forms-troopsSending-troopsAmount"
            );
        }

        /// <summary>
        /// A looser variant that looks only at the order: any Robbery gets the capacity label,
        /// whatever the target. The three-argument overload also requires the default map object
        /// type and a positive target id.
        /// </summary>
        public static string GetCapabilityText(TroopsOrderId orderId)
        {
            return orderId == TroopsOrderId.Robbery
                       ? Localizer.Instance.Localize("forms-troopsSending-resourceCapacity")
                       : Localizer.Instance.Localize("forms-troopsSending-troopsAmount");
        }

        /// <summary>
        /// Returns the total resource capacity over all troop kinds when the capacity flag is set,
        /// and the plain troop count otherwise, so the number always matches the label chosen by
        /// GetCapabilityText.
        /// </summary>
        public static double GetCapabilityValue(UserReadContext user, TroopsOrderId orderId, MapObjectTypeId mapObjectTypeId, long targetId, Troops troops)
        {
            return GetShowCapacityFlag(orderId, mapObjectTypeId, targetId)
                ? Assets.ViewModel.Base.Common.Misc.TroopsParametersHelper.GetTotalResCapacity(user, troops, TroopsKindId.All)
                : Assets.ViewModel.Base.Common.Misc.TroopsParametersHelper.GetTotalTroopsAmount(troops);
        }

        /// <summary>
        /// This flag determines what exactly will be shown: troops amount or capacity
        /// </summary>
        public static bool GetShowCapacityFlag(TroopsOrderId orderId, MapObjectTypeId mapObjectTypeId, long targetId)
        {
            // For example, Robbery with the default MapObjectTypeId and targetId 42 gives true.
            // The same call with targetId 0, or with a negative id (which GetTargetMapPos treats
            // as a location), gives false, as does any other order.
            return orderId == TroopsOrderId.Robbery && mapObjectTypeId == default(MapObjectTypeId) && targetId > 0;
        }

        /// <summary>
        /// Метод возвращает время перемещения войск по картиnb
        /// </summary>
        /// <param name="user">Текущий юзер</param>
        /// <param name="sectorTroops">Войска в секторе</param>
        /// <param name="bunkerTroops">Войска в пуле</param>
        /// <param name="mapObjectType">Тип контейнера-цели</param>
        /// <param name="targetId">Id контейнера-цели</param>
        public static string GetTroopsTime(UserReadContext user, TroopsPayload sectorTroops, TroopsPayload bunkerTroops, MapObjectTypeId mapObjectType, long targetId, Action loadLocations)
        {
            // A null position, for example an unknown target or a location not loaded yet, yields
            // the placeholder "??" instead of a time. In the location case the loadLocations
            // callback has already been invoked.
            var targetMapPos = GetTargetMapPos(user, mapObjectType, targetId, loadLocations);
            if (targetMapPos == null) return "??";

            // The user's own position is checked only after the target has been resolved, so a
            // missing target returns "??" even when the user has no map position.
            if (user.MapPos == null)
                throw new Exception("Current user has not been put on map");

            // Sector troops are timed with the last argument false and bunker troops with true. A
            // null or empty group counts as zero time.
            var withoutBunkerTime = sectorTroops != null && sectorTroops.Troops.IsEmpty == false ?
                user.Units.GetTimeSpan(sectorTroops, targetId, mapObjectType, user.MapPos, targetMapPos, false) :
                TimeSpan.Zero;

            var bunkerTime = bunkerTroops != null && bunkerTroops.Troops.IsEmpty == false ?
                user.Units.GetTimeSpan(bunkerTroops, targetId, mapObjectType, user.MapPos, targetMapPos, true) :
                TimeSpan.Zero;

            // The slower group sets the displayed time. For example, 5 minutes for the sector
            // troops and 8 minutes for the bunker troops give 8 minutes.
            var longestTime = withoutBunkerTime > bunkerTime ? withoutBunkerTime : bunkerTime;
            var timeWithBonus = GetTimeWithBonus(user, longestTime, mapObjectType);

            return DateFormatHelper.GetDateTimeString(timeWithBonus,
                                                      DateFormatModes.Short,
                                                      false,
                                                      true);
        }
        #endregion

        /// <summary>
        /// Applies the VIP raid speed bonus as a percentage cut to travel times of one minute or
        /// more, and only for raid locations. The result never drops below 60 seconds.
        /// </summary>
        private static TimeSpan GetTimeWithBonus(UserReadContext user, TimeSpan time, MapObjectTypeId mapObjectType)
        {
            // Times under a minute are returned untouched, even for raid locations with a bonus.
            if (time.TotalSeconds < 60)
                return time;

            // Any target type other than RaidLocation gets a bonus of 0, which the next check
            // returns unchanged.
            var bonus = mapObjectType == MapObjectTypeId.RaidLocation ? user.Vip.GetRaidSpeedBonus() : 0;
            if (Math.Abs(bonus) <= double.Epsilon)
                return time;

            // Subtracts bonus percent of the time; the int cast truncates fractional seconds. For
            // example, 600 s with a bonus of 25 gives 600 − 150 = 450 s.
            var resultSeconds = (int)(time.TotalSeconds - time.TotalSeconds * bonus / 100);

            // Clamps short results to one minute. For example, 600 s with a bonus of 95 gives 30
            // s, which becomes 60 s.
            return resultSeconds < 60 ? new TimeSpan(0, 0, 60) : new TimeSpan(0, 0, resultSeconds);
        }

        /// <summary>
        /// Resolves a target to a map position from the cached notes. It returns null when the
        /// target is unknown or its type is not handled, and callers treat null as "position not
        /// known yet".
        /// </summary>
        public static MapPos GetTargetMapPos(UserReadContext user, MapObjectTypeId mapObjectType, long targetId, Action loadLocations)
        {
            switch (mapObjectType)
            {
                case MapObjectTypeId.UserOrLocation:
                    // Non-negative ids are user ids. Negative ids are location ids stored as their
                    // absolute value, so −17 looks up location note 17.
                    if (targetId >= 0)
                    {
                        var targetUser = AppModel.UserNotes[targetId];
                        // A missing user note gives null without triggering any load.
                        return targetUser == null ? null : targetUser.MapPos;
                    }
                    else
                    {
                        var targetLocation = AppModel.LocationNotes[Math.Abs(targetId)];
                        // A missing location asks the caller-supplied callback to load the
                        // locations and returns null for now, so the caller must ask again later
                        // to get a position.
                        if (targetLocation == null)
                        {
                            if (loadLocations != null)
                                loadLocations();
                            return null;
                        }

                        return targetLocation.MapPos;
                    }
                case MapObjectTypeId.RaidLocation:
                    // The id is cast to int before its absolute value is taken, and is then used
                    // as the key into the user's raid collection.
                    var targetRaid = user.Raids[Math.Abs((int)targetId)];
                    if (targetRaid == null)
                        return null;
                    return targetRaid.MapPos;
                // Any other object type has no position here.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns true as soon as either payload holds at least one entry. Otherwise it tells the
        /// player to choose troops and returns false.
        /// </summary>
        public static bool CheckTroopsSelection(TroopsPayload sectorTroopspayload, TroopsPayload bunkerTroopspayload = null)
        {
            var nothingSelected = CheckIfNoTroopsWereSelected(sectorTroopspayload,
                                                              bunkerTroopspayload);
            if (!nothingSelected)
                return true;

            // The call also closes the wizard popup. With a wizard running, acknowledging the
            // message moves the wizard back to its troop-selection step.
            if (CheckForActiveWizard())
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize(
                    "forms-troopsSending-chooseTroops"),
                    DialogResult.Ok,
                    false,
                    res =>
                    {
                        AppViewModel.MainScene.Context.Wizard.ActiveWizard.SetWizardStep(WizardStep.TroopsSendFormSelectTroops);
                    });
            }
            else
            {
                // Without a wizard the message is only informational and has no callback.
                AppViewModel.Dialogs.OpenMessageBox(Localizer
                    .Instance.Localize("forms-troopsSending-chooseTroops"),
                    DialogResult.Ok,
                    true);
            }

            return false;
        }

        /// <summary>
        /// Allows the send (returns true) unless a defensive troop type is in the selection and the
        /// user's level is below 20. In that case a confirmation dialog opens and false is returned
        /// at once. The actual send then happens only inside the callback, through
        /// sendTroopsAction, so a caller that gets false must not send on its own.
        /// </summary>
        public static bool CheckDefenceSelectionForAttack(UserReadContext user, Troops allTroops, Troops bunkerTroops, TroopsPayload sectorTroopsPayload, Action<TroopsPayload, Troops> sendTroopsAction)
        {
            //if we are trying to send defence troops to attack and we have not
            //level 20
            if (CheckSelectedTroopsKind(allTroops.CountByType, TroopsKindId.Defensive) &&
                user.Experience.Level < 20)
            {
                //если есть активный визард, то
                var hasAnActiveWizard = CheckForActiveWizard();
                // The wizard flag is captured before the dialog opens, because
                // CheckForActiveWizard has already closed the wizard popup.
                AppViewModel.Dialogs.
                            OpenMessageBox(Localizer.Instance.
                            Localize("forms-troopsSending-warningMessage-deffenceTroopsToAttack"),
                            DialogResult.Ok | DialogResult.Cancel,
                            false,
                            delegate(DialogResult res)
                            {
                                // Ok sends with the sector payload and the bunker Troops object
                                // passed in. Cancel sends nothing and, if a wizard was active,
                                // moves it to a step chosen by whether attacking types are also in
                                // the selection.
                                if (res == DialogResult.Ok)
                                    sendTroopsAction(sectorTroopsPayload,
                                                     bunkerTroops);
                                else
                                {
                                    if (hasAnActiveWizard)
                                        AppViewModel.MainScene.Context.Wizard.
                                                     ActiveWizard.SetWizardStep(
                                                     CheckSelectedTroopsKind(
                                                     allTroops.CountByType,
                                                     TroopsKindId.Attacking) ?
                                                     WizardStep.
                                                     TroopsSendFormNotSelectAttackingTroops :
                                                     WizardStep.
                                                     TroopsSendFormNotSelectDefensiveTroops);
                                }
                                return;
                            });
                return false;
            }
            return true;
        }

        /// <summary>
        /// Blocks the send only when the selection contains recon types and nothing else. An empty
        /// selection passes, because the recon check returns false for an empty dictionary.
        /// </summary>
        public static bool CheckReconSelectionForAttack(Troops allTroops)
        {
            // The dialog that follows has only an Ok button, so a recon-only selection can never
            // be confirmed from here.
            if (CheckSelectedTroopsKindForRecon(allTroops.CountByType))
            {
                //если есть активный визард, то
                if (CheckForActiveWizard())
                {
                    // With an active wizard, acknowledging the message returns the wizard to the
                    // troop-selection step.
                    AppViewModel.Dialogs.
                                OpenMessageBox(Localizer.Instance.
                                Localize("forms-troopsSending-warningMessage-reconTroopsToAttack"),
                                DialogResult.Ok,
                                false,
                                delegate(DialogResult res)
                                {
                                    AppViewModel.MainScene.Context.Wizard.
                                                 ActiveWizard.SetWizardStep(
                                                 WizardStep.TroopsSendFormSelectTroops);
                                    return;
                                });
                }
                else
                {
                    AppViewModel.Dialogs.
                                OpenMessageBox(Localizer.Instance.
                                Localize("forms-troopsSending-warningMessage-reconTroopsToAttack"),
                                DialogResult.Ok,
                                true);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// This is a query with a side effect: when a wizard is active, its popup is closed
        /// synchronously before the result is returned. Callers therefore call it once and keep the
        /// answer.
        /// </summary>
        public static bool CheckForActiveWizard()
        {
            var hasAnActiveWizard = AppViewModel.MainScene.Context.Wizard.HasAnActiveWizard;
            //если есть активный визард, то
            if (hasAnActiveWizard)
                AppViewModel.Popups.CloseSync(PopupType.WizardPopup);
            return hasAnActiveWizard;
        }

        /// <summary>
        /// Combines the sector and bunker selections into one Troops object, which the speed
        /// calculation uses. It returns null when neither side has troops, when the sector payload
        /// lacks troop data, or when the bunker payload is null.
        /// </summary>
        public static Troops GetAllSelectedTroops(TroopsPayload sectorTroopsPayload, TroopsPayload bunkerTroopsPayload)
        {
            // A null sector payload is replaced by a fresh one, so the checks below decide based
            // on what a new TroopsPayload holds.
            if (sectorTroopsPayload == null)
                sectorTroopsPayload = new TroopsPayload();
            if (sectorTroopsPayload.Troops == null || sectorTroopsPayload.Troops.CountByType == null)
                return null;

            // A new Troops object is built from the sector troops. That object, not the payload's
            // own, is what gets combined with the bunker troops or returned.
            var troopsPayloadForSpeed = new TroopsPayload
            {
                Troops = new Troops(sectorTroopsPayload.Troops)
            };

            if (sectorTroopsPayload == null || bunkerTroopsPayload == null)
                return null;

            // Both sides non-empty: their sum is returned. Only sector: the new sector object.
            // Only bunker: the bunker payload's own Troops object. Both empty: null.
            if (!sectorTroopsPayload.Troops.IsEmpty && !bunkerTroopsPayload.Troops.IsEmpty)
                return Troops.AddTroops(troopsPayloadForSpeed.Troops, bunkerTroopsPayload.Troops);
            if (!sectorTroopsPayload.Troops.IsEmpty && bunkerTroopsPayload.Troops.IsEmpty)
                return troopsPayloadForSpeed.Troops;
            return sectorTroopsPayload.Troops.IsEmpty && !bunkerTroopsPayload.Troops.IsEmpty
                       ? bunkerTroopsPayload.Troops
                       : null;
        }

        /// <summary>
        /// Builds the speed label as the number followed by the localized km/h unit. Without
        /// selected troops the speed is 0.
        /// </summary>
        public static string GetSpeedString(UserReadContext user, MapObjectTypeId targetTypeId, TroopsPayload sectorTroopsPayload, TroopsPayload bunkerTroopsPayload)
        {
            // The raid speed bonus applies only when the target is a raid location; for any other
            // target it is 0.
            double bonusSpeed = targetTypeId == MapObjectTypeId.RaidLocation
                                    ? user.Vip.GetRaidSpeedBonus()
                                    : 0;

            var allTroops = GetAllSelectedTroops(sectorTroopsPayload, bunkerTroopsPayload);
            // GetSpeed is passed double.MaxValue as its second argument.
            var speed = allTroops == null ? 0 : user.Units.GetSpeed(allTroops, double.MaxValue);
            // Raises the speed by the bonus percentage. For example, 40 with a bonus of 25 gives
            // 40 + 10 = 50. The value is formatted with default double formatting, without
            // rounding.
            var speedInMomemt = speed + speed * bonusSpeed / 100;
            var speedText = string.Format("{0} {1}", speedInMomemt, Localizer.Instance.Localize("forms-common-kmPerHour"));
            return speedText;
        }

        /// <summary>
        /// Adds the upkeep of both payloads, each made positive and rounded to two decimals by
        /// GetTroopsConsumption. A null payload adds 0.
        /// </summary>
        public static double GetTotalConsumption(TroopsPayload sectorTroops, TroopsPayload bunkerTroops)
        {
            var sectorTroopConsumption = sectorTroops != null ? GetTroopsConsumption(sectorTroops.Troops) : 0;
            var bunkerTroopConsumption = bunkerTroops != null ? GetTroopsConsumption(bunkerTroops.Troops) : 0;
            var consumption = sectorTroopConsumption + bunkerTroopConsumption;
            return consumption;
        }

        /// <summary>
        /// Sums attack, defence and intelligence over the items whose slider value is above zero,
        /// and reports the lowest speed among them. All four outputs stay 0 when nothing is
        /// selected.
        /// </summary>
        public static void CalculateTroopsInfo(UserReadContext user, IEnumerable<TroopItemContext> troopsList, out float attack, out float defense, out float speed, out float intelligence)
        {
            attack = 0f;
            defense = 0f;
            intelligence = 0f;
            speed = 0f;

            foreach (var selectableTroop in troopsList.Where(troop => troop.SendTroop.SliderSelectorValue.Value > 0))
            {
                // Refreshes the item's computed values first; the reads below use the values this
                // call has just computed.
                selectableTroop.SendTroop.CalculateTroopInfo(user);

                attack += (float)selectableTroop.SendTroop.TroopAttack.Value;
                defense += (float)selectableTroop.SendTroop.TroopDefense.Value;
                intelligence += (float)selectableTroop.SendTroop.TroopIntelligence.Value;
                // Items whose TroopTypeIndex is 2 also add their current strategy bonus. The bonus
                // goes to one stat only, chosen by the item's kind.
                if (selectableTroop.TroopTypeIndex.Value == 2)
                {
                    float attackBonus;
                    float defenseBonus;
                    float intelligenceBonus;
                    var kindId = (TroopsKindId)selectableTroop.KindId.Value;
                    AddStrategyBonus(selectableTroop.StrategyTroop.CurrBonus, kindId,
                                     out attackBonus, out defenseBonus, out intelligenceBonus);
                    attack += attackBonus;
                    defense += defenseBonus;
                    intelligence += intelligenceBonus;
                }
                // Zero is treated as "no speed yet", so the first selected item sets the speed and
                // later items can only lower it. For example, speeds 30, 20 and 25 give 20.
                if (((float)selectableTroop.SendTroop.TroopSpeed.Value) < speed || Math.Abs(speed) < 0.001)
                {
                    speed = (float)selectableTroop.SendTroop.TroopSpeed.Value;
                }
            }
        }

        /// <summary>
        /// Wraps CalculateTroopsAntigen and returns its sum. An item counts only if both its input
        /// value and its slider value are above zero, because each method applies one of the two
        /// filters.
        /// </summary>
        public static float GetTroopsAntigen(UserReadContext user, IEnumerable<TroopItemContext> troopsCollection)
        {
            float antigen;
            var troops = troopsCollection.Where(t => t.SendTroop.InputSelectorValue.Value > 0);
            CalculateTroopsAntigen(user, troops, out antigen);
            return antigen;
        }

        /// <summary>
        /// Sums the antigen of the items whose slider value is above zero. Each item recalculates
        /// its antigen info before its SelectedTroopsAntigen is read.
        /// </summary>
        public static void CalculateTroopsAntigen(UserReadContext user, IEnumerable<TroopItemContext> troopsList, out float antigen)
        {
            antigen = 0f;

            foreach (var selectableTroop in troopsList.Where(troop => troop.SendTroop.SliderSelectorValue.Value > 0))
            {
                selectableTroop.SendTroop.CalculateAntigenInfo(user);
                antigen += (float)selectableTroop.SendTroop.SelectedTroopsAntigen.Value;
            }
        }

        /// <summary>
        /// Antigen of a single unit of the type, with the user's bonuses applied.
        /// </summary>
        public static double GetSingleTroopAntigen(UserReadContext user, int typeId)
        {
            return GetSingleTroopAntigen(user, typeId, 1);
        }

        public static double GetSingleTroopAntigen(UserReadContext user, int typeId, long count)
        {
            return user.Troops.TroopsToAntigenWithBonuses(typeId, count);
        }

        /// <summary>
        /// Routes the whole bonus to the stat that matches the kind: attack for Attacking, defence
        /// for Defensive, intelligence for Recon. Any other kind leaves all three outputs at 0.
        /// </summary>
        public static void AddStrategyBonus(double val, TroopsKindId kindId, out float attackBonus, out float defenseBonus, out float intelligenceBonus)
        {
            attackBonus = 0f;
            defenseBonus = 0f;
            intelligenceBonus = 0f;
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
        /// Returns the smaller positive value, treating val1 within 0.001 of zero as missing.
        /// Examples: (5, 3) gives 3; (0, 7) gives 7; (5, 0) gives 5; (0, 0) gives 0.
        /// </summary>
        public static double GetMinNotZeroNum(double val1, double val2)
        {
            var compleateVal = val1;
            if ((val2 > 0 && val2 < compleateVal) || Math.Abs(compleateVal) < 0.001)
                compleateVal = val2;
            return compleateVal;
        }

        /// <summary>
        /// Rounds the money part of the pure upkeep to two decimals, then takes the absolute value,
        /// so the result is never negative. Unlike GetConsumptionDouble, there is no float cast.
        /// </summary>
        public static double GetTroopsConsumption(Troops troops)
        {
            return Math.Abs(Math.Round(NEventBase.CalculatePureTroopsConsumption(troops).Money, 2));
        }

        /// <summary>
        /// Adds the resource capacity of both payloads as computed by the user's troop data. A null
        /// payload adds 0.
        /// </summary>
        public static double GetTotalResCapacity(UserReadContext user, TroopsPayload sectorTroops, TroopsPayload bunkerTroops)
        {
            var sectorTroopResCapacity = sectorTroops != null ? user.Troops.GetResourceCapacity(sectorTroops.Troops) : 0;
            var bunkerTroopResCapacity = bunkerTroops != null ? user.Troops.GetResourceCapacity(bunkerTroops.Troops) : 0;
            var resCapacity = sectorTroopResCapacity + bunkerTroopResCapacity;
            return resCapacity;
        }

        /// <summary>
        /// Despite the variable names, these sums are troop amounts from GetTroopsAmount, not
        /// capacities. A null payload adds 0.
        /// </summary>
        public static int GetTotalTroopsAmount(UserReadContext user, TroopsPayload sectorTroops, TroopsPayload bunkerTroops)
        {
            var sectorTroopResCapacity = sectorTroops != null ? user.Troops.GetTroopsAmount(sectorTroops.Troops.CountByType) : 0;
            var bunkerTroopResCapacity = bunkerTroops != null ? user.Troops.GetTroopsAmount(bunkerTroops.Troops.CountByType) : 0;
            var resCapacity = sectorTroopResCapacity + bunkerTroopResCapacity;
            return resCapacity;
        }

        /// <summary>
        /// True only when neither side has an entry. A side counts as empty if its payload is null,
        /// its Troops is null, or its dictionary has no keys. An entry whose count is 0 still
        /// counts as selected.
        /// </summary>
        public static bool CheckIfNoTroopsWereSelected(TroopsPayload sectorTroops, TroopsPayload bunkerTroops)
        {
            return (sectorTroops == null || sectorTroops.Troops == null || sectorTroops.Troops.CountByType.Count == 0) &&
                   (bunkerTroops == null || bunkerTroops.Troops == null || bunkerTroops.Troops.CountByType.Count == 0);
        }

        /// <summary>
        /// Tells the player the upkeep limit was exceeded. If the user has technology 1099 and it
        /// is below its maximum level, the message also offers to open that technology's info form.
        /// </summary>
        public static void OnConsumptionLimitWasReached(UserReadContext user)
        {
            // The lookup can return null; that case is handled like a technology already at its
            // maximum level.
            var techSot = user.Technologies[1099];
            if (techSot == null || techSot.Level == techSot.MaxLevel)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.
                            Localize("forms-troopsSending-consumptionLimitWasExceeded"),
                            DialogResult.Ok,
                            true);
            }
            else
            {
                // The technology's type name is passed both to Localize and to string.Format.
                string questionText = string.Format(Localizer.Instance.
                                                        Localize("forms-troopsSending-consumptionLimitWasExceeded-upgradeMilitaryTech",
                                                                                       techSot.Type.Name),
                                                                 techSot.Type.Name);
                string buttonText = Localizer.Instance.
                                            Localize("forms-troopsSending-alertButton-upgradeTechnology");
                // The custom button text is passed as the last argument to the message box, which
                // has Ok and Cancel results.
                AppViewModel.Dialogs.OpenMessageBox(questionText,
                                                    DialogResult.Ok | DialogResult.Cancel,
                                                    false,
                                                    delegate(DialogResult res)
                                                    {
                                                        // The technology form opens for any result other
                                                        // than Ok.
                                                        if (res != DialogResult.Ok)
                                                            AppViewModel.Forms.Open(FormType.TechInfoForm,
                                                                                    new
                                                                                        TechInfoContext.
                                                                                        State(
                                                                                        1099));
                                                    },
                                                    buttonText);
            }
        }

        /// <summary>
        /// True if any key in the dictionary is a type of the given kind. Counts are not read, so
        /// an entry with count 0 still matches.
        /// </summary>
        public static bool CheckSelectedTroopsKind(Dictionary<int, long> troops, TroopsKindId kindId)
        {
            return troops.Where(t => StaticData.GetObjectType(t.Key).TroopsInfo.KindId == kindId).ToList().Count > 0;
        }

        /// <summary>
        /// True only for a non-empty selection in which every type is recon. Example: {recon: 5}
        /// gives true, {recon: 5, attacking: 1} gives false, and {} gives false.
        /// </summary>
        public static bool CheckSelectedTroopsKindForRecon(Dictionary<int, long> troops)
        {
            if (troops.Count == 0)
                return false;

            return troops.Where(t => (StaticData.GetObjectType(t.Key).TroopsInfo.KindId == TroopsKindId.Recon) == false).ToList().Count == 0;
        }

        /// <summary>
        /// The listed filters are the views of troops already away from home: the user's troops in
        /// another sector or in the bunker, ally units, and units in emitters or alliance cities.
        /// For those the form returns troops; every other filter sends them.
        /// </summary>
        public static TroopsDirectionType GetDirectionType(TroopsFilterCategories filter)
        {
            return filter == TroopsFilterCategories.ThisUserInOtherSector ||
                   filter == TroopsFilterCategories.ThisUserInBunker ||
                   filter == TroopsFilterCategories.AllyUnit ||
                   filter == TroopsFilterCategories.AllyUnitInEmitter ||
                   filter == TroopsFilterCategories.AllUnitsInEmitter ||
                   filter == TroopsFilterCategories.AllUnitsInAllianceCity ||
                   filter == TroopsFilterCategories.AllyUnitInAllianceCity
                       ? TroopsDirectionType.Back
                       : TroopsDirectionType.Forvard;
        }

        /// <summary>
        /// True for the Bunker order or for the filter that shows the user's bunker troops.
        /// </summary>
        public static bool IsBunkerFunctionality(TroopsOrderId orderId, TroopsFilterCategories filter)
        {
            return (orderId == TroopsOrderId.Bunker) ||
                   filter == TroopsFilterCategories.ThisUserInBunker;
        }

        /// <summary>
        /// Bunker troops are offered only in the unfiltered or "all own troops" views, and never
        /// when the target is the current user.
        /// </summary>
        public static bool AreBunkerTroopsNecessaryToShow(TroopsFilterCategories filter, long targetId)
        {
            return (filter == TroopsFilterCategories.None ||
                    filter == TroopsFilterCategories.ThisUserAll) && (targetId != AppModel.UserId);
        }

        /// <summary>
        /// The same view rule, but decided by the order: Bunker and Return orders hide the bunker
        /// troops.
        /// </summary>
        public static bool AreBunkerTroopsNecessaryToShow(TroopsFilterCategories filter, TroopsOrderId troopsOrderId)
        {
            return (filter == TroopsFilterCategories.None || filter == TroopsFilterCategories.ThisUserAll) && troopsOrderId != TroopsOrderId.Bunker && troopsOrderId != TroopsOrderId.Return;
        }

        /// <summary>
        /// Builds a payload from the items with a positive input value on the requested side; null
        /// needSectorTroops takes both sides. A null item list gives a null payload. The optional
        /// tower slot id is carried in SlotId.
        /// </summary>
        public static TroopsPayload GetSelectedTroopsPayload(IEnumerable<TroopItemContext> troops,
            bool? needSectorTroops, TroopsOrderId orderId, int? towerUnitSlotId)
        {
            Dictionary<int, long> troopsCountByType = GetSelectedTroopsDictionary(troops, needSectorTroops);
            TroopsPayload troopsPayloadForSelection = CreateSelectedTroopsPayload(troopsCountByType, orderId, towerUnitSlotId);
            return troopsPayloadForSelection;
        }

        /// <summary>
        /// Returns null for a null dictionary. Otherwise it wraps the dictionary into Troops and
        /// sets the order and slot id.
        /// </summary>
        private static TroopsPayload CreateSelectedTroopsPayload(Dictionary<int, long> troopsCountByType, TroopsOrderId orderId, int? towerUnitSlotId)
        {
            if (troopsCountByType == null)
            {
                return null;
            }

            Troops result = GetTroops(troopsCountByType);
            TroopsPayload troopsPayload = new TroopsPayload { Order = orderId, Troops = result, SlotId = towerUnitSlotId };
            return troopsPayload;
        }

        /// <summary>
        /// Unlike the private overload, this one has no null check and sets no slot id; the
        /// dictionary goes straight to GetTroops.
        /// </summary>
        public static TroopsPayload CreateSelectedTroopsPayload(Dictionary<int, long> troopsCountByType, TroopsOrderId orderId)
        {
            var troops = GetTroops(troopsCountByType);
            var troopsPayload = new TroopsPayload()
            {
                Order = orderId,
                Troops = troops
            };
            return troopsPayload;
        }

        /// <summary>
        /// A sector-or-bunker variant: true selects items not marked as bunker, false selects
        /// bunker items.
        /// </summary>
        public static TroopsPayload GetSelectedTroopsPayload(IEnumerable<TroopItemContext> troops, bool needSectorTroops, TroopsOrderId orderId)
        {
            var selectedSectorTroopsDic = GetSelectedTroopsDictionary(troops,
                                                                      needSectorTroops);
            var selectedSectorTroops = CreateSelectedTroopsPayload(selectedSectorTroopsDic, orderId);
            return selectedSectorTroops;
        }

        /// <summary>
        /// Copies the payload counts onto the items on one side whose Id appears in the payload;
        /// needBunkerSelection picks the side. Other items keep their current selection. Counts are
        /// cast to int.
        /// </summary>
        public static void SelectCustomTroops(Core.Collection<TroopItemContext> troops, TroopsPayload troopsPayloadForSelection, bool needBunkerSelection)
        {
            if (troopsPayloadForSelection == null || troopsPayloadForSelection.Troops.IsEmpty)
                return;

            var troopsForSelection = troopsPayloadForSelection.Troops.CountByType;
            foreach (var troop in troops.Where(t => t.MarkedAsBunker == needBunkerSelection && troopsForSelection.ContainsKey(t.Id)))
            {
                troop.SendTroop.SelectCustomTroopsAmount((int)troopsForSelection[troop.Id]);
            }
        }

        /// <summary>
        /// Robbery and Occupation favour attacking kinds and Reinforcement favours defensive ones.
        /// Any other order returns null, which makes FilterAndOrderTroops skip the kind regrouping.
        /// </summary>
        private static List<TroopsKindId> GetTropsSelectionOrder(TroopsOrderId orderId)
        {
            switch (orderId)
            {
                case TroopsOrderId.Robbery:
                case TroopsOrderId.Occupation:
                    return AttackingTroopsSelectionOrder;
                case TroopsOrderId.Reinforcement:
                    return DefensiveTroopsSelectionOrder;
            }

            return null;
        }

        /// <summary>
        /// Computes the strength score used for sorting. It starts from the strategy bonus the type
        /// would get from the support-group types present in the troops dictionary, then adds the
        /// level-1 attack for Robbery and Occupation or the top level-1 defence for Reinforcement.
        /// Other orders score on the bonus alone. A null type or a missing level info scores 0.
        /// </summary>
        private static double GetBattleParameter(UserReadContext user, TroopsOrderId orderId, SceneObjectType sot, Dictionary<int, long> troops)
        {
            if (sot == null)
                return 0;

            var troopLevelInfo = sot.TroopsInfo.GetLevelInfo<TroopsLevelInfo>(1);
            if (troopLevelInfo == null)
                return 0;

            double strategyBonus = 0;
            if (sot.TroopsInfo.SupportParameters != null)
            {
                // Keeps only the support-group types that are actually in the troops dictionary
                // before the bonus is computed. The score of one type therefore depends on the
                // whole selection.
                var allSupportGroup = sot.TroopsInfo.SupportParameters.GetSupportedGroup(sot.TroopsInfo.KindId).ToList();
                var existingSupportGroup = GetExistingStrategySupportGroup(allSupportGroup, troops);
                var maxBonus = user.Troops.GetStrategyGroupMaxBonus(sot, 1);
                strategyBonus += TroopsItemHelper.GetStrategyBonus(user, existingSupportGroup, sot, maxBonus);
            }

            switch (orderId)
            {
                case TroopsOrderId.Robbery:
                case TroopsOrderId.Occupation:
                    strategyBonus += troopLevelInfo.BattleParameters.Attack;
                    break;
                case TroopsOrderId.Reinforcement:
                    strategyBonus += (troopLevelInfo.BattleParameters.GetTopDefence());
                    break;
            }
            return strategyBonus;
        }

        /// <summary>
        /// Returns the entries of allTroops whose type id is in the support group, with their
        /// counts unchanged. It returns null if either input is null.
        /// </summary>
        private static Dictionary<int, long> GetExistingStrategySupportGroup(List<int> allSupportGroup, Dictionary<int, long> allTroops)
        {
            if (allTroops == null || allSupportGroup == null)
                return null;
            var existingSupportGroup = new Dictionary<int, long>();
            foreach (var t in allTroops)
            {
                if (allSupportGroup.Contains(t.Key))
                    existingSupportGroup.Add(t.Key, t.Value);
            }
            return existingSupportGroup;
        }

        /// <summary>
        /// Extension that collects the items whose selected input differs from their full count,
        /// recording the full Count rather than the remainder. For example, Count 10 with 4
        /// selected gives an entry of 10, and fully selected items are left out. Add throws if the
        /// same Id appears twice among the counted items, which can happen across both sides when
        /// markedAsBunker is null.
        /// </summary>
        public static Dictionary<int, long> GetUnselectedTroops(this IEnumerable<TroopItemContext> troops, bool? markedAsBunker = null)
        {
            if (troops == null)
                return null; ;
            var troopDictionary = new Dictionary<int, long>();
            foreach (var troopItem in troops)
            {
                // Without a side, the items of both sides count.
                if (markedAsBunker == null || troopItem.MarkedAsBunker == markedAsBunker)
                {
                    if (troopItem.SendTroop.Count.Value != troopItem.SendTroop.InputSelectorValue.Value)
                        troopDictionary.Add(troopItem.Id,
                                    (long)troopItem.SendTroop.Count.Value);
                }
            }
            return troopDictionary;
        }

        /// <summary>
        /// Extension that sums the full counts per type over the items that have a scene object
        /// type; bunker items are included only when requested. The same Id on both sides is
        /// summed, so 10 in the sector and 5 in the bunker of type 7 give {7: 15}. A null list
        /// gives an empty dictionary, not null.
        /// </summary>
        public static Dictionary<int, long> GetTroopsDictionary(this IEnumerable<TroopItemContext> troops, bool needBunkerTroops)
        {
            var troopsCountByType = new Dictionary<int, long>();

            if (troops == null)
            {
                return troopsCountByType;
            }

            foreach (var troop in troops.Where(troop => troop.SceneObjType != null && (needBunkerTroops || !troop.MarkedAsBunker)))
            {
                if (troopsCountByType.ContainsKey(troop.Id))
                    troopsCountByType[troop.Id] += troop.SendTroop.Count;
                else
                    troopsCountByType.Add(troop.Id, (long)troop.SendTroop.Count);
            }
            return troopsCountByType;
        }

        /// <summary>
        /// Sums the positive input values per type over both sides. A null list gives null.
        /// </summary>
        public static Dictionary<int, long> GetSelectedTroops(IEnumerable<TroopItemContext> troops)
        {
            if (troops == null)
                return null; ;
            var troopDictionary = new Dictionary<int, long>();
            foreach (var troopItem in troops)
            {
                if (troopItem.SendTroop.InputSelectorValue.Value > 0)
                {
                    if (troopDictionary.ContainsKey(troopItem.Id))
                        troopDictionary[troopItem.Id] += (long)troopItem.SendTroop.InputSelectorValue.Value;
                    else
                        troopDictionary.Add(troopItem.Id,
                                            (long)troopItem.SendTroop.InputSelectorValue.
                                                Value);
                }
            }
            return troopDictionary;
        }

        /// <summary>
        /// Collects the selected input values of items whose Id is in the existing support group,
        /// summed per Id. Under Standart usage, matching items are included even with 0 selected.
        /// Under any other usage, a 0 selection is left out. Both branches add the same value.
        /// </summary>
        public static Dictionary<int, long> GetSelectedSupportGroup(IEnumerable<TroopItemContext> allRegularTroops, IDictionary<int, long> existantSupportGroupTroops, TroopsUsageType troopsUsageType)
        {
            if (allRegularTroops == null || existantSupportGroupTroops == null)
                return null;
            var result = new Dictionary<int, long>();
            foreach (var troop in allRegularTroops)
            {
                if (existantSupportGroupTroops.ContainsKey(troop.Id) &&
                    troopsUsageType != TroopsUsageType.Standart && troop.SendTroop.InputSelectorValue.Value != 0)
                {
                    if (result.ContainsKey(troop.Id))
                        result[troop.Id] += troop.SendTroop.InputSelectorValue.Value;
                    else
                        result.Add(troop.Id, troop.SendTroop.InputSelectorValue.Value);
                }
                else if (existantSupportGroupTroops.ContainsKey(troop.Id) &&
                         troopsUsageType == TroopsUsageType.Standart)
                {
                    if (result.ContainsKey(troop.Id))
                        result[troop.Id] += troop.SendTroop.InputSelectorValue.Value;
                    else
                        result.Add(troop.Id, troop.SendTroop.InputSelectorValue.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// Keeps only the types without support parameters, as a new dictionary holding the same
        /// keys and values.
        /// </summary>
        public static Dictionary<SceneObjectType, TroopsCount> GetRegularTroops(Dictionary<SceneObjectType, TroopsCount> troops)
        {
            if (troops == null)
                return null;
            var result = new Dictionary<SceneObjectType, TroopsCount>();
            foreach (var v in troops)
            {
                if (v.Key.TroopsInfo.SupportParameters == null)
                    result.Add(v.Key, v.Value);
            }
            return result;
        }

        /// <summary>
        /// A null type never matches. With neither kind given every type matches; otherwise the
        /// type's kind must equal whichever of the two values is set.
        /// </summary>
        private static bool CheckTroopKindId(SceneObjectType sot, TroopsKindId? kindId, TroopsKindId? kindIdOrder)
        {
            return sot != null &&
                ((!kindId.HasValue && !kindIdOrder.HasValue) ||
                 ((sot.TroopsInfo.KindId == kindIdOrder) && kindIdOrder.HasValue) ||
                 ((sot.TroopsInfo.KindId == kindId) && kindId.HasValue));
        }

        /// <summary>
        /// Ranks troops by strength and, when no kind is requested and the order has a selection
        /// order, re-sorts them by kind following that order. The kind sort is stable, so the
        /// strength order inside each kind is kept. With a requested kind, only troops of
        /// that kind are returned, still in strength order.
        /// </summary>
        public static List<int> FilterAndOrderTroops(UserReadContext user, TroopsKindId? kindId, Dictionary<int, long> troops, TroopsOrderId orderId)
        {
            if (troops == null)
                return null;

            var kindIdOrder = GetTropsSelectionOrder(orderId);
            // Sorts strongest first before any filtering, using scores computed against the full
            // troops dictionary.
            var sortedAttack = OrderTroops(user, troops, orderId);

            // With a requested kind, only that kind is kept. With no kind and no ranking list for
            // the order, the null kind keeps every type, in strength order.
            if (kindIdOrder == null || kindId.HasValue)
                return FilterTroopsByKindId(sortedAttack, kindId)
                    .ToList();

            // For example, with the Robbery ranking, strongest-first ids [D1, A1, R1, A2] become
            // [A1, A2, D1, R1].
            sortedAttack = sortedAttack.OrderBy(id => id, new CompareTroopsByKindId(kindIdOrder)).ToList();

            return sortedAttack;
        }

        /// <summary>
        /// List.Sort is not stable, but the comparer breaks ties all the way down to the type id,
        /// so distinct ids always get a fixed order.
        /// </summary>
        private static List<int> OrderTroops(UserReadContext user, Dictionary<int, long> troops, TroopsOrderId orderId)
        {
            var unselectedTroopsCollection = new List<int>(troops.Select(kvp => kvp.Key));
            unselectedTroopsCollection.Sort(new CompareTroopsByGroupIdAndBattleParametr(user, troops, orderId));
            return unselectedTroopsCollection;
        }

        /// <summary>
        /// Passes null for the ranking argument, so only the requested kind filters; null keeps
        /// all.
        /// </summary>
        private static IEnumerable<int> FilterTroopsByKindId(IEnumerable<int> orderedTroops, TroopsKindId? kindId)
        {
            return orderedTroops.Where(id => CheckTroopKindId(StaticData.GetObjectType(id), kindId, null));
        }

        /// <summary>
        /// True when every item of the kind (or every item, with no kind given) on each side has
        /// its full count in that side's payload. A side with no such items is ignored, as long as
        /// the other side is fully selected.
        /// </summary>
        public static bool CheckIfAllKindIdTroopsSelected(Core.Collection<TroopItemContext> allTroops, TroopsPayload selectedSectorTroops, TroopsPayload selectedBunkerTroops, TroopsKindId? troopsKindId)
        {
            var sectorTroopsToCheck =
                allTroops.Where(
                    t => t.SceneObjType != null && !t.MarkedAsBunker &&
                        (!troopsKindId.HasValue ||
                         (t.KindId.Value == (int)troopsKindId && troopsKindId.HasValue))).ToList();
            // A side counts as selected only if its payload exists, it has at least one matching
            // item, and each item's payload count equals its full Count. The payload's Troops must
            // not be null here.
            var sectorTroopsSelected = selectedSectorTroops != null && sectorTroopsToCheck.Any() && sectorTroopsToCheck.All(
                t =>
                selectedSectorTroops.Troops.CountByType.ContainsKey(t.Id) &&
                selectedSectorTroops.Troops.CountByType[t.Id] == t.SendTroop.Count.Value);

            var bunkerTroopsToCheck =
                allTroops.Where(
                    t => t.SceneObjType != null && t.MarkedAsBunker &&
                            (!troopsKindId.HasValue ||
                            (t.KindId.Value == (int)troopsKindId && troopsKindId.HasValue))).ToList();
            var bunkerTroopsSelected = selectedBunkerTroops != null && bunkerTroopsToCheck.Any() && bunkerTroopsToCheck.All(
                t =>
                selectedBunkerTroops.Troops.CountByType.ContainsKey(t.Id) &&
                selectedBunkerTroops.Troops.CountByType[t.Id] == t.SendTroop.Count.Value);

            // Example: all attackers in the sector are selected and the bunker has none, which
            // gives true. If both sides have attackers but only the sector ones are fully
            // selected, the result is false.
            return ((sectorTroopsSelected && bunkerTroopsSelected) || ((!sectorTroopsToCheck.Any() || !bunkerTroopsToCheck.Any()) && (sectorTroopsSelected || bunkerTroopsSelected)));
        }

        /// <summary>
        /// Returns the strongest troops, filtered and ordered, that fit within the upkeep limit. It
        /// returns null when there is nothing to order; the total upkeep taken is discarded.
        /// </summary>
        public static Troops GetComsumptionSuitableTroops(UserReadContext user, TroopsKindId? kindId, Dictionary<int, long> troops, double consumptionLimit, TroopsOrderId orderId)
        {
            var orderedKindIdTroopsIds = FilterAndOrderTroops(user, kindId, troops, orderId);
            if (orderedKindIdTroopsIds == null || orderedKindIdTroopsIds.Count == 0)
                return null;
            // Pairs each ordered id with its count from the original dictionary; the list is
            // enumerated once by the greedy pass.
            var sortedAttackArr = orderedKindIdTroopsIds.Select(id => new Troop
                                                                          {
                                                                              Id = id,
                                                                              Count =
                                                                                  troops[
                                                                                   id]
                                                                          });
            double consumption;
            return GetConsumptionAvailableTroops(sortedAttackArr, consumptionLimit, out consumption);
        }

        /// <summary>
        /// Splits each selected count into the part covered by the existing count, returned as the
        /// result, and the uncovered part, output as substruction. Example: selected {5: 10} and
        /// existing {5: 6} give result {5: 6} and substruction {5: 4}. A key missing from existing
        /// goes wholly to substruction.
        /// </summary>
        public static Dictionary<int, long> MergeDictionary(IDictionary<int, long> selected, Dictionary<int, long> existing, out Dictionary<int, long> substruction)
        {
            var result = new Dictionary<int, long>();
            substruction = new Dictionary<int, long>();
            foreach (var selTroops in selected)
            {
                long id = 0;
                if (existing.ContainsKey(selTroops.Key))
                {
                    var validCount = existing[selTroops.Key];
                    id = selTroops.Value > validCount ? validCount : selTroops.Value;
                    result.Add(selTroops.Key, id);
                }
                // If the key was not in existing, nothing was assigned, so the whole selected
                // count becomes the remainder. A zero or negative remainder adds no entry.
                var rest = selTroops.Value - id;
                if (rest > 0)
                    substruction.Add(selTroops.Key, rest);
            }

            return result;
        }

        /// <summary>
        /// Same split as the overload above, with the result returned through res instead of as the
        /// return value.
        /// </summary>
        public static void MergeDictionary(Dictionary<int, long> selected, Dictionary<int, long> existing, out Dictionary<int, long> res, out Dictionary<int, long> substruction)
        {
            res = new Dictionary<int, long>();
            substruction = new Dictionary<int, long>();
            foreach (var pair in selected)
            {
                long assigned = 0;
                if (existing.ContainsKey(pair.Key))
                {
                    var ex = existing[pair.Key];
                    assigned = pair.Value <= ex ? pair.Value : ex;
                    res.Add(pair.Key, assigned);
                }
                var wasNotAssigned = pair.Value - assigned;
                if (wasNotAssigned > 0)
                {
                    substruction.Add(pair.Key, wasNotAssigned);
                }
            }
        }

        /// <summary>
        /// Returns a new dictionary: a copy of first with second's counts added per key. A null
        /// second gives just the copy, and neither input is changed.
        /// </summary>
        public static Dictionary<int, long> AddTwoDictionaries(Dictionary<int, long> first, IDictionary<int, long> second)
        {
            var result = first.ToDictionary(s => s.Key, s => s.Value);
            if (second == null)
                return result;
            foreach (var v in second)
            {
                if (result.ContainsKey(v.Key))
                    result[v.Key] += v.Value;
                else
                    result.Add(v.Key, v.Value);
            }
            return result;
        }

        /// <summary>
        /// Upkeep of the selected troops of one kind (all kinds when kindId is null). It returns 0
        /// when the sector payload is null, or when the bunker counts and its payload is null.
        /// </summary>
        public static double GetSelectedKindIdConsumption(TroopsKindId? kindId, TroopsPayload sectorTroops, TroopsPayload bunkerTroops, bool considerBunkerOn, double consumptionLimit)
        {
            //check for null
            if (sectorTroops == null || (considerBunkerOn && bunkerTroops == null))
                return 0;

            // Works on a new Troops object built from the sector troops, so the dictionary swap
            // below acts on that object and not on the payload's own Troops.
            var troops = new Troops(sectorTroops.Troops);
            var consumption = GetTroopsConsumption(troops);
            // Bunker troops are added only when the sector upkeep alone is below the limit, and
            // whenever a bunker payload exists, whatever considerBunkerOn says. With a limit of
            // 100, a sector upkeep of 120 leaves the bunker troops out.
            if (bunkerTroops != null && consumption < consumptionLimit)
                troops.AddTroops(bunkerTroops.Troops);
            var filteredTroopsDic = GetKindIdFilteredTroops(troops, kindId);
            troops.CountByType = filteredTroopsDic;
            return GetTroopsConsumption(troops);
        }

        /// <summary>
        /// Copies the entries whose type has the given kind; a null kind copies every entry. A null
        /// Troops gives null.
        /// </summary>
        private static Dictionary<int, long> GetKindIdFilteredTroops(Troops troops, TroopsKindId? kindId)
        {
            if (troops == null)
                return null;
            var resultDic = new Dictionary<int, long>();
            foreach (var t in troops.CountByType)
            {
                if (kindId.HasValue)
                {
                    if ((StaticData.GetObjectType(t.Key).TroopsInfo.KindId != kindId) || (!kindId.HasValue)) continue;
                }
                resultDic.Add(t.Key, t.Value);
            }
            return resultDic;
        }

        /// <summary>
        /// Navigates after a successful send. An active raid-location or bunker wizard, or a send
        /// from the global map, closes the form. Bunker functionality goes back to the previous
        /// form. Otherwise the command center opens on the troops-in-sector tab for others' troops,
        /// or on the moving-units tab for own troops.
        /// </summary>
        public static void OnUnitSuccesfullySend(TroopsPayload troopsPayload, bool isBunkerFunctionality, bool isOwnTroops, UserRef<SceneObject> commandCenterRef, bool fromGlobalMap)
        {
            if (AppViewModel.MainScene.Context.Wizard.Utils.RaidLocationWizardActive || AppViewModel.MainScene.Context.Wizard.Utils.BunkerWizardActive || fromGlobalMap)
            {
                AppViewModel.Forms.Close();
            }
            else if (isBunkerFunctionality)
            {
                AppViewModel.Forms.OpenPrevious();
            }
            else
            {
                if (!isOwnTroops)
                {
                    OpenCommandCenter(commandCenterRef, CommandCenterContext.Tab.TroopsInSector);
                }
                else
                {
                    OpenCommandCenter(commandCenterRef, CommandCenterContext.Tab.MovingUnits);
                }
            }

            // Runs after any of the branches above: leaving the towers mode of the global map
            // resets it to normal and reopens the map.
            if (AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode == GlobalMapContext.GlobalMapStates.Towers)
            {
                AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.Set(GlobalMapContext.GlobalMapStates.Normal);
                AppViewModel.MainScene.OpenMap();
            }
        }

        /// <summary>
        /// Does nothing when the command center reference is null; otherwise it opens that form on
        /// the requested tab.
        /// </summary>
        public static void OpenCommandCenter(UserRef<SceneObject> commandCenterRef, CommandCenterContext.Tab tab)
        {
            if (commandCenterRef.IsNull)
                return;

            AppViewModel.Forms.Open(FormType.CommandCenter,
                                    new CommandCenterContext.State(commandCenterRef)
                                    {
                                        TabToOpen = tab
                                    });
        }

        /// <summary>
        /// Without the bunker, or with a null bunker dictionary, the sector dictionary itself is
        /// returned, so changing the result changes the caller's sector dictionary. Otherwise a new
        /// summed dictionary is returned.
        /// </summary>
        public static Dictionary<int, long> GetAllTroopsDictionary(Dictionary<int, long> sectorTroops, Dictionary<int, long> bunkerTroops, bool considerBunker)
        {
            if (!considerBunker || (bunkerTroops == null))
                return sectorTroops;
            return AddTwoDictionaries(sectorTroops, bunkerTroops);
        }

        public static bool CheckToopsTypeExistance(Dictionary<int, long> troops, TroopsKindId troopsKindId)
        {
            if (troops == null || troops.Count == 0)
                return false;
            // A default key/value pair (key 0, count 0) is taken to mean that no entry of the kind
            // was found.
            var troop = troops.FirstOrDefault(t => StaticData.GetObjectType(t.Key).TroopsInfo.KindId == troopsKindId);
            return !troop.Equals(default(KeyValuePair<int, long>));
        }

        /// <summary>
        /// Collects the positive input values per type for the chosen side. A null list gives null,
        /// and Add throws if an Id appears twice among the chosen items.
        /// </summary>
        public static Dictionary<int, long> GetSelectedTroopsDictionary(IEnumerable<TroopItemContext> troops, bool? needSectorTroops = null)
        {
            if (troops == null)
                return null; ;
            var selectedTroopDictionary = new Dictionary<int, long>();
            foreach (var troopItemInfo in troops)
            {
                // Sector items are those not marked as bunker when needSectorTroops is true, and
                // bunker items when it is false; with null every item counts.
                if (troopItemInfo.MarkedAsBunker != needSectorTroops)
                    if (troopItemInfo.SendTroop.InputSelectorValue.Value > 0)
                        selectedTroopDictionary.Add(troopItemInfo.Id,
                        troopItemInfo.SendTroop.InputSelectorValue.Value);
            }
            return selectedTroopDictionary;
        }

        /// <summary>
        /// Returns the upkeep as a positive whole number, rounded down after a float cast. For
        /// example, money of −12.7 gives 12.
        /// </summary>
        public static int GetConsumption(Troops troops)
        {
            // Преобразует расход с отрицательным знаком
            return (int)Math.Floor(Math.Abs((float)NEventBase.CalculatePureTroopsConsumption(troops).Money));
        }

        /// <summary>
        /// Returns the positive upkeep rounded to two decimals. The value is cast to float first,
        /// so digits beyond float precision are lost before rounding.
        /// </summary>
        public static double GetConsumptionDouble(Troops troops)
        {
            // Преобразует расход с отрицательным знаком
            return Math.Round(Math.Abs((float)NEventBase.CalculatePureTroopsConsumption(troops).Money), 2);
        }

        /// <summary>
        /// Wraps a type-to-count dictionary as the CountByType of a new Troops object, the only
        /// member set here.
        /// </summary>
        public static Troops GetTroops(Dictionary<int, long> troopsCountByType)
        {
            return new Troops
                   {
                       CountByType = troopsCountByType
                   };
        }

        /// <summary>
        /// Walks the troops strongest first. Each type is taken whole while the running upkeep
        /// stays within maxLimit; the first type that would exceed it is cut to the count that
        /// still fits. Later types are still tried, so cheaper ones can use the room that is left.
        /// </summary>
        private static Troops GetConsumptionAvailableTroops(IEnumerable<Troop> orderedTroops, double maxLimit, out double selectedConsumption)
        {
            var result = new Troops();
            selectedConsumption = 0;
            foreach (var suitableTroop in orderedTroops)
            {
                var sot = StaticData.GetObjectType(suitableTroop.Id);
                var totalCountOfUnit = suitableTroop.Count;
                var troops = new Troops(sot.Id, (int)totalCountOfUnit);//Предыдущий рассчет давал ошибку округления,мы округляем расход после вычисления расхода на одного троопа.
                var troopConsumption = GetConsumptionDouble(troops);
                var total = Math.Abs(selectedConsumption + troopConsumption);
                // Example: limit 100 and 80 already taken, with 10 units costing 3 each (30 in
                // total). The total of 110 is 10 over, so (30 − 10) / 3 = 6.67, which rounds down
                // to 6 units. The running upkeep becomes 98.
                if (total > maxLimit)
                {
                    // Upkeep for one troop, not rounded, so a cheap troop does not give a zero
                    // divisor.
                    var conOneTroop = troopConsumption / totalCountOfUnit;
                    double over = total - maxLimit;
                    double dCount = (Math.Abs(troopConsumption) - over) / Math.Abs(conOneTroop);
                    // A count of 0 gives 0/0 above, which yields NaN here; that case, like a
                    // negative count, takes no units.
                    if (double.IsNaN(dCount) || dCount < 0)
                        dCount = 0;
                    var count = (long)Math.Floor(dCount);
                    if (count > 0)
                        result.AddTroops(suitableTroop.Id, count);
                    // The running upkeep adds the upkeep of the int-truncated count, which for a
                    // non-negative count equals the floored count taken above.
                    selectedConsumption += GetConsumptionDouble(new Troops(sot.Id, (int)dCount));
                }
                else
                {
                    selectedConsumption += troopConsumption;
                    result.AddTroops(suitableTroop.Id, totalCountOfUnit);
                }
            }
            return result;
        }

        /// <summary>
        /// Type id and count pair used only by the greedy selection.
        /// </summary>
        private class Troop
        {
            public int Id;
            public long Count;
        }

        /// <summary>
        /// Strength ordering for type ids. Each comparison recomputes the battle parameters of both
        /// types, strategy bonuses included, from the stored user, troops dictionary and order.
        /// </summary>
        public class CompareTroopsByGroupIdAndBattleParametr : IComparer<int>
        {
            private readonly UserReadContext _user;
            /// <summary>
            /// The whole selection is kept because the strategy bonus of a type depends on which
            /// support-group types are present.
            /// </summary>
            private readonly Dictionary<int, long> _troops;
            private readonly TroopsOrderId _orderId;

            public CompareTroopsByGroupIdAndBattleParametr(UserReadContext user, Dictionary<int, long> troops, TroopsOrderId orderId)
            {
                _user = user;
                _troops = troops;
                _orderId = orderId;
            }

            #region Implementation of IComparer<int>

            /// <summary>
            /// Sorts strongest first: a higher battle parameter (attack or top defence plus
            /// strategy bonus) comes first, then a higher group id, then a higher type id. Only
            /// the sign of the difference is used, so equal parameters fall through to the group
            /// tie-break. Example: 12.4 and 11.9 give -1, so the first sorts ahead; 11.9 against
            /// 12.4 gives 1.
            /// </summary>
            public int Compare(int firstSotId, int secondSotId)
            {
                var firstSot = StaticData.GetObjectType(firstSotId);
                var secondSot = StaticData.GetObjectType(secondSotId);
                // The score depends on the order kind: attack-based for Robbery and Occupation,
                // defence-based for Reinforcement, bonus only otherwise.
                var buildingParam1 = GetBattleParameter(_user, _orderId, firstSot, _troops);
                var buildingParam2 = GetBattleParameter(_user, _orderId, secondSot, _troops);

                // The sign of the difference keeps the comparison symmetric.
                var order = Math.Sign(buildingParam2 - buildingParam1);
                if (order != 0)
                    return order;

                var groupId1 = (int)firstSot.TroopsInfo.GroupId;
                var groupId2 = (int)secondSot.TroopsInfo.GroupId;
                // Higher group id first; the difference of two small ids is used directly as the
                // result.
                var groupOrder = groupId2 - groupId1;
                if (groupOrder != 0)
                    return groupOrder;

                // Final tie-break, higher type id first; it returns 0 only when the two ids are
                // the same.
                return secondSotId - firstSotId;
            }

            #endregion
        }

        /// <summary>
        /// Orders type ids by the position of their kind in the given list. Example with the
        /// attacking ranking: attacking (0) against recon (2) gives −2, so attacking sorts first. A
        /// kind missing from the list gets index −1 and sorts before every listed kind.
        /// </summary>
        public class CompareTroopsByKindId : IComparer<int>
        {
            private readonly List<TroopsKindId> _kindIds;

            public CompareTroopsByKindId(List<TroopsKindId> kindIds)
            {
                _kindIds = kindIds;
            }

            #region Implementation of IComparer<int>

            public int Compare(int firstSotId, int secondSotId)
            {
                var firstSot = StaticData.GetObjectType(firstSotId);
                var secondSot = StaticData.GetObjectType(secondSotId);
                var firstSotKindId = firstSot.TroopsInfo.KindId;
                var secondSotKindId = secondSot.TroopsInfo.KindId;

                var firstSotKindIdIndex = _kindIds.IndexOf(firstSotKindId);
                var secondSotKindIdIndex = _kindIds.IndexOf(secondSotKindId);
                return firstSotKindIdIndex - secondSotKindIdIndex;
            }

            #endregion
        }

        /// <summary>
        /// Sets every item of the kind (every item, with no kind given) to its maximum amount, on
        /// both the sector and bunker sides. Returns whether any item matched.
        /// </summary>
        public static bool SelectAllKindIdTroops(Core.Collection<TroopItemContext> troopsCollection, TroopsKindId? kindId)
        {
            var dlTroop =
             troopsCollection.Where(
                 t =>
                 t.SceneObjType != null &&
                 (!kindId.HasValue ||
                  (t.SceneObjType.TroopsInfo.KindId == kindId && kindId.HasValue))).
                 ToList();

            foreach (var troopItem in dlTroop)
                troopItem.SendTroop.SelectMaxTroopsAmount();

            return dlTroop.Any();
        }

        /// <summary>
        /// For each dictionary entry, sets the amount on the first item with that Id on the
        /// requested side. Entries without such an item are skipped, counts are cast to int, and
        /// items not in the dictionary are left as they are.
        /// </summary>
        public static void SelectCustomTroops(Core.Collection<TroopItemContext> troopsCollection, Dictionary<int, long> customTroops, bool isBunker)
        {
            foreach (var t in customTroops)
            {
                var troopItemContext =
                    troopsCollection.FirstOrDefault(
                        tr => tr.Id == t.Key && tr.MarkedAsBunker == isBunker);
                if (troopItemContext == null)
                    continue;
                troopItemContext.SendTroop.SelectCustomTroopsAmount((int)t.Value);
            }
        }

        /// <summary>
        /// Selects troops item by item, in collection order and without strength sorting, until the
        /// upkeep limit is reached. Returns true if any item got an amount set, including an amount
        /// of 0.
        /// </summary>
        public static bool SelectConsumptionAvailableTroops(Core.Collection<TroopItemContext> troopsCollection, double maxLimit, TroopsKindId? kindId, bool considerOnBunker)
        {
            bool taken = false;
            double summ = 0;
            var troopsCol =
                troopsCollection.Where(
                    t => t.SceneObjType != null && (!kindId.HasValue ||
                                                    t.KindId.Value == (int)(kindId.Value)));
            foreach (var troopItem in troopsCol)
            {
                // Bunker items are skipped unless the bunker counts, and skipped items keep their
                // current selection.
                if (((!considerOnBunker) && troopItem.MarkedAsBunker) || troopItem.SceneObjType == null) continue;

                var sot =
                    StaticData.GetObjectType(troopItem.Id);
                var count = troopItem.SendTroop.Count;
                var consumption = GetConsumptionDouble(new Troops(sot.Id, count));
                // An item with no upkeep is skipped without touching its selection.
                if (Math.Abs(consumption) < double.Epsilon)
                    continue;
                // Per-unit upkeep, rounded to two decimals, is the divisor for the partial count
                // below.
                var consPerCount = Math.Round((double)consumption / count.Value, 2);
                var cons = consumption;
                var compareSum = Math.Abs(summ + cons);
                // Example: limit 50 with 40 already taken, and an item of 8 units costing 16 in
                // total. The total of 56 is 6 over, so (16 − 6) / 2 = 5 units are selected and the
                // sum reaches 50. Every later item with upkeep is then over by its own full cost
                // and gets 0 selected.
                if (compareSum > maxLimit)
                {
                    double over = compareSum - maxLimit;
                    double dCount = (Math.Abs(cons) - over) / Math.Abs(consPerCount);
                    // A per-unit upkeep with a fractional part rounds the count to the nearest
                    // whole unit; a whole per-unit upkeep truncates it. For example, 3.6 gives 4
                    // in the first case and 3 in the second.
                    long countDouble = consPerCount % 1 > 0
                        ? (long)Math.Round(dCount)
                        : (long)(dCount);
                    troopItem.SendTroop.SelectCustomTroopsAmount((int)countDouble);
                    // The running sum adds the upkeep of the int-truncated count, computed
                    // separately from the amount selected just above.
                    cons = GetConsumptionDouble(new Troops(sot.Id, (int)dCount));
                }
                else
                    troopItem.SendTroop.SelectCustomTroopsAmount(count);
                summ += cons;
                taken = true;
            }
            return taken;
        }
    }
}
