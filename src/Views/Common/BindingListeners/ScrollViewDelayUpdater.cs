/*
 * Resets a scroll view some frames after enabling, or after each size change of Container when
 * subscription is on. It then grows EmptyWidget so Container's content plus the filler reaches the
 * panel's view height. _coroutineInited lets only one pass run at a time, and disabling clears it.
 */
using UnityEngine;
using System.Collections;

namespace Assets.Views.Common.BindingListeners
{
    public class ScrollViewDelayUpdater : MonoBehaviour
    {
        public UIScrollView ScrollView;
        public UIWidget Container;
        public UIWidget EmptyWidget;
        /// <summary>
        /// Counted in frames, not seconds: UpdateDelay frames pass before ResetPosition, then
        /// HeightUpdateDelay more frames pass before the height check.
        /// </summary>
        public int UpdateDelay = 2;
        public int HeightUpdateDelay = 4;
        public bool SubscibeOnContainerChanges;

        private bool _coroutineInited;

        protected void OnEnable()
        {
            if (ScrollView == null) return;
            // It waits for size changes only when both widgets are assigned and the flag is set;
            // otherwise one pass starts at once.
            if(Container != null && EmptyWidget != null && SubscibeOnContainerChanges)
                Container.OnSizeChanged += InitCoroutine;
            else
                InitCoroutine();
        }

        protected void OnDisable()
        {
            _coroutineInited = false;
            if (Container != null && EmptyWidget != null && SubscibeOnContainerChanges)
                Container.OnSizeChanged -= InitCoroutine;
        }

        void InitCoroutine()
        {
            if (_coroutineInited) return;
            _coroutineInited = true;
            StartCoroutine(UpdateScrollView());
        }

        IEnumerator UpdateScrollView()
        {
            for(int i = 0 ; i < UpdateDelay ; i ++)
            {
                yield return null;
            }
            ScrollView.ResetPosition();
            
            for (int i = 0; i < HeightUpdateDelay; i++)
            {
                yield return null;
            }
            // Cleared before the height step, so later size changes can start a new pass even when
            // no resize follows.
            _coroutineInited = false;
            var targetHeight = ScrollView.panel.GetViewSize();
            // For example, a view height of 600 and a Container of 450 give 150, so EmptyWidget
            // grows by 150. A taller Container leaves it unchanged.
            var heightDiff = targetHeight.y - Container.height;
            if (heightDiff < 0) yield break;

            var height = EmptyWidget.height + heightDiff;
            EmptyWidget.SetDimensions(2, (int)height);
        }
    }
}
