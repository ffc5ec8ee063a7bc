/*
 * Resets the scroll view on the same GameObject once in Start, and again at the end of any frame
 * in which the object is enabled. Awake throws when no scroll view is found.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Views.Controls
{
    /// <summary>
    /// Сбрасывает позицию ScrollView при активации GameObject-а.
    /// </summary>
    public class ResetPositionOnEnable : MonoBehaviour
    {
        [System.NonSerialized]
        private UIScrollView _scrollView;

        /// <summary>
        /// Пытаемся найти UIScrollView при загрузки.
        /// </summary>
        public void Awake()
        {
            _scrollView = GetComponent<UIScrollView>();
            // Falls back to the ScrollView component when GetComponent<UIScrollView> finds
            // nothing.
            _scrollView = _scrollView ?? GetComponent<Assets.Views.Controls.ScrollView>();

            if (_scrollView == null)
                throw new System.NullReferenceException("ResetPositionOnEnable: Cant find UIScrollView on GameObject");
        }

        public void Start()
        {
            if (_scrollView != null)
                _scrollView.ResetPosition();
        }

        public void OnEnable()
        {
            if (_scrollView == null) 
                return;
            StartCoroutine(ResetPosition());
        }

        private IEnumerator ResetPosition()
        {
            // Waiting for the end of the frame lets that frame's updates run before the reset.
            yield return new WaitForEndOfFrame();
            _scrollView.ResetPosition();
        }
    }
}
