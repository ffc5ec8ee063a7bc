/*
 * Shared base for global-map popups about alliance-owned locations, built on a LocationNote. Its
 * sealed Refresh checks that the note is usable, then updates map mode, button label and button
 * state. It rebuilds the header view only when the subclass reports a change, and finally calls
 * the OnRefresh hook. Every button handler first calls IsPreparationSucces, which closes this
 * popup and the open forms. It then either opens the troops-sending form aimed at the note, or
 * switches map mode, or opens the embassy in the state the subclass supplies.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Forms.Embassy;
using Assets.ViewModel.Forms.Embassy.Emblem;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Forms.TroopsSending;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Popups.GlobalMap;

namespace Assets.ViewModel.Base.Popups.GlobalMap
{
	public abstract class GlobalMapAllianceSectorMenuContext : GlobalMapMenuContext<LocationNote>
	{
		/// <summary>
		/// Header data for the popup. It is replaced only when IsViewChanged says so, and set to
		/// null when the note is unavailable.
		/// </summary>
		public class LocationView
		{
			public long TowerId;
			public string Name;
			public string MapPos;
		}

		/// <summary>
		/// The chosen value is stored as an int in StateIndex for the view to pick a button layout
		/// from.
		/// </summary>
		protected enum ButtonStates
		{
			Own,
			Foreigh,
			HideAll,
		}

		public readonly Property<LocationView> View;
		public readonly StringProperty ButtonOnGlobalMapLabelText;
		public readonly IntProperty GlobalMapMode;
		public readonly IntProperty StateIndex;
		public readonly StringProperty OwnerName;
		public readonly AllianceEmblemContext AllianceEmblem;

		protected GlobalMapAllianceSectorMenuContext()
		{
			View = new Property<LocationView>();
			ButtonOnGlobalMapLabelText = new StringProperty();
			GlobalMapMode = new IntProperty();
			StateIndex = new IntProperty();
			OwnerName = new StringProperty();
			AllianceEmblem = new AllianceEmblemContext();
			// Opening alliance info from the emblem closes this popup first.
			AllianceEmblem.AllianceInfoOpening += ClosePopup;
		}

		protected sealed override void Refresh(UserReadContext user)
		{
			// For an unusable note the view is cleared and every other property keeps its previous
			// value.
			if (!IsNoteAvailable())
			{
				View.Set(null);
				return;
			}

			GlobalMapMode.Set((int)AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.Value);
			// The label reads "on global map" only while the map is in Common mode, and "on map"
			// otherwise.
			ButtonOnGlobalMapLabelText.SetLocalizedValue(AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode == GlobalMapContext.GlobalMapStates.Common
				? "controls-globalMapTower-onGlobalMap"
				: "controls-globalMapTower-onMap");
			StateIndex.Set((int)GetButtonsState(user));
			if (IsViewChanged())
				View.Set(GetView());
			// The hook runs last, so subclasses see StateIndex and View already updated for this
			// refresh.
			OnRefresh(user);
		}

		protected abstract bool IsNoteAvailable();
		protected abstract ButtonStates GetButtonsState(UserReadContext user);

		protected abstract bool IsViewChanged();
		protected abstract LocationView GetView();
		protected virtual void OnRefresh(UserReadContext user)
		{
		}
		protected override bool NullableState { get { return false; } }

		protected abstract EmbassyContext.State GetStateToOpenEmbassy();

		/// <summary>
		/// The popup is closed even when this returns false. If the app is inactive, the action is
		/// dropped and the forms stay open.
		/// </summary>
		protected bool IsPreparationSucces()
		{
			ClosePopup();

			if (!AppModel.IsActive)
				return false;

			AppViewModel.Forms.Close();
			return true;
		}

		protected void Send(TroopsOrderId orderId, Model.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId kindId)
		{
			AppViewModel.Forms.Open(FormType.TroopsSendingForm,
				new TroopsSendingContext.State
					{
						FilterSettings = new TroopsFilterHelper.FilterSettings
						{
							OwnerId = AppModel.UserId,
							TargetId = -NoteId,
							MapObjTypeId = Model.Gameplay.Units.MapObjectTypeId.UserOrLocation
						},
						Filter = new TroopsFilterHelper.Filter
						{
							CategoryFilter = TroopsFilterCategories.ThisUserAll,
							KindIdfilter = kindId
						},
						OrderId = orderId,
						SelectedSectorTroopsPayload = null,
						SelectedBunkerTroops = null,
						FromGlobalMap = true
					});
		}

		public void OnGlobalMapClicked()
		{
			if (!IsPreparationSucces())
				return;

			// The mode is inverted before OpenMap, so the map opens in the new mode read on the
			// next line.
			AppViewModel.MainScene.Context.GlobalMap.InvertMapMode();			
			AppViewModel.MainScene.OpenMap(new Model.Base.Gameplay.Map.MapPos(Note.MapPos.X, Note.MapPos.Y),
				AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode);			
		}

		public void OnAllianceBuildingClicked()
		{
			if (IsPreparationSucces())
				AppViewModel.Forms.Open(FormType.EmbassyForm, GetStateToOpenEmbassy());
		}

		public virtual void OnIntelligenceClicked()
		{
			if (IsPreparationSucces())
				Send(TroopsOrderId.Intelligence, Model.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId.Recon);
		}

		/// <summary>
		/// Sends an Occupation order with all troop kinds. The alliance city override replaces this
		/// with its own Attack order.
		/// </summary>
		public virtual void OnAttackClicked()
		{
			if (IsPreparationSucces())
				Send(TroopsOrderId.Occupation, Model.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId.All);
		}

		public virtual void OnReinforcementClicked()
		{
			if (IsPreparationSucces())
				Send(TroopsOrderId.Reinforcement, Model.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId.All);
		}

		public override void ClosePopup()
		{
			Close(true);
		}
	}
}
