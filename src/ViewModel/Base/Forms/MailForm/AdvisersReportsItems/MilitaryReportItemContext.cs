/*
 * Builds the view state for one military mail report and drives navigation from it. Set first
 * fills the shared fields through the base class, then classifies the message into an action type
 * and a positive or negative result, picks an avatar from the first available note and fills the
 * loss figures from the military details. SetNavigation is used when the item sits inside the
 * battle result form: it forces edit mode, remembers that context and stores the neighbouring
 * report ids that the next and previous handlers read. ShowDetails and those handlers first try to
 * play the battle through TryOpenBattle, and otherwise open the result form or raise
 * NavigationButtonClick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Common.AbTests;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Controls.MainScene;
using Assets.ViewModel.Base.Controls.MainScene.AutoOpenQueries;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.Model.Common.Misc;
using Assets.ViewModel.Forms.MailForm;

namespace Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems
{
    public class MilitaryReportItemContext : BaseReportContext, ISettableContext2<BaseReportContext.Parameters>
    {
        #region Const

        public enum ActionType
        {
            Robbery = 0,
            Intelligence = 1,
            Reinforcement = 2,
            Occupation = 3,
        }

        public enum Result
        {
            Positive = 0,
            Negative = 1
        }

        public enum States
        {
            Win = 0,
            Lose = 1,
            Reinforcement = 2
        }

        #endregion

        #region Properties

        public readonly IntProperty ResultType = new IntProperty();

		/// <summary>
		/// Fills the item with random values and no message: a random read flag, the current time,
		/// a fixed text, and random ReportType and ResultType drawn over the enum member counts, so
		/// 0 to 3 and 0 to 1.
		/// </summary>
		public void SetFake()
		{
			IsRead.Set(UnityEngine.Random.value > 0.5f);
			IsInEditMode.Set(false);
			DateTime.Set(System.DateTime.Now.ToString(Localizer.Instance.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + Localizer.Instance.CurrentCulture.DateTimeFormat.ShortTimePattern));
			Message.Set("КОРОЛЬ АРТУР, НА НАС НАПАЛИ!");
			ReportType.Set(UnityEngine.Random.Range(0, Enum.GetNames(typeof(ActionType)).Length));
			ResultType.Set(UnityEngine.Random.Range(0, Enum.GetNames(typeof(Result)).Length));
		}

        public readonly AvatarExtendedContext Avatar = new AvatarExtendedContext();
        /// <summary>
        /// Are "previous report" button should be shown
        /// </summary>
        public readonly BoolProperty ShowPreviousReport = new BoolProperty();
        /// <summary>
        /// Are "next report" button should be  shown
        /// </summary>
        public readonly BoolProperty ShowNextReport = new BoolProperty();
        /// <summary>
        /// True when at least one neighbour report exists; it is only set in SetNavigation.
        /// </summary>
        public readonly BoolProperty ShowLabel = new BoolProperty();
        /// <summary>
        /// Don't show result details, which show who win and who loose
        /// </summary>
        public readonly BoolProperty ShowResultDetails = new BoolProperty(true);
        public readonly BoolProperty FirstReinforcement = new BoolProperty();
        public readonly BoolProperty FirstAttack = new BoolProperty();
        /// <summary>
        /// Result type <see cref="States"/>
        /// </summary>
        public readonly IntProperty State = new IntProperty();
        /// <summary>
        /// Description of the state (lossed)
        /// </summary>
        public readonly StringProperty Description = new StringProperty(string.Empty);
        public readonly StringProperty LeftValue = new StringProperty(string.Empty);
        public readonly StringProperty RightValue = new StringProperty(string.Empty);
        /// <summary>
        /// Only updated when the message carries battle result data, so for other messages it keeps
        /// whatever an earlier Set left.
        /// </summary>
        public readonly BoolProperty BattleCaBeShow = new BoolProperty();

        /// <summary>
        /// Next and privews reports
        /// </summary>
        private readonly List<long> _nearestReports = new List<long>();
        /// <summary>
        /// Raised with the id of a report to move to when its battle is not played instead; the
        /// next and previous handlers do nothing while no handler is attached.
        /// </summary>
        public event Action<long> NavigationButtonClick;

        /// <summary>
        /// If report is opend from battle form, need to show it
        /// </summary>
        private bool _isBattleResultForm;

        #endregion

        #region Interface methods

        /// <summary>
        /// Message types other than reinforcement arrival, troops sent back and battle result do
        /// not touch ReportType or ResultType here, so those keep their earlier values.
        /// </summary>
        public void Set(UserReadContext user, Parameters value)
        {
            Set(value);
            if (value == null) return;

            switch (value.Message.Body.TypeId)
            {
                case MessageTypeId.ReinforcmentArrived:
                case MessageTypeId.TroopsSentBack:
                    FirstReinforcement.Set(false);
                    ReportType.Set((int)ActionType.Reinforcement);
                    ResultType.Set((int)Result.Positive);
                    break;
                case MessageTypeId.BattleResult:
                    // The result is Positive when the helper reports the battle as won, otherwise
                    // Negative.
                    ResultType.Set(AdvisersReportHelper.GetWonState(value.Message) ? (int)Result.Positive : (int)Result.Negative);
                    SetReportType(value.Message.Body.BattleResult.AttackerTroopsOrder);
                    // FirstAttack holds whether the attacker id equals the current user id
                    // multiplied by -1.
                    FirstAttack.Set(value.Message.Body.BattleResult.AttackerUserId == AppModel.UserId*-1);
                    break;
            }

            var notes = AdvisersReportHelper.GetNotes(value.Message);
            // The avatar comes from the first note present, in the order user, location, raid
            // location, then the Morgana flag; with none of them the avatar is left as it was.
            if (notes.UserNote != null) Avatar.Set(notes.UserNote);
            else if (notes.LocationNote != null) Avatar.Set(notes.LocationNote);
            else if (notes.RaidLocation != null) Avatar.Set(notes.RaidLocation);
            else if (notes.IsMorgana) Avatar.SetMorgana();

            var details = AdvisersReportHelper.GetMilitaryDetails(user, value.Message);
            // For reinforcement details the description is cleared; every other state shows the
            // localized losses label.
            Description.Set(details.State != States.Reinforcement ? Localizer.Instance.Localize("mailForm-militaryReportItem-losses") : string.Empty);
            LeftValue.Set(details.LeftValue);
            RightValue.Set(details.RightValue);
            State.Set((int)details.State);

            //If battle report, show show battle show only if report has battle data
            if (value.Message.Body.BattleResult == null) return;
            // Reached only when the message has battle data.
            BattleCaBeShow.Set(BattleResultHelper.BattleCanBeShown(value.Message.Body.BattleResult));
        }

        /// <summary>
        /// Orders that are not listed leave ReportType unchanged.
        /// </summary>
        private void SetReportType(TroopsOrderId order)
        {
            switch (order)
            {
                case TroopsOrderId.Reinforcement:
                    ReportType.Set((int)ActionType.Reinforcement);
                    break;
                case TroopsOrderId.Occupation:
                    ReportType.Set((int)ActionType.Occupation);
                    break;
                case TroopsOrderId.Robbery:
                    ReportType.Set((int)ActionType.Robbery);
                    break;
                case TroopsOrderId.Intelligence:
                    ReportType.Set((int)ActionType.Intelligence);
                    break;
            }
        }

        #endregion

        #region InitNextPrevoiusButtons

        /// <summary>
        /// Slot 0 holds the id after the current one in the report list and backs
        /// ShowPreviousReport, slot 1 holds the id before it and backs ShowNextReport, and -1 marks
        /// no neighbour. With ids [10, 20, 30] and current 20 the slots are [30, 10]; with current
        /// 30 they are [-1, 20]. If the id is missing, IndexOf gives -1, so slot 0 takes the first
        /// id (or -1 for an empty list) and slot 1 is -1.
        /// </summary>
        public virtual void SetNavigation(UserReadContext user)
        {
            ShowResultDetails.Set(false); //don't show details (Loses) for last. it's not to necessary, and because battle form too small
            // Setting _isBattleResultForm makes Delete reopen the mail form afterwards.
            IsInEditMode.Set(true);
            _isBattleResultForm = true;

            // Clearing keeps the two neighbours at indexes 0 and 1 when this runs again.
            _nearestReports.Clear();
            var reports = MailHelper.GetMilitaryReports(user, MilitaryMailContext.MilitaryType, null);
            var idsList = reports.Select(report => report.Message.Header.Id).ToList();
            var curIndex = idsList.IndexOf(MessageId.Value);

            _nearestReports.Add(curIndex >= idsList.Count - 1 ? -1 : idsList[curIndex + 1]);
            _nearestReports.Add(curIndex <= 0 ? -1 : idsList[curIndex - 1]);
            ShowPreviousReport.Set(_nearestReports[0] != -1);
            ShowNextReport.Set(_nearestReports[1] != -1);
            ShowLabel.Set(ShowPreviousReport.Value || ShowNextReport.Value);
        }

        #endregion

        #region UI handlers

        /// <summary>
        /// TryOpenBattle runs before base.ShowDetails marks the report read, because it only plays
        /// battles whose header is still unread.
        /// </summary>
        public override void ShowDetails()
        {
            if (!TryOpenBattle(MessageId)) AppViewModel.Forms.Open(FormType.BattleResultForm, new BattleResultContext.State { MessageId = MessageId });
            base.ShowDetails();
        }

        /// <summary>
        /// Returns true only when the user is in the always-animate test group, the user's level
        /// does not exceed AutoPlayBattleReportLevel when one is set, and the message exists, has
        /// showable battle data and is unread. With a limit of 10, level 11 returns false and level
        /// 10 goes on. With showAlert it returns true as soon as the question is shown; Yes plays
        /// the battle and No raises NavigationButtonClick.
        /// </summary>
        private bool TryOpenBattle(long messageId, bool showAlert = false)
        {
            if (AppModel.AbTest.IsUserInGroup(AbTestGroupId.ShowAnimatedBattleAlways))
            {
                Message message;
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    if (AppModel.Settings.Features.AutoPlayBattleReportLevel != null
                        && user.Experience.Level > AppModel.Settings.Features.AutoPlayBattleReportLevel.Value)
                    {
                        return false;
                    }
                    // The lookup happens inside the using block, so the user context is disposed
                    // before any dialog or battle opens.
                    message = user.Messages.Repository.GetMessage((int)messageId);
                }

                if (message != null && message.HasBattleResultData && BattleResultHelper.BattleCanBeShown(message.Body.BattleResult) && !message.Header.IsRead)
                {
                    if (showAlert)
                    {
                        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("alert-battle-openBatlte"), DialogResult.Yes | DialogResult.No, true, result =>
                        {
                            switch (result)
                            {
                                case DialogResult.Yes:
                                    // Pointing MessageId at the chosen report makes
                                    // OnCloseAnimation queue the result form for that report.
                                    MessageId.Set(messageId);
                                    AppViewModel.MainScene.OpenBattle(messageId, OnCloseAnimation);
                                    break;
                                case DialogResult.No:
                                    NavigationButtonClick(messageId);
                                    break;
                            }
                        });
                    }
                    else
                    {
                        AppViewModel.MainScene.OpenBattle(messageId, OnCloseAnimation);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Play battle in type-mode
        /// </summary>
        public void OnShowBattle()
        {
            // Marks the report read first, and the mail form is queued to reopen on the military
            // tab once the animation closes.
            MarkAsRead();
            AppViewModel.MainScene.OpenBattle(MessageId.Value, OnCloseButtleAnimation);
        }

        private void OnCloseAnimation()
        {
            // MessageId is read when the animation closes, so a change made from the dialog is
            // reflected.
            AutoFirstOpenContext.QueryQueue.Enqueue(new AutoOpenFormQuery(FormType.BattleResultForm, 0, new BattleResultContext.State { MessageId = MessageId }));
        }

        private void OnCloseButtleAnimation()
        {
            AutoFirstOpenContext.QueryQueue.Enqueue(new AutoOpenFormQuery(FormType.MailForm, 0, new MailContext.State { Tab = MailContext.Tabs.MilitaryReports }));
        }

        /// <summary>
        /// From battle form - !go to another mail list
        /// </summary>
        public override void Delete()
        {
            // In the battle result form, a mail form directly behind is dropped, a fresh mail form
            // opens on the military tab, and the form that was open before it is removed, so going
            // back does not return to the deleted report.
            base.Delete();
            if (_isBattleResultForm)
            {
                if (AppViewModel.Forms.PreviousForm != null && AppViewModel.Forms.PreviousForm.Type == FormType.MailForm)
                    AppViewModel.Forms.RemovePrevious();
                AppViewModel.Forms.Open(FormType.MailForm, new MailContext.State { Tab = MailContext.Tabs.MilitaryReports });
                AppViewModel.Forms.RemovePrevious();
            }
        }

        public void ShowNextReportClick()
        {
            // No neighbour or no subscriber means nothing happens; otherwise the neighbour's
            // battle is offered with a confirmation, and NavigationButtonClick is raised when it
            // cannot be played.
            if (_nearestReports[1] == -1 || NavigationButtonClick == null) return;
            if (!TryOpenBattle(_nearestReports[1], true)) NavigationButtonClick(_nearestReports[1]);
        }

        public void ShowPreviousReportClick()
        {
            // Same flow as ShowNextReportClick, using slot 0.
            if (_nearestReports[0] == -1 || NavigationButtonClick == null) return;
            if (!TryOpenBattle(_nearestReports[0], true)) NavigationButtonClick(_nearestReports[0]);
        }
        
        #endregion

    }
}
