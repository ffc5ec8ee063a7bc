/*
 * Switches between paired buttons and tab objects: Awake hooks a click forwarder onto every
 * button, hides all tabs and selects StartIndex, after which clicks and SelectedIndex go through
 * SelectTabWithIndex. Before Awake, setting SelectedIndex only replaces StartIndex.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Controls
{
	[AddComponentMenu("Braredex/UI/Controls/Tab Manager Script")]
	public class TabManager : MonoBehaviour
	{
		public event Action OnSelectedIndexChanged;

		public List<GameObject> Buttons;

		public List<GameObject> Tabs;

		public int StartIndex;

		[System.NonSerialized]
		private bool _isInited;

		[System.NonSerialized]
		private GameObject _selectedTab;

		[System.NonSerialized]
		private TabButton _selectedButton;

		[System.NonSerialized]
		private int _selectedIndex = -1;

		public int SelectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				if (!_isInited)
				{
					StartIndex = value;
					return;
				}

				SelectTabWithIndex(value);
			}
		}


		private void Awake()
		{
			for (int i = 0; i < Buttons.Count; i++)
			{
				GameObject button = Buttons[i];
				BoxCollider col = button.GetComponent<BoxCollider>();
				if (col == null)
				{
					// Every button needs a BoxCollider; Awake throws at the first one without.
					throw new System.ArgumentException("GameObjects in TabManager::Buttons must contain BoxColider");
				}
				var behaviour = button.AddComponent<TabButtonBehaviour>();
				// Copies the loop variable so each click handler keeps its own button's index.
				int index = i;
				behaviour.Click += () => { SelectTabWithIndex(index); };
			}

			foreach (GameObject tab in Tabs)
			{
				tab.SetActive(false);
			}

			SelectTabWithIndex(StartIndex);

			_isInited = true;
		}

		private void SelectTabWithIndex(int index)
		{
			if(_selectedIndex == index)
				return;

			if (_selectedTab != null)
			{
				_selectedTab.SetActive(false);
			}
			if (_selectedButton != null)
			{
				_selectedButton.IsSelected = false;
			}
			// An index of -1 or beyond both lists still deselects the previous tab and is stored
			// as the selection.
			if (index > -1)
			{
				if (index < Tabs.Count || index < Buttons.Count)
				{
					if (Tabs.Count > index)
					{
						_selectedTab = Tabs[index];
						_selectedTab.SetActive(true);
					}
					if (Buttons.Count > index)
					{
						_selectedButton = Buttons[index].GetComponent<TabButton>();
						if (_selectedButton != null)
						{
							_selectedButton.IsSelected = true;
						}
					}
				}
			}

			_selectedIndex = index;

			// Not raised for the initial selection made in Awake, since _isInited is set only
			// afterwards.
			if(OnSelectedIndexChanged != null && _isInited)
				OnSelectedIndexChanged();
		}
	}
}
