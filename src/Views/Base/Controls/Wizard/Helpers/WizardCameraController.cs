/*
 * Puts this object at the origin on Start. When form animation is enabled, after each
 * CameraController move it follows FormCamera while a forms chain is open and returns to the
 * origin otherwise.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;
using Assets.Views.Base.Common.Animations;
using Assets.Views.Base.Common.Misc;
using Assets.ViewModel;

namespace Assets.Views.Base.Controls.Wizard.Helpers
{
    public class WizardCameraController : MonoBehaviour
    {
        #region Fields

        public AnimationFormController CameraController;

        public Camera FormCamera;

        #endregion

        #region Methods

        private void Start()
        {
            transform.position = Vector3.zero;
            // The setting is read once at Start, so enabling form animation later does not
            // subscribe.
            if (CameraController != null && SingletonBehavior<AppViewBase>.Instance.Settings.EnableFormAnimation)
                CameraController.MovingCompleted += ChangePosition;            
        }

        private void OnDestroy()
        {
            if (CameraController != null)            
                CameraController.MovingCompleted -= ChangePosition;
        }

        private void ChangePosition()
        {
            if (FormCamera != null)
                transform.position = !(bool)AppViewModel.Forms.FormsChainOpened ? Vector3.zero : FormCamera.transform.position;
        }

        #endregion
    }
}
