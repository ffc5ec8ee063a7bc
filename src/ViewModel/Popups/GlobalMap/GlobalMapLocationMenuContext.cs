/*
 * Popup view model for a location selected on the global map, built on GlobalMapMenuContext and
 * fed a LocationNote. Refresh fills the view, occupant and alliance data, plus production data for
 * the player's own mine. Mines also subscribe to normalized updates, so RefreshOnNormalized keeps
 * the expiry time, remaining resources and progress current. The action methods close the popup
 * and open the troop sending form with an order. Collecting resources marks the context dirty on
 * success so the next refresh re-reads it.
 */
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Locations.Mines;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Forms.CommandCenter.Locations;
using Assets.ViewModel.Forms.TroopsSending;
using Assets.Model.Common;
using System;

namespace Assets.ViewModel.Popups.GlobalMap
{
	public class GlobalMapLocationMenuContext : GlobalMapMenuContext<LocationNote>
	{
		public readonly Property<GlobalMapLocationContext.LocationView> View = new Property<GlobalMapLocationContext.LocationView>();
		public readonly IntProperty MineTypeIndex = new IntProperty();
		public readonly StringProperty ResourceCapacity = new StringProperty();
		public readonly StringProperty ExpireTime = new StringProperty();
		public readonly BoolProperty IsUserOwner = new BoolProperty();
		public readonly StringProperty OccupantName = new StringProperty();
		public readonly StringProperty OccupantAllianceName = new StringProperty();
		public readonly BoolProperty IsOccupied = new BoolProperty();
		public readonly AvatarContext Avatar = new AvatarContext();
		public readonly LocationProgressContext LocationProgress = new LocationProgressContext();
		public readonly StringProperty ProductionSpeed = new StringProperty();

		/// <summary>
		/// Player's own location with the note's id, looked up on each Refresh; resource collection
		/// and the progress display need it and skip when it is null.
		/// </summary>
		private Location _currentLcoation;

		protected override bool NullableState
		{
			get { return false; }
		}

		protected override void Subscribe(UserReadContext user)
		{
			if (Note.IsMine)
				Subscriber.EnableOnNormalized(user);
			// Opening alliance info from the emblem closes this popup first.
			Avatar.AllianceEmblem.AllianceInfoOpening += ClosePopup;
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			if (!Note.IsMine) return;
			var mineLeftTime = AppModel.LocationNotes.GetLeftMineStopTime(Note);
			if (mineLeftTime.HasValue) ExpireTime.Set(DateFormatHelper.GetDateTimeString(mineLeftTime.Value, DateFormatModes.Full, false, false));
			// Remaining resources use Math.Round's default to-even rule, e.g. 1234.6 of 5000 shows
			// "1235/5000" and 10.5 shows "10".
			ResourceCapacity.Set(string.Format("{0}/{1}", Math.Round(user.Locations.GetMineRemainingResources(Note)), Note.MineInfo.ResourceTotal));
			if (IsUserOwner.Value && _currentLcoation != null)
				LocationProgress.Set(user, _currentLcoation);
		}

		protected override void Refresh(UserReadContext user)
		{
			// A non-mine note only gets a fixed Artifact view when it has just changed; this early
			// return skips base.Refresh, so NoteChanged is not reset here.
			if (!Note.IsMine && NoteChanged)
			{
				View.Set(new GlobalMapLocationContext.LocationView { Kind = MineKindId.Artifact });
				return;
			}
			else
			{
				var mineType = StaticData.Current.MineData.GetMineType(Note.MineInfo.TypeId);
				_currentLcoation = user.Locations[Note.Id];
				if (Note.OccupantUserId.HasValue)
				{
					UserNote userNote = AppModel.UserNotes[Note.OccupantUserId.Value];
					// When the occupant's note is not found, the occupant fields keep their
					// previous values.
					if (userNote != null)
					{
						Avatar.Set(userNote);
						IsOccupied.Set(true);
						IsUserOwner.Set(userNote.Id == user.Id);
						if (IsUserOwner.Value)
						{
							// Rates round up, e.g. 12.1 per hour shows as 13 followed by the
							// localized units text.
							ProductionSpeed.Set(string.Format("{0} {1}", Math.Ceiling(user.Locations.GetMineResourcePerHour(Note)), Localizer.Instance.Localize("forms-commandCenter-locationsMeasureUnitsPerHour")));
							LocationProgress.Set(Note);
						}
						OccupantName.Set(string.Format("{0} {1}", Localizer.Instance.Localize("controls-globalMapLocationMenu-occupiedByPlayer"), userNote.SectorName));
						// Cleared first so an alliance name from a previous note disappears when
						// the occupant has no alliance or its note is missing.
						OccupantAllianceName.Set(string.Empty);
						if (userNote.AllianceId.HasValue)
						{
							AllianceNote allianceNote = AppModel.AllianceNotes[userNote.AllianceId.Value];
							if (allianceNote != null)
							{
								OccupantAllianceName.Set(string.Format("{0} {1}", Localizer.Instance.Localize("controls-globalMapLocationMenu-occupantAlliance"), allianceNote.Name));
							}
						}
					}
				}
				else
				{
					IsUserOwner.Set(false);
					IsOccupied.Set(false);
				}
				if (NoteChanged)
				{
					var type = StaticData.Current.MineData.GetMineType(Note.MineInfo.TypeId);
					// Without a mine type nothing else is updated and base.Refresh is skipped.
					if (type == null) return;
					View.Set(new GlobalMapLocationContext.LocationView
					{
						Kind = type.Kind,
						LocationName = Note.Name,
						Level = mineType.Level.ToString(System.Globalization.CultureInfo.InvariantCulture),
						MapPos = string.Format("{0} {1}; {2} {3}", Localizer.Instance.Localize("forms-common-mapPosX"), Note.MapPos.X, Localizer.Instance.Localize("forms-common-mapPosY"), Note.MapPos.Y)});
					// Biochips mines leave MineTypeIndex at its previous value.
					if (type.Kind!=MineKindId.Biochips)
						MineTypeIndex.Set((int)type.Kind);
					
				}
			}
			base.Refresh(user);
		}

		public void OnAttack()
		{
			DoAction(TroopsOrderId.Occupation);
		}

		public void OnReinforcement()
		{
			DoAction(TroopsOrderId.Reinforcement);
		}

		public void OnIntelligence()
		{
			DoAction (TroopsOrderId.Intelligence);
		}

		public void DoAction(TroopsOrderId orderId)
		{
			ClosePopup();
			// TargetId is the note id negated, e.g. note 42 is sent as -42.
			AppViewModel.Forms.Open (FormType.TroopsSendingForm, new TroopsSendingContext.State { FilterCategory = TroopsFilterCategories.ThisUserAll, OrderId = orderId, TargetId = -NoteId, FromGlobalMap = true });
		}

		public void CollectMineResources()
		{
			if (_currentLcoation!=null)
				new CollectMineResourcesCmd(_currentLcoation)
					.IfOk(cmd =>
					{
						// Marking dirty triggers a later Refresh so the collected amounts show up.
						MarkAsDirty();
					})
					.Execute();
		}

		public void ClosePopup()
		{
			Close(true);
		}
	}
}
