/*
 * Drives the popup for a tower location on the global map. Refresh builds the owner label and
 * alliance emblem, and builds the tower view only when the tower changes. Every action closes the
 * popup, stops if the app model is inactive, and closes open forms before switching the map mode
 * or opening a form. The forms opened include the embassy, troop sending aimed at the tower, and
 * emitter info.
 */
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Forms.Embassy;
using Assets.ViewModel.Forms.Embassy.Emblem;
using Assets.ViewModel.Forms.Emitters;
using Assets.ViewModel.Forms.TroopsSending;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Ara = Assets.ViewModel.Controls.MainScene.Map.GlobalMapContext;

namespace Assets.ViewModel.Popups.GlobalMap
{
	public class GlobalMapTowerMenuContext : GlobalMapMenuContext<LocationNote>
	{
		public readonly Property<GlobalMapTowerLocationContext.TowerLocationView> View = new Property<GlobalMapTowerLocationContext.TowerLocationView>();
		public readonly StringProperty OwnerName = new StringProperty();
		public readonly StringProperty ButtonOnGlobalMapLabelText = new StringProperty();
		public readonly AllianceEmblemContext AllianceEmblem = new AllianceEmblemContext();
		public readonly BoolProperty HasOwner = new BoolProperty(false);
		public readonly BoolProperty OwnerIsMe = new BoolProperty(false);
		
		public GlobalMapTowerMenuContext()
		{
			AllianceEmblem.AllianceInfoOpening += ClosePopup;
		}

		protected override bool NullableState
		{
			get { return false; }
		}

		protected override void Refresh(UserReadContext user)
		{
			LocationNoteTowerData towerInfo = Note.TowerInfo;
			// Without tower data the view is cleared and none of the owner or label fields are
			// updated.
			if (towerInfo == null)
			{
				View.Set(null);
				return;
			}

			AllianceNote ownerInfo = null;

			// OwnerIsMe is reset on each refresh so that a previous tower's value cannot carry
			// over.
			OwnerIsMe.Set(false);
			if (Note.OccupantAllianceId != null)
			{
				ownerInfo = AppModel.AllianceNotes[Note.OccupantAllianceId.Value];

				if (user.Alliance != null)
				{
					// A user without an alliance is compared as -1. The HasValue check
					// additionally requires both ids to be present.
					OwnerIsMe.Set(Note.OccupantAllianceId.GetValueOrDefault() == (user.Alliance.UserAllianceId != null ? user.Alliance.UserAllianceId.GetValueOrDefault() : -1) && Note.OccupantAllianceId.HasValue == user.Alliance.UserAllianceId.HasValue);
				}
			}

			if (ownerInfo != null && ownerInfo.Name != null)
			{
				HasOwner.Set(true);
				// The owner's alliance name is wrapped in inline colour markup, opened by the
				// bracketed colour code and closed by "[-]".
				OwnerName.Set(string.Format("{0}[{2}]{1}[-]", Localizer.Instance.Localize("controls-globalMapTower-LabelOwner") + " ",
				ownerInfo.Name, "FCFCE6"));

				AllianceEmblemData ownerEmblem = new AllianceEmblemData().Set(ownerInfo.Logo, ownerInfo.Id);
				AllianceEmblem.Set(ownerEmblem, ownerInfo.Name);
			}
			else
			{
				HasOwner.Set(false);
				// With no known owner, a localized fallback name is shown in a different colour,
				// and the emblem is left unchanged.
				OwnerName.Set(string.Format("{0}[{2}]{1}[-]", Localizer.Instance.Localize("controls-globalMapTower-LabelOwner") + " ",
				Localizer.Instance.Localize("common-morgana"), "FF0000"));
			}

			// The button label names the opposite map mode, matching the inversion done in
			// OnGlobalMapClicked.
			ButtonOnGlobalMapLabelText.Set(Localizer.Instance.Localize((Ara.GlobalMapStates)AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode == Ara.GlobalMapStates.Global
						? "controls-globalMapTower-onMap"
						: "controls-globalMapTower-onGlobalMap"));


			// The view is rebuilt only when the tower id differs, so reopening the same tower
			// keeps the existing view.
			if (View.Value != null && View.Value.TowerId == Note.Id)
			{
				return;
			}

			View.Set(new GlobalMapTowerLocationContext.TowerLocationView
			{
				TowerId = Note.Id,
				Name = Note.Name + " " + Localizer.Instance.Localize("forms-emitterInfo-header-level", towerInfo.Level),
				MapPos = string.Format("{0} {1}; {2} {3}", Localizer.Instance.Localize("forms-common-mapPosX"), Note.MapPos.X,
					Localizer.Instance.Localize("forms-common-mapPosY"), Note.MapPos.Y),
			});
		}

