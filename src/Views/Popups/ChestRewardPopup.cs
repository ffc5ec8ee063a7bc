/*
 * Shows a chest reward popup placed above a given widget that closes itself after a lifetime or on
 * a press. TryOpen stores the widget, offset and lifetime in static fields, then opens the popup.
 * Start reads those fields to size and position the container and arrow. Update counts the
 * lifetime down each frame.
 */
using System;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using UnityEngine;
using Assets.ViewModel;

namespace Assets.Views.Popups
{
    public class ChestRewardPopup : Base.Common.Popup<ChestRewardPopupContext>
    {
        public UIWidget Container;

        public UIWidget Arrow;

        public int MinWidth = 400;

        /// <summary>
        /// Static so TryOpen can pass values to the instance the popup system creates; any open
        /// instance shares them.
        /// </summary>
        private static float _lifeTime;

        private static UIWidget _widget;

        private static int _offset;

        public override PopupType Type
        {
            get { return PopupType.ChestRewardPopup; }
        }

        public static void TryOpen(float lifeTime, UIWidget widget, int offset, int index)
        {
            _lifeTime = lifeTime;
            _widget = widget;
            _offset = offset;

            AppViewModel.Popups.Open(PopupType.ChestRewardPopup, new ChestRewardPopupContext.State() { ChestIndex = index });
        }

        public void Start()
        {
            // Without both widgets assigned, no sizing or placement happens.
            if (Container == null || Arrow == null)
            {
                return;
            }
            // Width spans the widget plus |offset| on each side, floored at MinWidth. For example,
            // offset -50 with width 120 gives 220, which is raised to 400, while offset 200 with
            // width 100 gives 500.
            var fWidth = Math.Abs(_offset) * 2 + _widget.width;
            if (fWidth < MinWidth)
            {
                fWidth = MinWidth;
            }
            Container.width = fWidth;

            // Half the vertical distance between the widget's first two world corners. The
            // container moves up by this amount from the widget's position, with x forced to 0.
            var fDelta = Math.Abs(_widget.worldCorners[1].y - _widget.worldCorners[0].y)/2;
            var vPosition = _widget.transform.position;
            vPosition.x = 0;
            vPosition.y += fDelta;
            Container.transform.position = vPosition;
            // The arrow takes the signed offset, so a negative offset shifts it left.
            Arrow.transform.localPosition = new Vector3(_offset, 0, 0);
        }

        public void Update()
        {
            // Once the lifetime reaches zero, OnClose is called again on every later frame while
            // this component keeps updating.
            _lifeTime -= Time.deltaTime;
            if (_lifeTime <= 0f)
            {
                Context.OnClose();
            }
        }

        /// <summary>
        /// Closes only on press-down; release is ignored.
        /// </summary>
        public void OnPress(bool isPressed)
        {
            if (isPressed)
            {
                Context.OnClose();
            }
        }
    }
}
