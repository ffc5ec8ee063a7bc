/*
 * Follows the same rule as WizardCameraController: after each form camera move, the object goes to
 * the camera's position while a forms chain is open, otherwise to the origin. It finds the Forms
 * layer camera and its AnimationFormController by itself on each enable. It subscribes in OnEnable
 * and unsubscribes in OnDisable, so only enabled popups react.
 */
using Assets.Views.Base.Common.Misc;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.Views.Base.Popups;
using UnityEngine;
using Assets.Views.Popups;
using Assets.ViewModel;
using Assets.ViewModel.Common.Navigation;

namespace Assets.Views.Base.Common.Animations
{
    public class WizardPopupController : MonoBehaviour
    {
        public WizardPopup Popup;

        private AnimationFormController _cameraController;
        private Camera _formCamera;

        protected void OnEnable()
        {
            // With form animation off, nothing is looked up or subscribed.
            if (!SingletonBehavior<AppViewBase>.Instance.Settings.EnableFormAnimation)
                return;

            _formCamera = AppViewModel.Layers.GetLayerCamera(LayerId.Forms);

            // A missing camera or controller ends setup quietly and leaves no subscription.
            if (_formCamera == null)
                return;

            _cameraController = _formCamera.GetComponent<AnimationFormController>();

            if (_cameraController == null)
                return;

            _cameraController.MovingCompleted += ChangePosition;
        }

        protected void OnDisable()
        {
            // The singleton can already be gone while objects are being torn down, so it is
            // checked before its settings are read.
            if (SingletonBehavior<AppViewBase>.Instance == null || !SingletonBehavior<AppViewBase>.Instance.Settings.EnableFormAnimation)
                return;

            if (_cameraController != null)
                _cameraController.MovingCompleted -= ChangePosition;
        }

        protected void OnDestroy()
        {
            _formCamera = null;
            _cameraController = null;
        }

        void ChangePosition()
        {
            // The position is read when the move completes, not cached from OnEnable.
            if (_formCamera != null)
            {
                var isFormsChain = (bool)AppViewModel.Forms.FormsChainOpened;
                var pos = isFormsChain ? _formCamera.transform.position : Vector3.zero;
                transform.position = pos;
            }
        }
    }
}
