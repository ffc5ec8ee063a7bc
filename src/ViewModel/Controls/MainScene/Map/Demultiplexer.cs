/*
 * Keeps at most one GameObject from a list active, chosen by Index. Setting a new index
 * deactivates every other object and activates the chosen one if it is in range. It then raises
 * OnChange with the new index. Awake selects the first object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.ViewModel.Controls.MainScene.Map
{
    public class Demultiplexer : MonoBehaviour
    {
        /// <summary>
        /// Starts at -1 so the assignment of 0 in Awake passes the equality check and runs.
        /// </summary>
        private int _index = -1;

        public List<GameObject> Objects;

        public GameObject Selected { get; private set; }

        public int Index
        {
            get { return _index; }
            set { SetNewValue(value); }
        }

        protected void Awake()
        {
            Index = 0;
        }

        protected void Reset()
        {
        }

        private void SetNewValue(int value)
        {
            if (value == _index)
                return;

            for (int i = 0; i < Objects.Count; i++)
            {
                var obj = Objects[i];
                if (obj != null && i != value)
                    obj.SetActive(false);
            }

            // An out-of-range value such as -1 leaves every object inactive, while Selected keeps
            // the previous object.
            if (value >= 0 && value < Objects.Count)
            {
                Selected = Objects[value];
                Selected.SetActive(true);
            }

            _index = value;

            if (OnChange != null)
                OnChange(_index);
        }

        public event Action<int> OnChange;
    }
}
