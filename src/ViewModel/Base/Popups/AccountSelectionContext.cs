/*
 * Builds an account-choice popup from the question in its state, with one OptionContext for each
 * answer option. Each option starts with its text and account flags. LoadNotes then asks the
 * server for the user notes of the account options and fills their cards when the reply arrives. A
 * tap on an option closes the popup and reports the option together with the inverted incognito
 * switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.SocialInteraction.Facebook.Commands;
using Assets.Model.Gameplay.Login;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Base.Popups
{
    /// <summary>
    /// Asks which of two accounts to keep when a social network id is already bound to another
    /// user: an option is either an account (shown with its user note) or a plain text such as
    /// cancel. The chosen option goes back with whether the profile may be shown, which is the
    /// opposite of the incognito switch.
    /// </summary>
    public class AccountSelectionContext : PopupContext<AccountSelectionContext.State>
    {
        public class State
        {
            /// <summary>
            /// Given to every note the notes command returns; the question's own
            /// AskQuestionSelectAccount.ClusterId is not read here.
            /// </summary>
            public int ClusterId;
            public AskQuestionParams QuestionParams;
            /// <summary>
            /// Receives the chosen option and true when the incognito switch is off.
            /// </summary>
            public Action<QuestionOption, bool> OnOptionSelected;
            public bool ShowIncognitoMode;
            public bool IncognitoModeEnabled;
        }

        public class OptionContext : SimpleContext
        {
            public readonly UserNoteContext UserNote = new UserNoteContext();
            public readonly StringProperty Text = new StringProperty();
            public readonly BoolProperty IsAccount = new BoolProperty();
            public readonly BoolProperty GlobalAccount = new BoolProperty();
            public readonly BoolProperty FacebookAccount = new BoolProperty();
            public readonly BoolProperty ViberAccount = new BoolProperty();

            /// <summary>
            /// Both are set only by CreateOption; OnSelect points back to the popup's
            /// OnOptionSelect.
            /// </summary>
            internal QuestionOption Option;
            internal Action<OptionContext> OnSelect;

            public void Select()
            {
                if (OnSelect != null)
                    OnSelect(this);
            }
        }

        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly BoolProperty ShowIncognitoMode = new BoolProperty();
        public readonly BoolProperty IncognitoMode = new BoolProperty();
        public readonly ContextList<OptionContext> Options = new ContextList<OptionContext>();

        protected override void Set()
        {
            var question = CurrentState.QuestionParams;
            // A missing question or header gives an empty title and description rather than null.
            var selectAccount = question != null ? question.SelectAccountData : null;
            Title.Set(selectAccount != null ? selectAccount.Title : string.Empty);
            Description.Set(selectAccount != null ? selectAccount.Description : string.Empty);
            ShowIncognitoMode.Set(CurrentState.ShowIncognitoMode);
            IncognitoMode.Set(CurrentState.IncognitoModeEnabled);

            // Null options give an empty list, and LoadNotes then finds no accounts and returns
            // before sending any command.
            var options = question != null && question.Options != null ? question.Options : new List<QuestionOption>();
            Options.Set(options.Select(CreateOption).ToList());
            LoadNotes();
        }

        private OptionContext CreateOption(QuestionOption option)
        {
            var context = new OptionContext { Option = option, OnSelect = OnOptionSelect };
            var account = option.SelectAccountData;
            context.IsAccount.Set(account != null);
            context.Text.Set(option.TextData != null ? option.TextData.Text : string.Empty);
            // Plain text options keep all three account flags false.
            if (account != null)
            {
                context.GlobalAccount.Set(account.GlobalAccount);
                context.FacebookAccount.Set(account.FacebookAccount);
                context.ViberAccount.Set(account.ViberAccount);
            }

            return context;
        }

        /// <summary>
        /// The account cards stay empty until the notes come back; a failed command leaves them so.
        /// </summary>
        private void LoadNotes()
        {
            var accounts = Options.Where(o => o.Option.SelectAccountData != null).ToList();
            if (accounts.Count == 0)
                return;

            // Built in the same order as accounts, so index i pairs a social id with its card in
            // the callback.
            var socialIds = accounts.Select(o => AuthManager.CreateSocialId(o.Option.SelectAccountData.UserId)).ToList();
            // Copied to a local, so the callback uses the cluster id this Set saw.
            var clusterId = CurrentState.ClusterId;
            new UserGetNotesCmd(socialIds, true)
                .IfOk(iCmd =>
                {
                    var notesDto = ((UserGetNotesCmd)iCmd).Response.Dto;
                    if (notesDto == null || notesDto.Notes == null)
                        return;

                    for (var i = 0; i < accounts.Count; i++)
                    {
                        var socialId = socialIds[i];
                        // Notes are matched by social id, not by position, so a reply with missing
                        // or reordered notes still fills the right cards. Cards without a match
                        // stay empty.
                        var note = notesDto.Notes.Find(n => n.SocialId == socialId);
                        if (note != null)
                            accounts[i].UserNote.SetStatic(note, clusterId);
                    }
                })
                .Execute();
        }

        private void OnOptionSelect(OptionContext option)
        {
            // The callback runs after the popup is closed. With incognito on, it receives false.
            ClosePopup();
            if (CurrentState.OnOptionSelected != null)
                CurrentState.OnOptionSelected(option.Option, !IncognitoMode.Value);
        }

        public void SwitchIncognitoMode()
        {
            // Only flips the bound value; nothing is sent until an option is selected.
            IncognitoMode.Set(!IncognitoMode.Value);
        }
    }
}
