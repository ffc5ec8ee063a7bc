/*
 * Passes move requests raised by the sector's context to the sector view, which then starts moving
 * to the requested slot. Awake requires SectorView and subscribes, OnEnable subscribes again and
 * OnDisable unsubscribes. The _subscribed flag keeps the handler from being added twice when Awake
 * and OnEnable run in turn. While the context is null, no subscription is made until a later
 * enable.
 */
using System;
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Views.Stormfall.MainScene.Sector;
using UnityEngine;
using Assets.Views.Controls.MainScene.Sector;

namespace Assets.Views.Stormfall.Controls.Wizard.Clients
{
    public class SFSectorMoveSimpleClient : MonoBehaviour
    {
        public SectorView SectorView;

        private bool _contextSet;
        private bool _subscribed;

        protected void Awake()
        {
            if (SectorView == null)
            {
                throw new InvalidOperationException(
                    "WizardStepSectorMoveClient. SectorView required!");
            }

            Subscribe();
        }

        protected void OnEnable()
        {
            Subscribe();
        }

        protected void OnDisable()
        {
            Unsubscribe();
        }

        private void Subscribe()
        {
            // Without a context there is nothing to listen to, so the subscription waits for a
            // later call.
            if (SectorView.Context == null)
            {
                return;
            }

            if (!_contextSet)
            {
                _contextSet = true;
            }

            if (!_subscribed)
            {
                _subscribed = true;
                SectorView.Context.OnMoveToPosition += HandleMovingFromContext;
            }
        }

        private void Unsubscribe()
        {
            // The flag is cleared even when the context is null, so the next Subscribe can add the
            // handler again.
            _subscribed = false;
            if (SectorView.Context == null)
            {
                return;
            }
            SectorView.Context.OnMoveToPosition -= HandleMovingFromContext;
        }

        private void HandleMovingFromContext(SectorSlotPos slotPos, int slotId)
        {
            SectorView.InitMovingToTarget(slotPos, slotId);
        }
    }
}
