/*
 * Drives a short info panel for an alliance's city on the embassy screen. Set stores the city and
 * alliance ids. Refresh runs again when the user's alliance or alliance city changes; it looks up
 * the city's location note and fills the bindable properties, stopping early when there is no
 * visible city. The click handlers act on the stored id. Attack and intelligence open the troops
 * sending form aimed at the city, and attack first passes through a confirmation alert when the
 * city is at burn level. The own-city click and the image click open the city form or the map.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Localization;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Forms;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Forms.TroopsSending;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;


namespace Assets.ViewModel.Base.Forms.Embassy
{
	[Localize]
	public class AllianceCityShortInfoContext: RefreshableContext
	{
		/// <summary>
		/// When null, Refresh hides the city block, and Send and IsBurnLevel do nothing.
		/// </summary>
		private long? _allianceCityId;
		private long _allianceId;
		public readonly BoolProperty ShowAllianceCity = new BoolProperty();
		public readonly IntProperty Level = new IntProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly MapPosProperty MapPos = new MapPosProperty();
		public readonly StringProperty Distance = new StringProperty();
		public readonly BoolProperty IsOwnCity = new BoolProperty();
		public readonly BoolProperty ShowMenu = new BoolProperty();
		public readonly BoolProperty ShowMenuButton = new BoolProperty();
		public readonly BoolProperty ShowAllianceCityButton = new BoolProperty();
		public readonly IntProperty AvatarIndex = new IntProperty();

		public void Set(long? allianceCityId, long allianceId)
		{
			_allianceId = allianceId;
			_allianceCityId = allianceCityId;
			// The properties are not updated here; Refresh fills them from the stored ids, so the
			// context is only marked dirty.
			MarkAsDirty();
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Alliance.City.OnChanged);
			Subscriber.Enable(user.Alliance.OnChanged);
		}
		
		protected override void Refresh(UserReadContext user)
		{
			// The menu is closed on every refresh, so any change to the alliance or its city
			// collapses an open menu.
			ShowMenu.Set(false);

			var allianceCityIsVisible = false;
			LocationNote allianceCityNote = null;

			if(_allianceCityId != null)
			{
				// A note that is missing, or that is not a city, counts as not visible and hides
				// the city block.
				allianceCityNote = AppModel.LocationNotes[_allianceCityId.Value];
				allianceCityIsVisible = allianceCityNote != null && allianceCityNote.IsCity;
			}

			IsOwnCity.Set(user.Alliance.HasAlliance && user.Alliance.Id == _allianceId);
			// The create-city button is offered only to the lead of the viewed alliance, only when
			// that alliance has no visible city and only when the feature is enabled.
			ShowAllianceCityButton.Set(!allianceCityIsVisible && IsOwnCity && user.Alliance.IsAllianceLead && AppModel.Settings.Features.AllianceCitiesEnabled);

			ShowAllianceCity.Set(allianceCityIsVisible);

			// Without a visible city, the remaining properties keep their previous values; they
			// are rewritten only while a city is shown.
			if(allianceCityIsVisible == false)
			{
				return;
			}
			// The menu button appears only for another alliance's city, and only when the user's
			// alliance has its own city, the pair is not under novice protection and the user is
			// not trial.
			ShowMenuButton.Set(!IsOwnCity && CanInteractWithCities(user, allianceCityNote));
			AvatarIndex.Set(AllianceCityHelper.GetCityStateIndex(allianceCityNote));

			Name.Set(allianceCityNote.Name);
			Level.Set(allianceCityNote.CityInfo.Level);
			MapPos.Set(allianceCityNote.MapPos);

			// Distance is left empty when the user's own map position is unknown.
			Distance.Set(user.MapPos != null ? MapHelper.GetDistanceString(user.MapPos, allianceCityNote.MapPos) : string.Empty);
		}

		private static bool CanInteractWithCities(UserReadContext user, INote note)
		{
			// A null own-city id is passed to the protection check as 0.
			return user.Alliance.City.HasAllianceCity && 
				!AppModel.LocationNotes.IsAllianceCitiesUnderNoviceProtection(note.Id, user.Alliance.City.Id ?? 0) && 
				!AllianceCityHelper.IsUserTrial();
		}

		private void Send(TroopsOrderId orderId, TroopsKindId kindId)
		{
			if (_allianceCityId == null)
			{
				return;
			}

			// The city id is passed negated as the filter's TargetId, together with the
			// UserOrLocation object type.
			AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
			{
				FilterSettings = new TroopsFilterHelper.FilterSettings
				{
					OwnerId = AppModel.UserId,
					TargetId = _allianceCityId != null ? -_allianceCityId.Value : (long?) null,
					MapObjTypeId = MapObjectTypeId.UserOrLocation
				},
				
				Filter = new TroopsFilterHelper.Filter
				{
					CategoryFilter = TroopsFilterCategories.ThisUserAll,
					KindIdfilter = kindId
				},
				OrderId = orderId,
				SelectedSectorTroopsPayload = null,
				SelectedBunkerTroops = null
			});
		}
		/// <summary>
		/// Returns true when it has taken over the click: for a burn-level city it shows a Yes/No
		/// alert and runs action only on Yes. Returns false when the caller must act itself,
		/// including when no city id is set.
		/// </summary>
		private bool IsBurnLevel(System.Action action)
		{
			if (_allianceCityId == null)
			{
				return false;
			}

			var note = AppModel.LocationNotes[_allianceCityId.Value];
			if (AllianceCityHelper.IsBurnLevel(note) == false)
			{
				return false;
			}

			AppViewModel.Alerts.Open(PopupType.AlertPopup, new AlertPopupContext.State
			{
				Buttons = DialogResult.Yes | DialogResult.No,
				IsCancellable = true,
				Message = Localizer.Instance.Localize("popups-globalMapAllianceCityMenuContext-alerts-isNotBurnLevel"),
				OnDialogResult = result =>
				{
					if (result == DialogResult.Yes && action != null)
					{
						action();
					}
				}
			});

			return true;
		}

		private void SendAttack()
		{
			Send(TroopsOrderId.Attack, TroopsKindId.All);
		}

		public void OnMenuClick()
		{
			ShowMenu.Set(!ShowMenu);
		}

		public void OnAttackClick()
		{
			// Either the alert defers SendAttack until the Yes answer, or, when the city is not at
			// burn level, the form opens at once, so the attack is never sent twice.
			if(!IsBurnLevel(SendAttack))
			{
				SendAttack();
			}
		}

		public void OnIntelligence()
		{
			Send(TroopsOrderId.Intelligence, TroopsKindId.Recon);
		}

		public void OnClick()
		{	
			// Only the viewer's own alliance city leads anywhere; clicks on other cities are
			// ignored.
			if(!IsOwnCity)
			{
				return;
			}
			using(var user = AppModel.ReadUserOrUseCurrent())
			{
				// Trial members get a message box instead of the alliance city form.
				if(user.Alliance.UserIsTrial)
				{
					AppViewModel.Dialogs.OpenMessageBox(
						Localizer.Instance.Localize("forms-embassy-goToAllianceCity-userIsTrial"),
						DialogResult.Ok,
						true,
						null,
						null,
						null,
						false,
						ButtonColor.Red);
				}
				else
				{
					AppViewModel.Forms.Open(FormType.AllianceCityInfoForm, null);
				}	
			}
		}
		public void OnImageClick()
		{
			AppViewModel.Dialogs.OpenMessageBox(
				Localizer.Instance.Localize("controls-allianceCityAvatarPrefab-goToMapAlert"),
				DialogResult.Yes | DialogResult.No,
				true,
				(result) =>
				{
					// Only Yes opens the map at the position held in MapPos and then closes the
					// current form; any other answer does nothing.
					if(result != DialogResult.Yes)
						return;

					AppViewModel.MainScene.OpenMap(MapPos.GetPos(), GlobalMapContext.GlobalMapStates.Normal);
					AppViewModel.Forms.Close();
				}
				, 
				null, 
				null, 
				false,
				ButtonColor.Red);
		}
	}
}
