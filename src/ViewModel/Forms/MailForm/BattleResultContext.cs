/*
 * Drives the form that shows one mail report, chosen by the message id in State: a battle result,
 * an intelligence result, or arrived or returned troops. Refresh looks the message up, marks it
 * read, then fills the bound properties through SetBattleResult or SetReinforcments according to
 * the message type. Battle results also get their trophy rows from GetTrophiesContexts and their
 * follow-up action from UpdateAdditionalTroopsRequirement. The two callbacks act on what is shown:
 * one opens the hospital form, the other rereads the same message and opens troop sending with a
 * preset target and order. ValidateOpend lets the form open only while the message exists.
 */
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
namespace Assets.ViewModel.Forms.MailForm
{
    using Assets.Model;
    using Assets.Model.Gameplay;
    using Assets.Model.Gameplay.Common;
    using Assets.Model.Gameplay.Locations.Notes;
    using Assets.Model.Gameplay.Messages.Data;
    using Assets.Model.Gameplay.Quests.Completions;
    using Assets.Model.Gameplay.Raids.Data;
    using Assets.Model.Gameplay.Static;
    using Assets.Model.Gameplay.Units;
    using Assets.Model.Gameplay.Users.Notes;
    using Assets.ViewModel.Common.Contextes;
    using Assets.ViewModel.Common.Contextes.Core;
    using Assets.ViewModel.Controls;
    using Assets.ViewModel.Forms;
    using Assets.ViewModel.Forms.TroopsSending;
    using System;
    using System.Collections.Generic;
    using System.Linq;
using Assets.ViewModel.Base;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.ViewModel.Base.Forms.TroopsSending;

    public class BattleResultContext : FormContext<BattleResultContext.State>
    {
        public readonly MilitaryReportItemContext ReportItemContext = new MilitaryReportItemContext();
        /// <summary>
        /// 0 for an ordinary battle, 1 for an intelligence order, 2 for reinforcement or
        /// returned-troop messages, as SetBattleResult, SetReinforcments and RefreshFake set it.
        /// </summary>
        public readonly IntProperty ReportType = new IntProperty();
        public readonly Collection<TrophyItemContext> Trophies = new Collection<TrophyItemContext>();
        public readonly BoolProperty ActionPanelActivity = new BoolProperty();
        public readonly BoolProperty CanUseHospital = new BoolProperty();
        public readonly BoolProperty NeedAdditionalTroops = new BoolProperty();
        public readonly StringProperty AdditionalTroopsText = new StringProperty();
        public readonly TroopsContext ReinforsmentTroops = new TroopsContext();
        public readonly BoolProperty IsIntelligentSuccess = new BoolProperty();
        public readonly BoolProperty IsIntelligentResultVisible = new BoolProperty();
        public readonly BoolProperty ShowIntelligentResources = new BoolProperty();
        public readonly BoolProperty IsIntelligentResourcesEmpty = new BoolProperty();
        public readonly ResourcesContext IntelligentSectorResources = new ResourcesContext();
        public readonly BoolProperty IsIntelligentTroopEmpty = new BoolProperty();
        public readonly TroopsContext IntelligentTroops = new TroopsContext();
        /// <summary>
        /// First* describe the side SetBattleResult puts first (the attacker when the message's
        /// user attacked and is not Morgana, otherwise the defender); Second* describe the other
        /// side.
        /// </summary>
        public readonly BoolProperty FirstWin = new BoolProperty();
        public readonly NoteContext FirstNote = new NoteContext();
        public readonly TroopsContext FirstTroops = new TroopsContext();
        public readonly BoolProperty SecondWin = new BoolProperty();
        public readonly NoteContext SecondNote = new NoteContext();
        public readonly TroopsContext SecondTroops = new TroopsContext();
        /// <summary>
        /// Holds a MilitaryReportItemContext.Result cast to int after a battle, and 0 after a
        /// reinforcement message; ProcessAppRate reads it back.
        /// </summary>
        public readonly IntProperty ResultType = new IntProperty();

        public void GoToHospitalCallback()
        {
            AppViewModel.Forms.Open(FormType.HospitalForm, null);
        }

