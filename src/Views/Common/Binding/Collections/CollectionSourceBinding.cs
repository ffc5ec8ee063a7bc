/*
 * Mirrors a bound Collection as child GameObjects cloned from Template, one per item. Each child
 * is named by its decimal index, and that name is how items are found and renumbered on insert,
 * remove and selection changes. Bind subscribes to the collection events and replays the items
 * already present. Unbind detaches the handlers and clears the children. Removed children are
 * deactivated and kept in a pool, and InstantiateAndInsert reuses them before cloning new ones.
 * The binding never destroys them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Common.Binding.Utils;
using Assets.Views.Common.Utils;
using UnityEngine;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;

namespace Assets.Views.Common.Binding.Collections
{
	[AddComponentMenu("Braredex/Binding/CollectionSourceBinding")]
	[Serializable]
	public class CollectionSourceBinding : NguiBinding
	{
		/// <summary>
		/// Prefab cloned for each item. A null value only warns in OnAwake but throws on the first
		/// insert.
		/// </summary>
		public GameObject Template;
		public UIRect.AnchorUpdate AnchorUpdate = UIRect.AnchorUpdate.OnUpdate;
		public ItemsAnchorType AnchorType;

		/// <summary>
		/// List order is not item order. Reused and new children are appended, so the name holds
		/// the position.
		/// </summary>
		private readonly List<GameObject> _currentGameObjects = new List<GameObject>();
		private readonly List<GameObject> _inactiveGameObjects = new List<GameObject>();

		protected Collection Collection;

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		protected override void OnAwake()
		{
			if (Template == null)
				Log.WarnFormat("CollectionSourceBinding: Name=[{0}] - Template == null", gameObject.name);
		}

		protected override void Bind()
		{
			// If no collection is found at Path, nothing is subscribed and no children are made.
			Collection = FindCollection(Path);

			if (Collection == null)
				return;

			Collection.OnItemInsert += OnItemInsert;
			Collection.OnItemRemove += OnItemRemove;
			Collection.OnItemsClear += OnItemsClear;
			Collection.OnItemsRangeInsert += OnItemsRangeInsert;
			Collection.OnSelectionChange += OnCollectionSelectionChange;

			// Replays existing items in order. Each insert at i finds only names 0..i-1, so
			// nothing is renamed.
			for (var i = 0; i < Collection.ItemsCount; ++i)
				OnItemInsert(i, Collection.GetBaseItem(i));
		}

		protected override void Unbind()
		{
			if (Collection == null)
				return;

			Collection.OnItemInsert -= OnItemInsert;
			Collection.OnItemRemove -= OnItemRemove;
			Collection.OnItemsClear -= OnItemsClear;
			Collection.OnItemsRangeInsert -= OnItemsRangeInsert;
			Collection.OnSelectionChange -= OnCollectionSelectionChange;

			// Cleared first so the collection reference is gone before the children are pooled.
			Collection = null;

			OnItemsClear();
		}

		/// <summary>
		/// Example: with children 0,1,2, inserting at 1 renames 1→2 and 2→3, then adds a new child
		/// named 1.
		/// </summary>
		protected virtual void OnItemInsert(int position, Context item)
		{
			//Increment all items with greater index
			for (int i = 0; i < _currentGameObjects.Count; ++i)
			{
				GameObject itemGameObject = _currentGameObjects[i];
				int index;
				// Children whose names don't parse as integers are never renumbered.
				if (int.TryParse(itemGameObject.name, out index) && index >= position)
					itemGameObject.name = string.Format("{0}", index + 1);
			}
			InstantiateAndInsert(item, position);
		}

		protected virtual void OnItemRemove(int position)
		{
			for (var idx = 0; idx < _currentGameObjects.Count; idx++)
			{
				GameObject itemGameObject = _currentGameObjects[idx];
				int index;
				// Only the first child with a matching name is pooled, then the loop stops.
				if (int.TryParse(itemGameObject.name, out index) && index == position)
				{
					itemGameObject.SetActive(false);
					_currentGameObjects.RemoveAt(idx);
					_inactiveGameObjects.Add(itemGameObject);
					break;
				}
			}
			// Closes the gap. Example: after removing 1 from 0,1,2,3, the children 2 and 3 become
			// 1 and 2.
			for (var i = 0; i < _currentGameObjects.Count; ++i)
			{
				GameObject itemGameObject = _currentGameObjects[i];
				if (itemGameObject == null)
					continue;
				int index;
				if (int.TryParse(itemGameObject.name, out index) && index > position)
					itemGameObject.name = string.Format("{0}", index - 1);
			}
		}

		protected virtual void OnItemsRangeInsert(int position, IEnumerable<IContext> insertedItems)
		{
			// Copied to a list so the count is known before renaming and the items are enumerated
			// only once.
			var items = new List<IContext>(insertedItems);
			//Increment all items with greater index
			for (int i = 0; i < _currentGameObjects.Count; ++i)
			{
				GameObject itemGameObject = _currentGameObjects[i];
				int index;
				if (int.TryParse(itemGameObject.name, out index) && index >= position)
					itemGameObject.name = string.Format("{0}", index + items.Count);
			}
			foreach (IContext itemContext in items)
				InstantiateAndInsert(itemContext, position++);
		}

		protected virtual void OnItemsClear()
		{
			for (var i = 0; i < _currentGameObjects.Count; i++)
			{
				// Destroyed Unity objects test false. They are skipped here and dropped by the
				// Clear below.
				if (!_currentGameObjects[i])
					continue;
				_currentGameObjects[i].SetActive(false);
				_inactiveGameObjects.Add(_currentGameObjects[i]);
			}
			_currentGameObjects.Clear();
		}

		protected virtual void OnCollectionSelectionChange()
		{
			for (var i = 0; i < _currentGameObjects.Count; ++i)
			{
				GameObject itemGameObject = _currentGameObjects[i];
				int index;
				if (int.TryParse(itemGameObject.name, out index))
				{
					var itemDataContext = itemGameObject.GetComponent<NguiItemDataContext>();
					if (itemDataContext != null)
						itemDataContext.SetSelected(index == Collection.SelectedIndex);
				}
			}
		}
		protected virtual void InstantiateAndInsert(IContext itemContext, int index)
		{
			if (Template == null)
				throw new NullReferenceException(string.Format("Name=[{0}] - Template == null", gameObject.name));

			// A pooled child is reused first. It is initialised while still inactive and only then
			// activated.
			if (_inactiveGameObjects.Count > 0)
			{
				GameObject itemGameObject = _inactiveGameObjects[0];
				_currentGameObjects.Add(itemGameObject);
				_inactiveGameObjects.RemoveAt(0);
				InitItem(itemGameObject, itemContext, index);
				itemGameObject.SetActive(true);
				return;
			}

			GameObject instance = gameObject.AddChildWithInit(Template, (GameObject instance2) =>
				{
					if (instance2 == null)
						throw new InvalidOperationException(string.Format("Name=[{0}] - Can't instantiate", gameObject.name));

					// InitItem runs inside the callback given to AddChildWithInit.
					InitItem(instance2, itemContext, index);
				});

			_currentGameObjects.Add(instance);
		}

		private void InitItem(GameObject item, IContext itemContext, int index)
		{
			// Uses the invariant culture so the int.TryParse calls elsewhere can read the name
			// back as the index.
			item.name = index.ToString(CultureInfo.InvariantCulture);
			item.transform.parent = gameObject.transform;
			item.transform.localScale = Vector3.one;
			// Parents the child under this object at unit scale and moves it one unit toward -z.
			item.transform.localPosition = Vector3.back;

			SetChildAnchors(item);

			var bindingContext = item.GetComponent<NguiItemDataContext>();
			// Adds an NguiItemDataContext when the template has none, then gives it the item's
			// context and index.
			if (!bindingContext)
				bindingContext = item.AddComponent<NguiItemDataContext>();
			bindingContext.SetContext(itemContext);
			bindingContext.SetIndex(index);

			foreach (UIDragObject drag in item.GetComponentsInChildren<UIDragObject>())
				if (drag.target == null)
					drag.target = gameObject.transform;

			IVisibilityBinding visibility = gameObject.GetComponentInParentsAs<IVisibilityBinding>();
			foreach (IVisibilityBinding childVisibilit in item.GetComponentsInChildrenAs<IVisibilityBinding>())
				childVisibilit.InvalidateParent();

			// The child is visible when no IVisibilityBinding is found from this object through
			// its parents, or when that binding is visible.
			bool isVisibile = visibility == null || visibility.Visible;
			item.SetVisible(isVisibile);
		}

		private void SetChildAnchors(GameObject item)
		{
			if (item == null)
				return;

			var itemWidget = item.GetComponent<UIWidget>();
			if (itemWidget == null)
				return;

			itemWidget.updateAnchors = AnchorUpdate;

			// Horizontal ties the left and right anchors to this container. Vertical ties top and
			// bottom. None detaches all four. ResetAnchors then applies the change.
			switch (AnchorType)
			{
				case ItemsAnchorType.Horizontal:
					itemWidget.topAnchor.target = null;
					itemWidget.bottomAnchor.target = null;
					itemWidget.leftAnchor.target = transform;
					itemWidget.rightAnchor.target = transform;
					break;

				case ItemsAnchorType.Vertical:
					itemWidget.topAnchor.target = transform;
					itemWidget.bottomAnchor.target = transform;
					itemWidget.leftAnchor.target = null;
					itemWidget.rightAnchor.target = null;
					break;

				case ItemsAnchorType.None:
					itemWidget.topAnchor.target = null;
					itemWidget.bottomAnchor.target = null;
					itemWidget.leftAnchor.target = null;
					itemWidget.rightAnchor.target = null;
					break;
			}

			itemWidget.ResetAnchors();
		}

		public enum ItemsAnchorType
		{
			None,
			Horizontal,
			Vertical,
		}
	}
}
