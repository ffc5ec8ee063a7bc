/*
 * Activates a list of GameObjects a set number of frames or seconds after this component is
 * enabled, and can deactivate them again when it is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Controls
{
    public class PostponedEnablerControl : MonoBehaviour
    {
        public enum PostponeType
        {
            Frames,
            Seconds
        }

        public List<GameObject> Targets;
        public int Amount;
        public PostponeType Type;
        public bool AutoDisable;

        protected void OnEnable()
        {
            if (Targets == null || Targets.Count == 0)
                return;
            StartCoroutine(DelayedEnabler());
        }

        private IEnumerator DelayedEnabler()
        {
            if (Type == PostponeType.Frames)
            {
                var framesCount = Amount;
                while (framesCount > 0)
                {
                    // Each pass waits one frame, so Amount 3 activates the targets three frames
                    // after OnEnable; a zero or negative Amount activates them during OnEnable
                    // itself.
                    yield return null;
                    --framesCount;
                }
            }
            else
            {
                yield return new WaitForSeconds(Amount);
            }

            foreach (var target in Targets)
            {
                if (target != null)
                    target.SetActive(true);
            }
        }

        protected void OnDisable()
        {
            // Without AutoDisable, the targets stay active after this component is disabled.
            if (!AutoDisable || Targets == null || Targets.Count == 0)
                return;

            foreach (var target in Targets)
            {
                if (target != null)
                    target.SetActive(false);
            }
        }
    }
}
