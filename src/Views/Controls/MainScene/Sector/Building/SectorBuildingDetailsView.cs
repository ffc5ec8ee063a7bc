/*
 * Sector building view whose details component is either assigned in the scene or created from the
 * parent's BuildingDetailsTemplates, chosen by the building context's type. SetContext leads to
 * OnContextChanged, which requires a SectorBuildingContext and calls UpdateView. UpdateView
 * subscribes to the inner variable context so it reruns whenever that value changes, and swaps the
 * details when the type differs. It calls OnDetailsAdded for scene-assigned details on the first
 * update, or for a newly created instance. Subclasses use OnDetailsRemoving and OnDetailsAdded to
 * attach and detach their own handlers.
 */
using System;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.MainScene.Sector.Buildings;
using Assets.Views.Common.Binding.Core;
using UnityEngine;
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;

namespace Assets.Views.Controls.MainScene.Sector.Building
{
	public class SectorBuildingDetailsView : SectorBuildingDataContext
	{
		public bool IgnoreViewUpdating;
		public SectorBuildingDetailsComponent Details;
		private SectorBuildingContext.SectorBuildingContextType? _contextType;
		private VariableContext _prevContext;
		private bool _detailsIsStatic;

		public SectorBuildingContext BaseContext { get; private set; }
		/// <summary>
		/// Hides the base Context with the current value inside the building context, or null when
		/// no building context is set.
		/// </summary>
		protected new SectorBuildingInfoContext Context { get { return BaseContext == null ? null : BaseContext.Context.Value; } }

		protected virtual void Awake()
		{
			_detailsIsStatic = Details != null;
		}

		protected virtual void OnDestroy()
		{
			// With BaseContext cleared, the resubscribe call only removes the OnChange handler.
			BaseContext = null;
			ResubscribeVariableContext();
		}

		protected sealed override void OnContextChanged()
		{
			BaseContext = base.Context as SectorBuildingContext;
			if (BaseContext == null)
			{
				throw new ArgumentException();
			}
			UpdateView();
		}

		protected override void OnParentViewChanged()
		{
			UpdateDetailsDragCamera();
		}

		protected void UpdateDetailsDragCamera()
		{
			if (Details != null)
			{
				Details.UpdateDragCamera(ParentView.SectorDragCamera);
			}
		}

		protected virtual void UpdateView()
		{
			ResubscribeVariableContext();

			var currentDetails = Details;

			if (!IgnoreViewUpdating)
			{
				UpdateDetailsView();
			}

			if (_detailsIsStatic || (Details != null && currentDetails != Details))
			{
				_detailsIsStatic = false;
				OnDetailsAdded();
			}
		}

		private void ResubscribeVariableContext()
		{
			if (_prevContext != null)
			{
				_prevContext.OnChange -= UpdateView;
				_prevContext = null;
			}

			if (IgnoreViewUpdating || BaseContext == null || BaseContext.Context == null)
			{
				return;
			}
			
			_prevContext = BaseContext.Context;
			_prevContext.OnChange += UpdateView;			
		}

		private void UpdateDetailsView()
		{
			var type = BaseContext == null ? (SectorBuildingContext.SectorBuildingContextType?)null : BaseContext.ContextType;
			if (type == _contextType)
			{
				return;
			}

			if (Details != null)
			{
				OnDetailsRemoving();
				Destroy(Details.gameObject);
			}

			Details = null;
			ResetBindingsCache();
			
			// The type is recorded before the lookups below, so a type whose template is missing
			// or out of range is not retried until the type changes.
			_contextType = type;

			if (!_contextType.HasValue)
			{
				return;
			}

			if (ParentView == null)
			{
				return;
			}

			var detailsTemplatesList = ParentView.BuildingDetailsTemplates;

			if (detailsTemplatesList == null || detailsTemplatesList.Count == 0)
			{
				Debug.LogWarning("Sector Building templates not initialized");
				return;
			}

			// The enum value is the template index: a type with value 2 needs at least three
			// templates.
			var id = (int) _contextType.Value;
			if (id < 0 || id >= detailsTemplatesList.Count)
			{
				Debug.LogWarning("SBV: Current context's type id is out of range");
				return;
			}

			var template = ParentView.BuildingDetailsTemplates[id];			
			var instance = NGUITools.AddChild(gameObject, template);

			if (instance == null)
			{
				Debug.LogError("SBV: Failed to instantiate details component");
				return;
			}

			Details = instance.GetComponent<SectorBuildingDetailsComponent>();

			UpdateDetailsDragCamera();
			ResetBindingsCache();
		}
		
		protected virtual void OnDetailsRemoving()
		{
			
		}

		protected virtual void OnDetailsAdded()
		{

		}
	}
}