        public void AdditionalTroopsCallback()
        {
            // Troop sending starts filtered to every troop group the current user owns; the target
            // and order are added below once the opponent is known.
            TroopsSendingContext.State state = new TroopsSendingContext.State {
                FilterSettings = new TroopsFilterHelper.FilterSettings { OwnerId = AppModel.UserId },
                Filter = new TroopsFilterHelper.Filter { CategoryFilter = TroopsFilterCategories.ThisUserAll }
            };
            RaidLocation raidLocation = null;
            LocationNote locationNote = null;
            UserNote userNote = null;
            TroopsOrderId attackerTroopsOrder;
            bool attackerWon;
            // Everything needed after the read context is disposed is copied into locals here;
            // returning early inside the using still disposes it and opens nothing.
            using (UserReadContext context = AppModel.ReadUser())
            {
                Message message = context.Messages.Messages.FirstOrDefault<Message>(delegate (Message m) {
                    return m.Header.Id == this.CurrentState.MessageId;
                });
                if ((message == null) || (message.Body.BattleResult == null))
                {
                    return;
                }
                BattleResult br = message.Body.BattleResult;
                attackerTroopsOrder = br.AttackerTroopsOrder;
                attackerWon = br.AttackerWon;
                // The opponent is whichever side is not the reading user, e.g. attacker 7 and
                // defender 9 read by user 9 gives 7.
                long oponentId = br.AttackerUserId == context.Id ? br.DefenderUserId : br.AttackerUserId;
                if (br.SectorTypeId == MapObjectTypeId.RaidLocation)
                {
                    // For raid sectors the opponent id is looked up among the user's raid
                    // locations; if none matches, raidLocation stays null and the callback ends
                    // without opening a form.
                    raidLocation = context.Raids.Locations.FirstOrDefault<RaidLocation>(l => l.Id == oponentId);
                }
                else if ((br.SectorTypeId == MapObjectTypeId.UserOrLocation) && (br.SectorUserId < 0L))
                {
                    // A negative sector user id denotes a location: the note table is indexed by
                    // its negation, e.g. -42 reads LocationNotes[42].
                    locationNote = AppModel.LocationNotes[-br.SectorUserId];
                }
                else
                {
                    userNote = AppModel.UserNotes[oponentId];
                }
            }
            if (raidLocation != null)
            {
                state.FilterSettings.MapObjTypeId = MapObjectTypeId.RaidLocation;
                state.FilterSettings.TargetId = raidLocation.Id;
                // Medusa raid locations get ColonyGunFire, every other kind NotAVirus.
                state.OrderId = (raidLocation.KindId == RaidLocationKindId.Medusa) ? TroopsOrderId.ColonyGunFire : TroopsOrderId.NotAVirus;
            }
            else if (locationNote != null)
            {
                state.FilterSettings.MapObjTypeId = MapObjectTypeId.UserOrLocation;
                // The sign is restored so the target id takes the negative form used in the battle
                // result, e.g. a note with Id 42 targets -42.
                state.FilterSettings.TargetId = -locationNote.Id;
                // After a failed intelligence order against a location the form proposes
                // Reinforcement; after any other outcome it proposes Raid.
                state.OrderId = ((attackerTroopsOrder == TroopsOrderId.Intelligence) && !attackerWon) ? TroopsOrderId.Reinforcement : TroopsOrderId.Raid;
            }
            else if (userNote != null)
            {
                state.FilterSettings.MapObjTypeId = MapObjectTypeId.UserOrLocation;
                state.FilterSettings.TargetId = userNote.Id;
                // Against another player's sector the preset order is Robbery.
                state.OrderId = TroopsOrderId.Robbery;
            }
            else
            {
                return;
            }
            AppViewModel.Forms.Open(FormType.TroopsSendingForm, state);
        }

        private void ProcessAppRate(Message message)
        {
            // Asks for an app review only for battle messages whose ResultType, read as the
            // private Types enum, equals BattleResult; raid sectors also need a sector user id
            // above 2, other sectors need the current user as attacker. Refresh calls this after
            // SetBattleResult, so ResultType already holds this message's result.
            if ((((message != null) && (message.Body.BattleResult != null)) && (((Types) this.ResultType.Value) == Types.BattleResult)) && (((message.Body.BattleResult.SectorTypeId == MapObjectTypeId.RaidLocation) && (message.Body.BattleResult.SectorUserId > 2L)) || ((message.Body.BattleResult.SectorTypeId != MapObjectTypeId.RaidLocation) && (message.Body.BattleResult.AttackerUserId == AppModel.UserId))))
            {
                AppViewModel.Support.TryShowReviewAlert();
            }
        }

