/*
 * Points at the raid on the global map at the map's current position while a wizard runs.
 * RunImplementation starts GetTargetWithDelay, which polls the raid views for that raid, turns its
 * pointer on and watches its destroyed flag. The pointer is turned off and the handler removed
 * when the raid is destroyed or the component is disabled. The step callback is never invoked
 * here.
 */
using System.Collections;
using Assets.Views.Base.Controls.Wizard.Clients;
using Assets.Views.Base.Common.Misc;
using Assets.Views.NGUI.Controls.MainScene.Map;

using UnityEngine;

using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Controls.MainScene.Map.Raids;

namespace Assets.Views.Base.Controls.Wizard.Helpers
{
    public class WizardLocationsHelper : WizardStepClient
    {
        #region Fields private

        public GlobalMapView MapView;

        private GlobalMapRaidLocationView _target;
        
        #endregion

        #region Methods

        protected void Awake()
        {
            // Both checks run in Awake so the later lookups can dereference MapView.Raids freely.
            if (MapView == null) throw new System.Exception("WizardLocationsHelper.MapView required!");
            if (MapView.Raids == null) throw new System.Exception("WizardLocationsHelper.GlobalMapRaidLocationsController required!");
        }

        protected override void OnDisabled()
        {
            // Nothing to undo when no raid was found.
            if (_target == null || _target.Context == null) return;
            _target.Context.IsDestroyed.OnChange -= SwitchAfterDestroing;
            _target.Context.TogglePointer(false);
        }
         

        protected override void RunImplementation(System.Action callback)
        {
            StartCoroutine(GetTargetWithDelay());
        }

        private IEnumerator GetTargetWithDelay()
        {
            if (!SingletonBehavior<WizardManager>.Instance.HasActiveWizard) yield break;

            var waitingLimit = 0;
            // Up to 10 lookups, each failure followed by a 0.5 second wait, so at most 5 seconds
            // of waiting before giving up.
            while (++waitingLimit <= 10)
            {
                _target = MapView.Raids.FindView(l => l.Position.Value.Equals(MapView.Context.CurrentPosition.Value));
                    
                if (_target == null) yield return new WaitForSeconds(0.5f);
                else break;
            }
            
            if (_target == null) yield break;
            _target.Context.TogglePointer(true);
            _target.Context.IsDestroyed.OnChange += SwitchAfterDestroing;
        }

        private void SwitchAfterDestroing()
        {
            // The flag handler fires on any change but acts only once the raid is destroyed.
            if (_target == null || !_target.Context.IsDestroyed.Value) return;
            _target.Context.TogglePointer(false);
            _target.Context.IsDestroyed.OnChange -= SwitchAfterDestroing;
        }

        #endregion
    }
}
