using System;
using System.Collections.Generic;
using System.Linq;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Views.Controls;
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using Assets.ViewModel.Stormfall.Controls.MainScene.Sector;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Stormfall.MainScene.Sector.Building;
using Assets.Views.Controls.MainScene.Sector.Building;
using UnityEngine;
using Assets.Views.NGUI.Controls.MainScene.Sector;

namespace Assets.Views.Stormfall.MainScene.Sector
{
	/// <summary>
	/// Стримфолл биндинг сектора. Создает представления зданий
	/// в соответствии с контекстом пришедшим от сервера.
	/// </summary>
	public class SectorBinding : NguiBinding, ISectorManager
	{
		/// <summary>
		/// Pairs a hand-placed building view with the path to its context; an empty path binds the
		/// view to the whole sector context.
		/// </summary>
		[Serializable]
		public class StaticBuildingView
		{
			public SectorBuildingView View;
			public BindingPath Path;
		}

		public GameObject SectorBuildingPrefab;
		public UIWidget SectorWidget;
		public DragCamera SectorDragCamera;
		public SectorView View;
		public GameObject BuildingsContainer;
		public Vector2 SlotsOffset;
		public List<StaticBuildingView> StaticViews;
		public List<GameObject> BuildingDetailsTemplates;

		private StormfallSectorContext _context;

		DragCamera ISectorManager.DragCamera { get { return SectorDragCamera; } }
		System.Collections.ObjectModel.ReadOnlyCollection<GameObject> ISectorManager.BuildingDetailsTemplates { get { return BuildingDetailsTemplates.AsReadOnly();} }
		Vector2 ISectorManager.SlotsOffset { get { return SlotsOffset; } }

		public Vector2 SectorSize
		{
			get { return new Vector2(SectorWidget.width, SectorWidget.height); }
		}

		public bool AnimationEnabled
		{
			get { return (_context != null) && _context.AnimationEnabled.Value; }
		}

		/// <summary>
        /// The buildings.
        /// </summary>
        private readonly List<SectorBuildingView> _views = new List<SectorBuildingView>(80);

		///<summary>
		/// Поиск представления по названию здания.
		///</summary>
		///
		///<param name = "func">
		/// Функция прохождения переданная в Linq-функцию FirstOrDefault.
		///</param>
		///
		///<returns>
		/// Представление удовлетворяющие переданной функции.
		///</returns>
		public SectorBuildingView GetView(Func<SectorBuildingView, bool> func)
		{
			// Returns null when no view matches; callers must check before use.
			return _views.FirstOrDefault(func);
		}

		///<summary>
		/// Коллбэк получаемый при очистки компонента.
		///</summary>
		protected override void OnDestroyed()
		{
			_views.Clear();
			base.OnDestroyed();
		}

		/// <summary>
		/// Выполняем биндинг модели представления
		/// </summary>
		protected override void Bind()
		{
			// A missing View or a view without context is a setup error, so binding fails loudly
			// instead of showing an empty sector.
			_context = View != null ? View.Context : null;
			if (_context == null)
			{
				throw new InvalidOperationException("SET SectorView");
			}
			// Static views get their contexts before dynamic buildings are created, so they are
			// ready when the first insert happens.
			ProcessStaticBuildings(_context);
			var buildings = _context.Buildings;
            if (SectorDragCamera != null)
            {
                // Any camera drag hides all selectors, so a selection never stays on a building
                // that has scrolled away.
                SectorDragCamera.OnCameraDrag += HideSelectionByCameraDrag;
            }
			// Подписка на события сектора
			buildings.OnItemsRangeInsert += BuildingsOnItemsRangeInsert;
			buildings.OnItemRemove += BuildingsOnItemRemove;
			buildings.OnItemInsert += BuildingsOnItemInsert;
			buildings.OnItemsClear += BuildingsOnItemsClear;
			// Builds views for buildings that already exist, starting at index 0, so _views
			// mirrors the collection index for index.
			BuildingsOnItemsRangeInsert(0, EnumerateBuildings());
		}

		/// <summary>
		/// Отвязываем модель представления.
		/// </summary>
		protected override void Unbind()
		{
			if (_context == null)
			{
				return;
			}
		    if (SectorDragCamera != null)
		    {
		        SectorDragCamera.OnCameraDrag -= HideSelectionByCameraDrag;
		    }
			var buildings = _context.Buildings;
			// Отписка от событий сектора
			buildings.OnItemsRangeInsert -= BuildingsOnItemsRangeInsert;
			buildings.OnItemRemove -= BuildingsOnItemRemove;
			buildings.OnItemInsert -= BuildingsOnItemInsert;
			buildings.OnItemsClear -= BuildingsOnItemsClear;
            // The context is cleared before the views are destroyed, so AnimationEnabled reports
            // false while they are being torn down.
            _context = null;
			BuildingsOnItemsClear();
		}

