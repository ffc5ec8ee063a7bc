/*
 * Drives a purchase confirmation popup whose state carries a price, extra resources, two
 * callbacks, an optional deadline and optional texts. Refresh rebuilds the view from the state and
 * a read user through three hooks that subclasses override: SetInfo, then GetPrice, then FillText.
 * The OK button marks the popup as answered, closes it and runs OnOkCallback and then
 * Callback(true). OnClosed reports Callback(false) only when no answer was recorded. Set clears
 * that mark for each new state.
 */
using System;
using Assets.Model.Gameplay;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Common;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.Dragon;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Base.Popups
{
    /// <summary>
    /// Base of the mini bank popups: a price (or what is missing of it), a description and a
    /// confirm button. OK runs the state's callbacks; closing without OK reports false to the bool
    /// callback. The texts given in the state win over the ones FillText works out.
    /// </summary>
    public abstract class MiniBankContext<TState> : CloseByTimerPopupContextRefreshable<TState>
        where TState : MiniBankContext<TState>.BaseState
    {
        public class BaseState : IDeadlineState
        {
            public readonly Resources Price;
            public readonly AdditionalResources AdditionalRes;
            public readonly Action OnOkCallback;
            public readonly Action<bool> Callback;
            public readonly string DescriptionText;
            public readonly string ButtonText;

            public DateTime? Deadline { get; set; }

            /// <summary>
            /// A null descriptionText or buttonText, which is the default for the button, makes
            /// Refresh fall back to the texts FillText returns.
            /// </summary>
            public BaseState(Resources price, AdditionalResources additionalRes, Action onOkCallback, Action<bool> callback,
                DateTime? deadline, string descriptionText, string buttonText = null)
            {
                Price = price;
                AdditionalRes = additionalRes;
                OnOkCallback = onOkCallback;
                Callback = callback;
                Deadline = deadline;
                DescriptionText = descriptionText;
                ButtonText = buttonText;
            }
        }

        /// <summary>
        /// Adds the optional additional resources to the plain price, so the view can show both.
        /// </summary>
        public class MiniBankResourcesContext : ResourcesContext
        {
            public readonly Property<AdditionalResources> Additional = new Property<AdditionalResources>();

            public void Set(UserReadContext user, Resources resources, AdditionalResources additionalRes = null)
            {
                Set(resources, string.Empty, null, user);
                Additional.Set(additionalRes);
            }
        }

        public readonly MiniBankResourcesContext Resources = new MiniBankResourcesContext();
        public readonly DragonResourcesContext DragonResources = new DragonResourcesContext();
        public readonly StringProperty DescriptionText = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();

        /// <summary>
        /// Becomes true when OK is clicked, so OnClosed does not also report false. OnClosed sets
        /// it as well, so it reports false at most once.
        /// </summary>
        private bool _answered;

        protected override void Set()
        {
            // Each new state starts unanswered, so a reused context can report a refusal again.
            _answered = false;
        }

        protected override void Refresh(UserReadContext user)
        {
            // Refresh may run before any state is set; nothing is shown then.
            if (CurrentState == null)
                return;

            // SetInfo runs first, so subclass data it sets up is ready for GetPrice and FillText.
            SetInfo(user);
            Resources.Set(user, GetPrice(user, CurrentState.Price), CurrentState.AdditionalRes);

            string descriptionText;
            string buttonText;
            FillText(user, out descriptionText, out buttonText);
            // Example: a state with DescriptionText null and ButtonText "Buy" shows the general
            // localized description and "Buy".
            DescriptionText.Set(CurrentState.DescriptionText ?? descriptionText);
            ButtonText.Set(CurrentState.ButtonText ?? buttonText);
        }

        protected virtual void SetInfo(UserReadContext user)
        {
        }

        /// <summary>
        /// Hook for subclasses that adjust the price, for instance to what is still missing; the
        /// base returns the state's price unchanged.
        /// </summary>
        protected virtual Resources GetPrice(UserReadContext user, Resources price)
        {
            return price;
        }

        protected virtual void FillText(UserReadContext user, out string descriptionText, out string buttonText)
        {
            descriptionText = Localizer.Instance.Localize("popup-purchaseConformation-generalDescription");
            buttonText = Localizer.Instance.Localize("popups-purchaseConformationPopup-button-confirm");
        }

        public virtual void OnOkClick()
        {
            // Set before closing, so OnClosed skips the false report whenever it runs.
            _answered = true;
            ClosePopup();
            if (CurrentState == null)
                return;

            // OnOkCallback runs before Callback(true); either may be null. A null state still
            // closes the popup but runs neither.
            if (CurrentState.OnOkCallback != null)
                CurrentState.OnOkCallback();
            if (CurrentState.Callback != null)
                CurrentState.Callback(true);
        }

        public void OnClose()
        {
            ClosePopup();
        }

        public override void OnClosed()
        {
            base.OnClosed();
            // Covers closing by the close button or by any other path without OK.
            if (_answered || CurrentState == null || CurrentState.Callback == null)
                return;

            _answered = true;
            CurrentState.Callback(false);
        }
    }
}
