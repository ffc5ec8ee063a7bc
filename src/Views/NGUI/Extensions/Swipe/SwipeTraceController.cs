/*
 * Draws a fading trace for each swipe reported by a SwipeHandler. Each swipe clones TraceTemplate
 * under this object, sizes the clone to the swipe length, rotates it to the swipe angle and places
 * it at the swipe's midpoint. The clone's tweener then plays and destroys it when done. When
 * enough traces are alive at once, a separate fatality widget plays, and when it ends every
 * remaining trace is cleared. Disabling the component also clears them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Swipe
{
    public class SwipeTraceController : MonoBehaviour
    {
        public SwipeHandler SwipeHandler;
        public float WidthMultiplier = 1f;
        public UIWidget TraceTemplate;
        public int MaxTraceWidth;
        public int MinTraceWidth;
        public UIWidget FatalityTrace;
        public int FatalitySeriaLength;

        private readonly List<GameObject> _traces = new List<GameObject>();

        protected void Start()
        {
            // Falls back to a SwipeHandler on the same object, which Start needs for subscribing.
            if (!SwipeHandler)
            {
                SwipeHandler = GetComponent<SwipeHandler>();
            }

            SwipeHandler.Swiped += OnSwipe;
        }

        private void OnSwipe()
        {
            if (!TraceTemplate)
            {
                return;
            }

            var trace = NGUITools.AddChild(gameObject, TraceTemplate.gameObject).GetComponent<UIWidget>();
            var tween = trace.GetComponent<UITweener>();
            if (!tween)
            {
                // A clone without a UITweener stays in the scene but is not added to _traces.
                return;
            }

            tween.enabled = true;
            _traces.Add(trace.gameObject);
            trace.width = GetTraceWidth();

            var angle = trace.transform.localEulerAngles;
            angle.z = SwipeHandler.Angle;
            trace.transform.localEulerAngles = angle;

            var cam = UICamera.currentCamera;
            // DownPosition and UpPosition are averaged as screen points and turned into a world
            // position by the current UI camera.
            var pos = (SwipeHandler.DownPosition + SwipeHandler.UpPosition)/2f;
            var wPos = cam.ScreenToWorldPoint(pos);
            trace.transform.position = wPos;

            // Each clone removes itself from the list when its tween ends, so _traces holds only
            // traces that are still animating.
            tween.SetOnFinished(() =>
            {
                Object.DestroyObject(trace.gameObject);
                _traces.Remove(trace.gameObject);
            });

            // The count includes the trace just added: with FatalitySeriaLength 3, the third swipe
            // while two traces are still alive starts the fatality.
            if (FatalitySeriaLength > 0 && FatalityTrace && _traces.Count >= FatalitySeriaLength)
            {
                ShowFatality();
            }

        }

        private void ShowFatality()
        {
            if (!FatalityTrace)
            {
                return;
            }

            var tween = FatalityTrace.GetComponent<UITweener>();
            if (!tween)
            {
                return;
            }

            FatalityTrace.gameObject.SetActive(true);
            tween.enabled = true;
            tween.SetOnFinished(OnFatalityFinished);
        }

        private int GetTraceWidth()
        {
            var dist = (int) (SwipeHandler.UpPosition - SwipeHandler.DownPosition).magnitude;
            if (MaxTraceWidth <= 0)
            {
                // A zero or negative maximum is replaced for good by the larger camera pixel
                // dimension.
                MaxTraceWidth = Mathf.Max(UICamera.currentCamera.pixelWidth, UICamera.currentCamera.pixelHeight);
            }

            if (MinTraceWidth < 0)
            {
                MinTraceWidth = 0;
            }

            if (MinTraceWidth > MaxTraceWidth)
            {
                MinTraceWidth = MaxTraceWidth;
            }

            // The multiplier is applied after clamping, so a 30-pixel swipe with limits 50 and 400
            // and a multiplier of 1.5 gives a width of 75.
            return (int) (Mathf.Clamp(dist, MinTraceWidth, MaxTraceWidth)*WidthMultiplier);
        }

        protected void OnDisable()
        {
            ClearTraces();
        }

        private void ClearTraces()
        {
            // The filter uses Unity's object truth test to skip traces that are already destroyed.
            foreach (var trace in _traces.Where((o, i) => o))
            {
                Object.DestroyObject(trace);
            }

            _traces.Clear();
        }

        private void OnFatalityFinished()
        {
            if (FatalityTrace)
            {
                FatalityTrace.gameObject.SetActive(false);
            }

            ClearTraces();
        }
    }
}
