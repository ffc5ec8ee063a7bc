/*
 * Closes the wizard popup once the user has dragged far enough vertically. Vertical offsets from
 * ScrollView or the draggable camera are added up while the component is enabled. When the total
 * exceeds Threshold during an active wizard step in RunOnSteps, the popup closes and the total
 * resets.
 */
using System;
using Assets.Views.NGUI.Extensions.UI;
using UnityEngine;
using Assets.Views.Base.Common.Misc;
using System.Collections.Generic;
using Assets.Views.Controls;

namespace Assets.Views.Base.Controls.Wizard.Helpers
{
    public class WizardScrollHelper : MonoBehaviour
    {
        public ScrollView ScrollView;
        public DraggableCamera Camera;
        public float Threshold = 100;
        /// <summary>
        /// Keeps growing while no wizard or listed step is active and resets only on close, so
        /// earlier drags count toward a later close.
        /// </summary>
        private float _totalOffset;

        [WizardEnumsHelpers.WizardStepIdAsInt]
        public List<int> RunOnSteps;

        #region Methods

        protected void Awake()
        {
            // At least one event source must be set.
            if (ScrollView == null && Camera == null) throw new Exception("WizardScrollHelper. Missing event source.");
        }

        protected void OnEnable()
        {
            if (ScrollView != null)
            {
                ScrollView.OnRelativeMove += HadleDrag;
            }
            if (Camera != null)
            {
                Camera.OnDrag += HadleDrag;
            }
        }

        protected void OnDisable()
        {
            if (ScrollView != null)
            {
                ScrollView.OnRelativeMove -= HadleDrag;
            }
            if (Camera != null)
            {
                Camera.OnDrag -= HadleDrag;
            }
        }

        private void HadleDrag(Vector3 offset)
        {
            // Only the vertical distance counts; with Threshold 100, drags of 60 and 50 give 110
            // and close the popup.
            _totalOffset += Math.Abs(offset.y);

            if (!SingletonBehavior<WizardManager>.Instance.HasActiveWizard || _totalOffset <= Threshold ||
                !RunOnSteps.Contains(SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId)) return;
            _totalOffset = 0;
            SingletonBehavior<WizardManager>.Instance.Popup.CloseSync();
        }

        /// <summary>
        /// Adapter for the Vector2 event; x is passed through but ignored.
        /// </summary>
        private void HadleDrag(Vector2 offset)
        {
            HadleDrag(new Vector3(offset.x, offset.y));
        }

        #endregion
    }
}
