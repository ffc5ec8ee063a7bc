/*
 * Runs a wizard step that brings a sector target into view and then marks it. The step either pans
 * the sector camera onto TargetObject on its own, or waits for a drag-driven event from a
 * subclass. RunImplementation picks the path from Behavior. MoveDirectly goes through RunCallback,
 * OnMove and Move, and the camera tween's completion calls the step callback and then
 * ProcessPopupPosition. WaitForEvent stores the callback and subscribes; HandleExternalMoving
 * later unsubscribes, records the target, calls the stored callback and positions the marker. The
 * marker is either an arrow prefab on the subclass's clicker object, removed after ten seconds or
 * when no wizard runs, or whatever SetTarget does.
 */
using System.Collections;
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using UnityEngine;
using System;

using Assets.Views.Base.Common.Misc;

using Assets.Views.Base.Common.Misc.Managing;
using Assets.Views.Controls;
using Assets.Views.Common.Utils;

namespace Assets.Views.Base.Controls.Wizard.Clients
{
    public abstract class WizardStepSectorMoveClient : WizardStepClient
    {
        #region Fields public

        /// <summary>
        /// Chooses between the direct camera move and waiting for an external move in
        /// RunImplementation.
        /// </summary>
        public BehaviorType Behavior;
        public GameObject TargetObject;
        public bool TargetIsClicker;
        public bool TweenZoom;
        public float TargetZoomValue;
        /// <summary>
        /// Number of frames RunCallback yields before moving; with 0 the move happens inside the
        /// StartCoroutine call itself.
        /// </summary>
        public int SkipFrames = 1;

        #endregion

        #region Abstract propertyes

        protected abstract DragCamera SectorDragCamera {get;}

        protected abstract SectorContext Context { get; }
        
        #endregion

        #region Fields private 

        private const string ArrowPrefabPath = "Prefabs/Wizard/ClickerArrow";

        /// <summary>
        /// Created on the first clicker object passed to SetUpClicker and kept for later calls.
        /// </summary>
        private ClickerHelper _clicker;
        /// <summary>
        /// Set only in WaitForEvent mode; HandleExternalMoving invokes it, so it must follow a
        /// RunImplementation call in that mode.
        /// </summary>
        private Action _callback;

        #endregion

        #region Methods

        protected WizardStepSectorMoveClient(){}

        protected virtual void SubscribeDrag(){}

        protected virtual void UnsubscribeDrag(){}

        protected virtual void OnMove(){}
        protected abstract void SetTarget();

        protected abstract GameObject GetClickerObj();

        protected override void RunImplementation(Action callback)
        {
            switch (Behavior)
            {
                case BehaviorType.MoveDirectly:
                    StartCoroutine(RunCallback(callback));
                    break;
                case BehaviorType.WaitForEvent:
                    _callback = callback;
                    SubscribeDrag();
                    break;
            }
        }
        
        protected override void ProcessIfNoWizards()
        {
            DestroyClickerArrow();
        }

        private IEnumerator RemoveArrowWithDelay()
        {
            yield return new WaitForSeconds(10f);
            DestroyClickerArrow();
        }

        /// <summary>
        /// Depth-first search: checks the direct child with that name first, then recurses into
        /// each child in order; returns null for a null root or when nothing matches.
        /// </summary>
        protected Transform GetChildByName(Transform tr, string n)
        {
            if (tr == null) return null;
            var res = tr.FindChild(n);
            if (res != null) return res;
            foreach (Transform t in tr)
            {
                res = GetChildByName(t.transform, n);
                if (res != null) return res;
            }
            return null;
        }

        protected void HandleExternalMoving(GameObject target)
        {
            // Unsubscribes before the null check, so a null target ends the wait without invoking
            // the callback.
            UnsubscribeDrag();

            if (target == null) return;

            Context.HideAllSelectors();
            TargetObject = target;
            _callback();
            ProcessPopupPosition();
        }

        protected Vector3 GetPosition()
        {
            Vector3 pos = SectorDragCamera.SectorCamera.transform.position;
            // Offset of the target from the sector camera in world space.
            return TargetObject.transform.position - pos;
        }

        private void ProcessPopupPosition()
        {
            if (TargetIsClicker)
            {
                GameObject target = GetClickerObj();
                if (target == null) return;
                SetUpClicker(target);
            }
            else
            {
                SetTarget();
            }
        }
        
        private void Move(Action callback)
        {
            if (SectorDragCamera == null) return;
            // Converts the target's world position into the camera parent's local space and keeps
            // the camera's current local z, so the tween only pans in x and y.
            var pos = SectorDragCamera.transform.parent.worldToLocalMatrix.MultiplyPoint3x4(TargetObject.transform.position);
            pos.z = SectorDragCamera.transform.localPosition.z;
            SectorDragCamera.MoveCameraWithTweener(pos, () =>
                                                        {
                                                            callback();
                                                            ProcessPopupPosition();
                                                        }, TweenZoom, TargetZoomValue);
        }

        private IEnumerator RunCallback(Action callback)
        {
            // Without a camera the coroutine ends at once and the callback is never invoked.
            if (SectorDragCamera == null) yield break;

            for (var i = 0; i < SkipFrames; i++)
            {
                yield return null;
            }
            OnMove();
            Move(callback);
        }

        private void SetUpClicker(GameObject clickerObject)
        {
            var prefab = Resources.Load<GameObject>(ArrowPrefabPath);
            if (prefab == null || clickerObject == null) return;

            // If an arrow already exists, only the ten-second removal timer is restarted and no
            // second arrow is created.
            if (_clicker != null)
            {
                if (_clicker.Arrow != null)
                {
                    StopAllCoroutines();
                    StartCoroutine(RemoveArrowWithDelay());
                    return;
                }
            }
            else
            {
                // The first time, the helper and a click handler are attached to the clicker
                // object.
                _clicker = clickerObject.AddComponent<ClickerHelper>();
                _clicker.ClikHandler = clickerObject.GetOrAddComponent<WizardPopupClickHandler>();
                _clicker.ClikHandler.Action = 1;
            }
            
            _clicker.Arrow = clickerObject.AddChildWithInit(prefab);
            var arrowTransformer = _clicker.Arrow.transform;
            arrowTransformer.localScale = Vector3.one;
            // Puts the arrow 100 local units above the clicker object at unit scale.
            arrowTransformer.localPosition = new Vector3(0, 100, 0);

            StartCoroutine(RemoveArrowWithDelay());
        }

        private void DestroyClickerArrow()
        {
            if (_clicker != null)
            {
                _clicker.DestroyArrow();
            }
        }

        #endregion

        #region Nested types

        public enum BehaviorType { MoveDirectly, WaitForEvent}

        /// <summary>
        /// Holds the arrow on the clicker object; a click or DestroyArrow removes it with
        /// DestroyImmediate, so Arrow compares equal to null right away.
        /// </summary>
        public class ClickerHelper : MonoBehaviour
        {
            public GameObject Arrow;
            [HideInInspector] public WizardPopupClickHandler ClikHandler;

            public void OnClick()
            {               
                DestroyArrow();
            }

            public void DestroyArrow()
            {
                if (Arrow != null) DestroyImmediate(Arrow);
            }
        }

        #endregion
    }
}