        /// <summary>
        /// Throws if the message is missing, or if its type is not a battle result, returned troops
        /// or arrived reinforcement.
        /// </summary>
        /// <summary>
        /// The form opens only for a report the user still has.
        /// </summary>
        public static bool ValidateOpend(State state)
        {
            // A null state names no message, so the form does not open.
            if (state == null)
                return false;
            // Only the existence of a message with this id is checked, not its type; Refresh deals
            // with the type.
            using (var user = AppModel.ReadUserOrUseCurrent())
                return user.Messages.Messages.Any(m => m.Header.Id == state.MessageId);
        }

        protected override void Refresh(UserReadContext user)
        {
            base.CheckEmptyState();
            Message message = user.Messages.Messages.FirstOrDefault<Message>(delegate (Message m) {
                return m.Header.Id == this.CurrentState.MessageId;
            });
            // A message that disappears after opening is treated as an error here rather than
            // skipped.
            if (message == null)
            {
                throw new NullReferenceException("Message must be not null");
            }
            // Marking read happens only while the app is active, through a separate edit context
            // opened while the read context is still held.
            if (!message.Header.IsRead && AppModel.IsActive)
            {
                using (UserEditContext context = AppModel.EditUser())
                {
                    context.Messages.MarkMessageAsRead(message.Header.Id);
                }
            }
            this.ReportItemContext.Set(new BaseReportContext.Parameters { Message = message });
            // The report row is shown as read even when the marking step above was skipped.
            this.ReportItemContext.IsRead.Set(true);
            // Battle results go through SetBattleResult and then the review check; returned troops
            // and arrived reinforcements share SetReinforcments; any other type throws.
            switch (message.Body.TypeId)
            {
                case MessageTypeId.BattleResult:
                    this.SetBattleResult(user, message);
                    this.ProcessAppRate(message);
                    return;

                case MessageTypeId.TroopsSentBack:
                case MessageTypeId.ReinforcmentArrived:
                    this.SetReinforcments(user, message);
                    return;
            }
            throw new InvalidOperationException("Invalid message type id");
        }

        protected override void RefreshFake()
        {
            // Sets fixed values without reading any user; ReportType 2 is the value
            // SetReinforcments uses.
            this.TitleText.SetLocalizedValue("forms-battleResultForm-title");
            this.ActionPanelActivity.Set(true);
            this.CanUseHospital.Set(true);
            this.NeedAdditionalTroops.Set(true);
            this.ReportItemContext.SetFake();
            this.ReportItemContext.IsRead.Set(true);
            this.Trophies.SetFake<TrophyItemContext>(5);
            this.IsIntelligentSuccess.Set(false);
            this.IsIntelligentResultVisible.Set(false);
            this.ShowIntelligentResources.Set(false);
            this.IsIntelligentResourcesEmpty.Set(false);
            this.IntelligentSectorResources.Set(new Resources(0.0, 154.0, 2333.0, 12333.0, 0.0, 0.0), string.Empty, null, null);
            this.IsIntelligentTroopEmpty.Set(false);
            this.FirstNote.SetFake();
            this.SecondNote.SetFake();
            this.ReportType.Set(2);
        }

        protected override void Initialize(UserReadContext user)
        {
        }

        /// <summary>
        /// Fills a note from the first present of user note, location note and raid location, in
        /// that order; with none of them it falls back to SetMorgana.
        /// </summary>
        private static void UpdateNote(NoteContext noteContext, AdvisersReportHelper.Notes notes)
        {
            if (notes.UserNote != null)
            {
                noteContext.Set(notes.UserNote);
            }
            else if (notes.LocationNote != null)
            {
                noteContext.Set(notes.LocationNote);
            }
            else if (notes.RaidLocation != null)
            {
                noteContext.Set(notes.RaidLocation);
            }
            else
            {
                noteContext.SetMorgana();
            }
        }

