/*
 * Shows a login question with up to three answer buttons. Set copies the question text and the
 * first three options' texts onto the message and button properties. Each button click passes its
 * option to State.OnOptionSelected and closes the alert. Options are looked up by index on every
 * call, so a button with no matching option gets empty text, and clicking it only closes the
 * alert.
 */
using System;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Gameplay.Login;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Popups
{
    public class AuthQuestionContext : AlertBaseContext<AuthQuestionContext.State>
    {
        public AuthQuestionContext()
        {
        }

        protected override void Set()
        {
            // With no state or parameters, the message and buttons keep whatever values they held
            // before.
            if (CurrentState == null || CurrentState.QuestionParams == null)
            {
                return;
            }

            if (CurrentState.QuestionParams.TextData != null && CurrentState.QuestionParams.TextData.Text != null)
	        {
                Message.Set(CurrentState.QuestionParams.TextData.Text);
	        }

            UpdateButtonText(FirstButtonText, GetOptionByIndex(0));
            UpdateButtonText(SecondButtonText, GetOptionByIndex(1));
            UpdateButtonText(ThirdButtonText, GetOptionByIndex(2));
        }

        public override void FirstButtonClickCallback()
        {
            // The callback runs before the alert closes.
            SelectOption(GetOptionByIndex(0));
            ClosePopup();
        }

        public override void SecondButtonClickCallback()
        {
            SelectOption(GetOptionByIndex(1));
            ClosePopup();
        }

        public override void ThirdButtonClickCallback()
        {
            SelectOption(GetOptionByIndex(2));
            ClosePopup();
        }

        public override void CancelAlert()
        {
            // Non-cancellable alerts ignore cancel, so the player must pick a button; cancelling
            // calls no option callback.
            if (!IsCancellable)
            {
                return;
            }

            ClosePopup();
        }

        private QuestionOption GetOptionByIndex(int index)
        {
            // Returns null for missing state, parameters or options, or for an index outside
            // 0..Count-1, such as index 2 with two options.
            if (CurrentState == null || CurrentState.QuestionParams == null || CurrentState.QuestionParams.Options == null)
            {
                return null;
            }

            var options = CurrentState.QuestionParams.Options;
            if (index >= 0 && index < options.Count)
            {
                return options[index];
            }

            return null;
        }

        public void SelectOption(QuestionOption option)
        {
            if (option == null)
            {
                return;
            }

            if (CurrentState != null && CurrentState.OnOptionSelected != null)
            {
                CurrentState.OnOptionSelected(option);
            }
        }

        private static void UpdateButtonText(StringProperty buttonText, QuestionOption option)
        {
            if (buttonText == null)
            {
                return;
            }

            if (option != null && option.TextData != null && option.TextData.Text != null)
            {
                buttonText.Set(option.TextData.Text);
            }
            else
            {
                // Sets empty text rather than leaving the previous value in place.
                buttonText.Set(string.Empty);
            }
        }

        public class State
        {
            public AskQuestionParams QuestionParams;
            public Action<QuestionOption> OnOptionSelected;
        }
    }
}
