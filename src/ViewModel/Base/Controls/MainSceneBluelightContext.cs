/*
 * Opens the Bluelight popup when a Bluelight state has obtained bonuses, one popup at a time.
 * _readyToShowNext gates opening: it starts true only if the main scene's auto-first-opening
 * conditions are already satisfied; otherwise AfterAutoFirstOpening sets it once they are. The
 * context subscribes to black market, effect and Bluelight changes. Refresh remembers the rewarded
 * state and enables normalized updates, which RefreshOnNormalized stops once that state ends or
 * closes.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Bluelight.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using UnityEngine;

namespace Assets.ViewModel.Base.Controls
{
    public class MainSceneBluelightContext : RefreshableContext
    {
        /// <summary>
        /// True when a popup may be opened. It is cleared before opening, so repeated refreshes do
        /// not open a second popup, and it is set again after a declined popup or a finished forms
        /// chain.
        /// </summary>
        private bool _readyToShowNext;
        private UserRef<BluelightState> _bluelightStateRef;

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
            Subscriber.Enable(user.Effect.OnEffectsChanged);
            Subscriber.Enable(user.Bluelight.OnChanged);
        }

        protected override void Initialize(UserReadContext user)
        {
            var property = AppViewModel.MainScene.Context.AutoFirstOpening.ConditionsSatisfied;
            _readyToShowNext = property;
            if (_readyToShowNext)
                return;

            property.OnChange += AfterAutoFirstOpening;
        }

        protected override void Refresh(UserReadContext user)
        {
            var bluelightStateWithNewBonus = GetBluelightStateWithReward(user);
            if (bluelightStateWithNewBonus == null)
                return;

            Subscriber.EnableOnNormalized(user);
            _bluelightStateRef = UserRef.Make(user, bluelightStateWithNewBonus);
            if (!_readyToShowNext)
                return;

            _readyToShowNext = false;

            AppViewModel.Popups.Open(PopupType.BlueLightPopup, new BlueLightPopupContext.State
                {
                    CloseCallback = result =>
                    {
                        // A false result re-arms the flag and marks the context dirty, so the
                        // popup can open again on the next refresh. A true result instead waits
                        // for the forms chain to close.
                        if (!result)
                        {
                            _readyToShowNext = true;
                            MarkAsDirty();
                        }
                        else
                        {
                            AppViewModel.Forms.FormsChainOpened.OnChange += ResetBluelightInternalState;
                        }
                    },
                });
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (_bluelightStateRef.IsNull)
                return;

            var bluelightState = _bluelightStateRef.Get(user);
            // The state counts as finished when its end time is at or before the normalized time.
            var bluelightFinished = (bluelightState.EndTime - user.Normalization.Time).TotalSeconds <= 0;
            if (bluelightFinished || bluelightState.StateId == BluelightStateId.Closed)
            {
                _bluelightStateRef.Reset();
                Subscriber.DisableOnNormalized();
            }
        }

        private BluelightState GetBluelightStateWithReward(UserReadContext user)
        {
            return user.Bluelight.States.FirstOrDefault(s => s.ObtainedBonusIds != null && s.ObtainedBonusIds.Count > 0);
        }

        private void ResetBluelightInternalState()
        {
            // The handler ignores changes while a forms chain is still open, and unsubscribes
            // itself only after the chain has closed.
            if (AppViewModel.Forms.FormsChainOpened.Value)
                return;

            _readyToShowNext = true;
            AppViewModel.Forms.FormsChainOpened.OnChange -= ResetBluelightInternalState;
            MarkAsDirty();
        }

        private void AfterAutoFirstOpening()
        {
            var property = AppViewModel.MainScene.Context.AutoFirstOpening.ConditionsSatisfied;
            // Waits for the conditions to turn true; the handler stays attached through changes to
            // false.
            if (!property)
                return;

            _readyToShowNext = property;
            property.OnChange -= AfterAutoFirstOpening;
        }
    }
}