		#region Actions

		/// <summary>
		/// The mode is inverted first, then the map opens at the tower's position using the new
		/// mode.
		/// </summary>
		public void OnGlobalMapClicked()
		{
			ClosePopup();

			if (!AppModel.IsActive)
			{
				return;
			}

			AppViewModel.Forms.Close();
			AppViewModel.MainScene.Context.GlobalMap.InvertMapMode();
			AppViewModel.MainScene.OpenMap(new MapPos(Note.MapPos.X, Note.MapPos.Y),
				(Ara.GlobalMapStates)AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode);
		}
		public void OnAllianceBuildingClicked()
		{
			ClosePopup();
			if (!AppModel.IsActive)
			{
				return;
			}
			AppViewModel.Forms.Close();
			UserRef<SceneObject> embassy;
			bool userInAlliance;
			using (UserReadContext readCtx = AppModel.ReadUserOrUseCurrent())
			{
				// The Alliance tab opens only if the user's alliance occupies this tower.
				// Otherwise the Occupation tab opens.
				userInAlliance = readCtx.Alliance != null && readCtx.Alliance.UserInAlliance && readCtx.Alliance.Towers.OccupiedTowerIds.Contains(Note.Id);
				embassy = new UserRef<SceneObject>(readCtx, readCtx.Sector.GetBuildingByType(BuildingTypes.Embassy)); //предполагается, что у нас только одно здание Посольство на сцене
			}
			EmbassyContext.State state = new EmbassyContext.State
			{
				TabToOpen = (userInAlliance) ? EmbassyContext.Tab.Alliance : EmbassyContext.Tab.Occupation,
				ObjectRef = embassy,
			};

			AppViewModel.Forms.Open(FormType.EmbassyForm, state);
		}

		public void OnIntelligenceClicked()
		{
			ClosePopup();
			if (!AppModel.IsActive)
			{
				return;
			}
			AppViewModel.Forms.Close();

			// Troop orders aimed at a tower pass the negated note id as the target.
			AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
			{
				OwnerId = AppModel.UserId,
				TargetId = -NoteId,
				FilterCategory = TroopsFilterCategories.ThisUserAll,
				OrderId = TroopsOrderId.Intelligence,
				FromGlobalMap = true
			});
		}

		public void OnAttackClicked()
		{
			ClosePopup();
			if (!AppModel.IsActive)
			{
				return;
			}
			AppViewModel.Forms.Close();

			AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
			{
				OwnerId = AppModel.UserId,
				TargetId = -NoteId,
				OrderId = TroopsOrderId.Occupation,
				FromGlobalMap = true
			});
		}

		public void OnReinforcementClicked()
		{
			ClosePopup();
			if (!AppModel.IsActive)
			{
				return;
			}
			AppViewModel.Forms.Close();

		AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
			{
				OwnerId = AppModel.UserId,
				TargetId = -NoteId,
				OrderId = TroopsOrderId.Reinforcement,
				FromGlobalMap = true
			});
		}

		public void OnInTowerClicked()
		{
			ClosePopup();
			if (!AppModel.IsActive)
			{
				return;
			}
			AppViewModel.Forms.Close();
			// The tower's location data is fetched first. Only on success is the form opened,
			// using the matching entry from the cached locations.
			new GetOwnLocationsCmd(new List<long> { Note.Id })
				.IfOk(
					cmd =>
					{
						UserRef<Location> emitterLocation;
						using (UserReadContext userCtx = AppModel.ReadUserOrUseCurrent())
						{
							Location locationInfo = userCtx.Locations.CachedLocations.Find(location => Note.Id == location.Id);
							emitterLocation = new UserRef<Location>(userCtx, locationInfo);
						}
						AppViewModel.Forms.Open(FormType.EmitterInfoForm, new EmitterInfoContext.State { LocationRef = emitterLocation });
					}
				)
				.Execute();
		}

		public void ClosePopup()
		{
			Close(true);
		}

		#endregion
	}
}
