/*
 * Puts the object at the origin on Start. When form animation is enabled, it then moves the object
 * after every form camera move: to the camera's position if a forms chain is open, otherwise back
 * to the origin.
 */
using Assets.Views.Base.Common.Misc;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using UnityEngine;
using Assets.ViewModel;

namespace Assets.Views.Base.Common.Animations
{
    public class WizardCameraController : MonoBehaviour
    {
        public AnimationFormController CameraController;
        public Camera FormCamera;

        void Start()
        {
            transform.position = Vector3.zero;

            // The setting is read only once, at Start; if it is off, ChangePosition is never
            // called.
            if (CameraController != null && SingletonBehavior<AppViewBase>.Instance.Settings.EnableFormAnimation)
                CameraController.MovingCompleted += ChangePosition;
        }

        private void OnDestroy()
        {
            // Removes the handler even if it was never added, which has no effect in that case.
            if (CameraController != null)
                CameraController.MovingCompleted -= ChangePosition;
        }

        void ChangePosition()
        {
            var formsChainOpened = (bool)AppViewModel.Forms.FormsChainOpened;

            if (FormCamera != null)
                transform.position = formsChainOpened ? FormCamera.transform.position : Vector3.zero;
        }
    }
}