        private void SetBattleResult(UserReadContext user, Message message)
        {
            BattleResult br = message.Body.BattleResult;
            this.Trophies.Set(GetTrophiesContexts(user, br));
            // The side shown first is decided against the message's RefUserId, falling back to the
            // current user when the message has none.
            long userId = message.Header.RefUserId ?? AppModel.UserId;
            bool isIntelligence = br.AttackerTroopsOrder == TroopsOrderId.Intelligence;
            AdvisersReportHelper.Notes attackerNotes = AdvisersReportHelper.GetAttackerNotes(user, message);
            AdvisersReportHelper.Notes defenderNotes = AdvisersReportHelper.GetDefenderNotes(user, message);
            // The attacker goes first only when it is that user and its notes are not Morgana; in
            // every other case the defender is shown first, and the win flags are swapped to
            // match.
            if ((br.AttackerUserId == userId) && !attackerNotes.IsMorgana)
            {
                UpdateNote(this.FirstNote, attackerNotes);
                UpdateNote(this.SecondNote, defenderNotes);
                this.FirstWin.Set(br.AttackerWon);
                this.SecondWin.Set(!br.AttackerWon);
                // Own troops prefer the Friendly* figures here and fall back to the plain ones;
                // the defender branch below prefers the plain figures instead.
                this.FirstTroops.Set(user, br.FriendlyTroopsInitial ?? br.TroopsInitial, br.FriendlyTroopsLosses ?? br.TroopsLosses, isIntelligence, TroopsOwnerType.Own);
            }
            else
            {
                UpdateNote(this.FirstNote, defenderNotes);
                UpdateNote(this.SecondNote, attackerNotes);
                this.FirstWin.Set(!br.AttackerWon);
                this.SecondWin.Set(br.AttackerWon);
                this.FirstTroops.Set(user, br.TroopsInitial ?? br.FriendlyTroopsInitial, br.TroopsLosses ?? br.FriendlyTroopsLosses, isIntelligence, TroopsOwnerType.Own);
            }
            // The second column always shows the opponent figures as foreign troops, whichever
            // side went first.
            this.SecondTroops.Set(user, br.OpponentTroopsInitial, br.OpponentTroopsLosses, isIntelligence, TroopsOwnerType.Foreigh);
            switch (br.AttackerTroopsOrder)
            {
                case TroopsOrderId.Intelligence:
                {
                    // Intelligence reports use ReportType 1, and success is the attacker's win
                    // flag.
                    this.ReportType.Set(1);
                    this.IsIntelligentSuccess.Set(br.AttackerWon);
                    if (br.IntelligenceResult != null)
                    {
                        this.ShowIntelligentResources.Set(AdvisersReportHelper.IsUserSector(br));
                        this.IsIntelligentResourcesEmpty.Set(br.IntelligenceResult.Resources.IsEmpty());
                        this.IsIntelligentTroopEmpty.Set(br.IntelligenceResult.Troops == null);
                        this.IntelligentSectorResources.Set(br.IntelligenceResult.Resources, string.Empty, null, null);
                        this.IntelligentTroops.Set(user, br.IntelligenceResult.Troops, "forms-battleResultForm-noTroopsDetected");
                        // The intelligence block is visible when resources are to be shown, or the
                        // found resources are non-empty, or troops were detected; e.g. a non-user
                        // sector with empty resources and null troops stays hidden.
                        this.IsIntelligentResultVisible.Set(this.ShowIntelligentResources || !this.IsIntelligentResourcesEmpty || !this.IsIntelligentTroopEmpty);
                    }
                    else
                    {
                        // Without an intelligence result both lists count as empty and the block
                        // is hidden.
                        this.IsIntelligentResultVisible.Set(false);
                        this.ShowIntelligentResources.Set(false);
                        this.IsIntelligentResourcesEmpty.Set(true);
                        this.IsIntelligentTroopEmpty.Set(true);
                    }
                    break;
                }
                default:
                    this.IsIntelligentSuccess.Set(false);
                    this.IsIntelligentResultVisible.Set(false);
                    // All other orders use ReportType 0 and hide the intelligence block.
                    this.ReportType.Set(0);
                    break;
            }
            // Hospital use is allowed until the resurrection day limit after the message time,
            // e.g. a message at day 10 with a 3-day limit stays eligible while the normalized time
            // is at or before day 13, and only if the first side's troops have losses the hospital
            // accepts.
            DateTime checkDate = message.Body.Time.AddDays((double) StaticData.Current.ResurrectionData.TroopsResurrectionDaysLimit);
            this.CanUseHospital.Set(this.FirstTroops.HasLossesForHospital && (checkDate >= user.Normalization.Time));
            // Must run before ActionPanelActivity is set, because that line reads
            // NeedAdditionalTroops.
            this.UpdateAdditionalTroopsRequirement(br);
            this.ActionPanelActivity.Set(this.CanUseHospital.Value || this.NeedAdditionalTroops.Value);
            // Title and ResultType come from GetWonState on the whole message, not from the
            // First/Second win flags set above.
            MilitaryReportItemContext.Result result = AdvisersReportHelper.GetWonState(message) ? MilitaryReportItemContext.Result.Positive : MilitaryReportItemContext.Result.Negative;
            this.ResultType.Set((int) result);
            this.TitleText.Set(AdvisersReportHelper.GetBattleResultTypeTitle(result));
        }

