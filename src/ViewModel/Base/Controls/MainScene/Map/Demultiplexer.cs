/*
 * Unity component that keeps at most one listed GameObject active. Setting Index deactivates every
 * other non-null entry, activates the chosen one, stores the index and raises OnChange. Awake
 * selects index 0.
 */
namespace Assets.ViewModel.Base.Controls.MainScene.Map
{
	using System.Collections.Generic;
	using UnityEngine;

	public class Demultiplexer : MonoBehaviour
	{
		public List<GameObject> Objects;

		public event System.Action<int> OnChange;

		public GameObject Selected { get; private set; }

		/// <summary>
		/// Starting at -1 makes Awake's assignment of 0 differ from the current value, so the
		/// equality early-exit does not skip the first selection.
		/// </summary>
		private int _index = -1;

		public int Index { get { return _index; } set { SetNewValue(value); } }

		protected void Awake()
		{
			Index = 0;
		}

		protected void Reset()
		{

		}

		private void SetNewValue(int value)
		{
			if (value == _index) return;
			for (var i = 0; i < Objects.Count; i++)
			{
				var obj = Objects[i];
				if (obj != null && i != value)
				{
					obj.SetActive(false);
				}
			}

			// An out-of-range value deactivates everything but leaves Selected at its previous
			// object. The index is still stored and reported.
			if (value >= 0 && value < Objects.Count)
			{
				Selected = Objects[value];
				Selected.SetActive(true);
			}

			_index = value;
			if (OnChange != null)
				OnChange(_index);
		}
	}
}