		private void ProcessStaticBuildings(SectorContext context)
		{
		    // Having no static views is allowed and is not an error.
		    if (StaticViews == null || StaticViews.Count <= 0)
		    {
		        return;
		    }
            foreach (var view in StaticViews)
		    {
                if (view.View == null)
                {
                    continue;
                }
		        IContext viewContext = context;
		        if (!view.Path.Empty)
		        {
                    viewContext = context.FindInnerContext(view.Path, this);
		        }
		        view.View.SetContext(viewContext, this);
		    }
		}

		private void HideSelectionByCameraDrag()
		{
			// Only reachable while bound, because Unbind removes this handler before _context
			// becomes null.
			_context.HideAllSelectors();
		}
	    
		#region EventHanders
		/// <summary>
		/// Обработка события очистки всех построек в каталоге
		/// </summary>
		private void BuildingsOnItemsClear()
		{
			// Destroys the game objects first, then empties the list; a null entry from a failed
			// creation is skipped by DestroyElement.
			foreach (var view in _views)
			{
				DestroyElement(view);
			}
			_views.Clear();
		}
		/// <summary>
		/// Обработчик события вставки нового элемента.
		/// </summary>
		/// <param name="position">
		/// Позиция вставки.
		/// </param>
		///<param name = "insertedItem">
		/// Контекст вставленного здания.
		///</param>
		private void BuildingsOnItemInsert(int position, Context insertedItem)
		{
			// Inserting at the same position as the context keeps view indices in step with the
			// building collection.
			_views.Insert(position, CreateElement(insertedItem));
		}

		/// <summary>
		/// Обработка события изменения каталога, удаление единичного объекта.
		/// </summary>
		/// <param name="position">
		/// Позиция элемента в коллекции. 
		/// </param>
		private void BuildingsOnItemRemove(int position)
		{
			// Depends on _views matching the collection index for index; a mismatch here throws
			// ArgumentOutOfRangeException.
			var view = _views[position];
			DestroyElement(view);
			_views.RemoveAt(position);
		}

		/// <summary>
		/// Обработка события массово вставки новых элементов.
		/// </summary>
		/// <param name="position">
		/// Позиция первого элемента. 
		/// </param>
		/// <param name="insertedItems">
		/// Список добавленных контекстов.
		/// </param>
		private void BuildingsOnItemsRangeInsert(int position, IEnumerable<IContext> insertedItems)
		{
			// Select is lazy, so views are created while InsertRange reads the sequence, in
			// collection order.
			_views.InsertRange(position, insertedItems.Select(CreateElement));
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Reads the list by index at the moment it is enumerated, and yields nothing once unbound.
		/// </summary>
		private IEnumerable<IContext> EnumerateBuildings()
		{
			if (_context == null)
			{
				yield break;
			}
			for (var i = 0; i < _context.Buildings.Count; ++i)
			{
				yield return _context.Buildings[i];
			}
		}
		/// <summary>
		///  Создает вьюшку для контекста.
		/// </summary>
		/// <param name = "i_cx">
		/// Контекст для которого требуется создать вьюшку. 
		/// </param>
		/// <returns>
		/// Вьюшка для контекста.
		/// </returns>
		private SectorBuildingView CreateElement(IContext i_cx)
		{
			// Falls back to this object as parent when no container is assigned.
			var go = NGUITools.AddChild(BuildingsContainer ?? gameObject, SectorBuildingPrefab);
			var building = go ? go.GetComponent<SectorBuildingView>() : null;
			if (building)
			{
				building.SetContext(i_cx, this);
			}
			else
			{
				// A null entry is still stored, so that the indices stay aligned with the
				// collection.
				Debug.LogWarning(string.Format("Cannot create Sector Element for context = {0}", i_cx));
			}
			return building;
		}
		private void DestroyElement(SectorBuildingView cx)
		{
			// Unity's overloaded bool check also skips views whose objects are already destroyed.
			if (cx && cx.gameObject)
			{
				Destroy(cx.gameObject);
			}
		}
		#endregion
	}
}