        private void SetReinforcments(UserReadContext user, Message message)
        {
            long? userIdFrom = message.Body.UserIdFrom;
            // The quest step is attempted only when UserIdFrom is present and equals 0; a missing
            // value also reads as 0 through GetValueOrDefault, which is why the null test is
            // needed.
            if ((userIdFrom.GetValueOrDefault() == 0L) && (userIdFrom != null))
            {
                QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenAdviser, 1);
            }
            this.ReportType.Set(2);
            // Reinforcement messages carry no trophies, no intelligence block and no follow-up
            // actions, so each such flag is cleared.
            this.Trophies.Set(null);
            this.IsIntelligentSuccess.Set(false);
            this.IsIntelligentResultVisible.Set(false);
            this.ReinforsmentTroops.Set(user, message.Body.Troops);
            this.NeedAdditionalTroops.Set(false);
            this.CanUseHospital.Set(false);
            this.ActionPanelActivity.Set(false);
            this.ResultType.Set(0);
            this.TitleText.SetLocalizedValue("forms-battleResultForm-title");
        }

        /// <summary>
        /// Builds trophy rows in a fixed order: experience, antigen, robbed resources, raid
        /// resources, raid troops by type, quest bonus, PvP points, then the four rating kinds.
        /// Gains are listed only when positive, while rating points are listed whenever non-zero,
        /// so negative ratings appear too. Returns an empty list when nothing applies.
        /// </summary>
        internal static IEnumerable<TrophyItemContext> GetTrophiesContexts(UserReadContext user, BattleResult br)
        {
            List<TrophyItemContext> list = new List<TrophyItemContext>();
            if (br.NewExperience > 0L)
            {
                list.Add(new TrophyItemContext().Set(TrophyItemContext.TrophyTypes.Experience, (double) br.NewExperience, true));
            }
            if (br.AntigenGained.HasValue && (br.AntigenGained.Value > 0.0))
            {
                list.Add(new TrophyItemContext().Set(TrophyItemContext.TrophyTypes.Antigen, br.AntigenGained.Value, true));
            }
            if ((br.RobberyResult != null) && (br.RobberyResult.Status == RobberyStatus.Success))
            {
                // Robbed uranium, titanite and money are signed from the reading user's view: the
                // defender sees losses, e.g. 500 uranium taken shows as -500, while the robber
                // sees +500.
                int mult = (br.DefenderUserId == user.Id) ? -1 : 1;
                Resources resources = br.RobberyResult.Resources;
                if (resources.Uranium > 0.0)
                {
                    list.Add(new TrophyItemContext().Set(ResourceTypeId.Uranium, resources.Uranium * mult, 0, false, false, true));
                }
                if (resources.Titanite > 0.0)
                {
                    list.Add(new TrophyItemContext().Set(ResourceTypeId.Titanite, resources.Titanite * mult, 0, false, false, true));
                }
                if (resources.Money > 0.0)
                {
                    list.Add(new TrophyItemContext().Set(ResourceTypeId.Money, resources.Money * mult, 0, false, false, true));
                }
            }
            // Raid results are never negated, can include black crystals, and both their resources
            // and troops may be absent.
            if (br.RaidResult != null)
            {
                Resources resourcesTaken = br.RaidResult.ResourcesTaken;
                if (resourcesTaken != null)
                {
                    if (resourcesTaken.Uranium > 0.0)
                    {
                        list.Add(new TrophyItemContext().Set(ResourceTypeId.Uranium, resourcesTaken.Uranium, 0, false, false, true));
                    }
                    if (resourcesTaken.Titanite > 0.0)
                    {
                        list.Add(new TrophyItemContext().Set(ResourceTypeId.Titanite, resourcesTaken.Titanite, 0, false, false, true));
                    }
                    if (resourcesTaken.Money > 0.0)
                    {
                        list.Add(new TrophyItemContext().Set(ResourceTypeId.Money, resourcesTaken.Money, 0, false, false, true));
                    }
                    if (resourcesTaken.BlackCrystals > 0.0)
                    {
                        list.Add(new TrophyItemContext().Set(ResourceTypeId.BlackCrystals, resourcesTaken.BlackCrystals, 0, false, false, true));
                    }
                }
                Troops troops = br.RaidResult.Troops;
                if (troops != null)
                {
                    // One row per entry in CountByType, with the key cast to TroopsTypeId.
                    list.AddRange(troops.CountByType.Select(troop => new TrophyItemContext().Set((TroopsTypeId) troop.Key, troop.Value, true)));
                }
                long questBonus = br.RaidResult.QuestBonus;
                if (questBonus > 0L)
                {
                    list.Add(new TrophyItemContext().Set(user, TrophyItemContext.TrophyTypes.GlobalQuestBonus, questBonus, true));
                }
            }
            // PvP points are listed only while the user has a PvP global event.
            if ((br.PvPPoints > 0L) && (user.GlobalEvents.PvP != null))
            {
                list.Add(new TrophyItemContext().Set(user, TrophyItemContext.TrophyTypes.PvpPoints, (long) ((int) br.PvPPoints), true));
            }
            if (br.RatingPointsAttacker != 0L)
            {
                list.Add(new TrophyItemContext().Set(TrophyItemContext.RatingTypes.RatingPointsAttacker, (double) br.RatingPointsAttacker, true));
            }
            if (br.RatingPointsDefender != 0L)
            {
                list.Add(new TrophyItemContext().Set(TrophyItemContext.RatingTypes.RatingPointsDefender, (double) br.RatingPointsDefender, true));
            }
            if (br.RatingPointsRobber != 0L)
            {
                list.Add(new TrophyItemContext().Set(TrophyItemContext.RatingTypes.RatingPointsRobber, (double) br.RatingPointsRobber, true));
            }
            if (br.RatingPointsRaids != 0L)
            {
                list.Add(new TrophyItemContext().Set(TrophyItemContext.RatingTypes.RatingPointsRaids, (double) br.RatingPointsRaids, true));
            }
            return list;
        }

        /// <summary>
        /// Chooses the follow-up action for a battle; the branches are checked in order and the
        /// first match wins. When it sets false, AdditionalTroopsText keeps its previous value.
        /// </summary>
        private void UpdateAdditionalTroopsRequirement(BattleResult br)
        {
            // Any own intelligence order offers an action: attack after success, more troops after
            // failure.
            if ((br.AttackerUserId == AppModel.UserId) && (br.AttackerTroopsOrder == TroopsOrderId.Intelligence))
            {
                this.NeedAdditionalTroops.Set(true);
                string key = br.AttackerWon ? "forms-battleResultForm-attack" : "forms-battleResultForm-additionalTroops";
                this.AdditionalTroopsText.SetLocalizedValue(key);
            }
            else if (br.AttackerWon && ((br.DefenderUserId == AppModel.UserId) || (br.SectorUserId == AppModel.UserId)))
            {
                // When the current user lost as defender or sector owner, only a robbery offers
                // revenge; any other order offers nothing.
                if (br.AttackerTroopsOrder == TroopsOrderId.Robbery)
                {
                    this.NeedAdditionalTroops.Set(true);
                    this.AdditionalTroopsText.SetLocalizedValue("forms-battleResultForm-revenge");
                }
                else
                {
                    this.NeedAdditionalTroops.Set(false);
                }
            }
            else if ((br.AttackerUserId == AppModel.UserId) && (!br.AttackerWon && (br.SectorTypeId == MapObjectTypeId.RaidLocation)))
            {
                // A lost own attack on a raid location offers sending more troops.
                this.NeedAdditionalTroops.Set(true);
                this.AdditionalTroopsText.SetLocalizedValue("forms-battleResultForm-additionalTroops");
            }
            else if (((br.AttackerUserId == AppModel.UserId) && (!br.AttackerWon && (br.SectorTypeId == MapObjectTypeId.UserOrLocation))) && (br.SectorUserId < 0L))
            {
                // The same offer applies to a lost own attack on a location, which the negative
                // sector user id marks.
                this.NeedAdditionalTroops.Set(true);
                this.AdditionalTroopsText.SetLocalizedValue("forms-battleResultForm-additionalTroops");
            }
            else
            {
                this.NeedAdditionalTroops.Set(false);
            }
        }

        public class State
        {
            /// <summary>
            /// Id of the message to show; Refresh, ValidateOpend and AdditionalTroopsCallback each
            /// search the user's messages for it.
            /// </summary>
            public long MessageId;
        }

        /// <summary>
        /// Only ProcessAppRate reads this enum, casting the stored ResultType to it.
        /// </summary>
        private enum Types
        {
            BattleResult,
            Intelligence,
            Reinforcement
        }
    }
}
