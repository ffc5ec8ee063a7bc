/*
 * Drives the global-map popup for a location, mostly mines. Refresh resolves the user's Location
 * for the note, derives the occupation state and owner details, and rebuilds the header and
 * mine-type index when the note changes. For mines, RefreshOnNormalized updates the expiry time
 * and remaining resources, and closes the popup once a dynamic mine is finished. Action methods
 * close the popup and open the troops-sending form from GetState, which subclasses can extend.
 * CollectMineResources runs a collect command and marks the context dirty on success.
 */
using System;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Locations.Mines;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Common;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.CommandCenter.Locations;
using Assets.ViewModel.Forms.CommandCenter.Locations;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Forms.TroopsSending;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Popups.GlobalMap;
using LocationProgressContext = Assets.ViewModel.Base.Forms.CommandCenter.Locations.LocationProgressContext;

namespace Assets.ViewModel.Base.Popups.GlobalMap
{
	public class GlobalMapLocationMenuContext : GlobalMapMenuContext<LocationNote>
	{
		/// <summary>
		/// Progress sub-context, chosen by the constructor. It is fed the location reference on
		/// every refresh and the note when the user owns the location.
		/// </summary>
		public readonly LocationProgressBaseContext LocationProgress;

		public GlobalMapLocationMenuContext()
			: this(new LocationProgressContext())
		{
		}

		public readonly Property<GlobalMapLocationContext.LocationView> View = new Property<GlobalMapLocationContext.LocationView>();
		public readonly IntProperty MineTypeIndex = new IntProperty();
		public readonly StringProperty ResourceCapacity = new StringProperty();
		public readonly StringProperty ExpireTime = new StringProperty();
		public readonly BoolProperty IsUserOwner = new BoolProperty();
		public readonly StringProperty OccupantName = new StringProperty();
		public readonly StringProperty OccupantAllianceName = new StringProperty();
		public readonly BoolProperty IsOccupied = new BoolProperty();
		public readonly AvatarContext Avatar = new AvatarContext();
		public readonly StringProperty ProductionSpeed = new StringProperty();
		public readonly IntProperty LocationState = new IntProperty();

		public GlobalMapLocationMenuContext(LocationProgressBaseContext progress)
		{
			LocationProgress = progress;
		}

		/// <summary>
		/// Stored as an int in LocationState.
		/// </summary>
		public enum States
		{
			Free,
			CapturedByCurrentUser,
			CapturedByEnemy,
			CapturedByFriend
		}

		protected override bool NullableState { get { return false; } }

		protected override void Subscribe(UserReadContext user)
		{
			// Periodic normalized refreshes are enabled only for mines, which is also the only
			// case RefreshOnNormalized handles.
			if (Note.IsMine)
				Subscriber.EnableOnNormalized(user);

			Avatar.AllianceEmblem.AllianceInfoOpening += ClosePopup;

			// Any unit state change triggers a refresh.
			Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			if (!Note.IsMine)
				return;

			var expireTime = AppModel.LocationNotes.GetLeftMineStopTime(Note);
			ExpireTime.Set(expireTime == null ? string.Empty : FormatHelper.GetDateTimeString(expireTime.Value,
				DateFormatModes.ThreeValues, false, false, false, false));

			var currentResources = Note.IsDynamicMine
				? LocationsHelper.GetMineResourcesCount(Note)
				: user.Locations.GetMineRemainingResources(Note);

			// The current amount is rounded to a whole number. For example, 1234.6 of 5000 shows
			// "1235/5000".
			ResourceCapacity.Set(string.Format("{0}/{1}", Math.Round(currentResources), Note.MineInfo.ResourceTotal));

			if (MustClosePopup(user, expireTime))
				ClosePopup();
		}

		/// <summary>
		/// Applies only to dynamic mines. A free mine closes when its stop time has passed. A mine
		/// held by the current user closes once collected resources reach the total, or when there
		/// is no stored collection stop time or it has passed. Mines held by anyone else never
		/// close the popup here.
		/// </summary>
		bool MustClosePopup(UserReadContext user, TimeSpan? expireTime)
		{
			if (!Note.IsDynamicMine)
				return false;

			if (!Note.OccupantUserId.HasValue)
			{
				if (expireTime.HasValue && expireTime.Value.TotalSeconds <= 0)
					return true;
			}
			else if (Note.OccupantUserId == AppModel.UserId)
			{
				if (!LocationRef.IsNull)
				{
					var location = LocationRef.Get(user);
					var collectedMineRes = user.Locations.GetDynamicMineCollectedResources(location);

					if (collectedMineRes >= Note.MineInfo.ResourceTotal)
						return true;
				}

				// _expareTime comes from the last Refresh and is null when the user has no
				// Location for this note.
				if (!_expareTime.HasValue || (_expareTime.Value - AppModel.ServerTime.UtcNow).TotalSeconds <= 0)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Collection stop time of the user's dynamic mine, computed in Refresh. MustClosePopup
		/// compares it against the server's UTC time.
		/// </summary>
		DateTime? _expareTime;

		/// <summary>
		/// Reference to the user's Location for the current note. It can wrap no location, so
		/// callers check IsNull before Get.
		/// </summary>
		protected UserRef<Location> LocationRef;

		protected override void Refresh(UserReadContext user)
		{
			// A new non-mine note only gets a placeholder header of Artifact kind, and the rest of
			// the refresh is skipped.
			if (!Note.IsMine && NoteChanged)
			{
				View.Set(new GlobalMapLocationContext.LocationView
					{
						Kind = MineKindId.Artifact
					});
				return;
			}

			// May be null when the user has no such location; the null checks below cover that.
			var location = user.Locations[Note.Id];
			LocationRef = new UserRef<Location>(user, location);
			LocationProgress.Set(LocationRef);

			Model.Gameplay.Common.Resources resKind;
			bool resDelivering;

			_expareTime = location == null ? default(DateTime?) : user.Locations.GetDynamicMineCollectionStopTime(location, out resKind, out resDelivering);

			IsOccupied.Set(Note.OccupantUserId.HasValue);
			// Starts as Free and only changes when the occupant's user note is available. An
			// occupied location whose occupant note is missing stays Free while IsOccupied is
			// true.
			var state = States.Free;
			if (Note.OccupantUserId.HasValue)
			{
				var userNote = AppModel.UserNotes[Note.OccupantUserId.Value];
				if (userNote != null)
				{
					Avatar.Set(userNote);
					IsUserOwner.Set(userNote.Id == user.Id);
					state = IsUserOwner ? States.CapturedByCurrentUser : States.CapturedByEnemy;
					// A foreign occupant who is in the current user's alliance is shown as a
					// friend instead of an enemy.
					if (user.Alliance.HasAlliance && state != States.CapturedByCurrentUser)
					{
						foreach (Model.Gameplay.Alliances.Data.AllianceMember member in user.Alliance.Membership.Members)
						{
							if (Note.OccupantUserId == member.UserId)
							{
								state = States.CapturedByFriend;
								break;
							}
						}
					}

					if (IsUserOwner)
					{
						// Production speed is rounded up and followed by the localized per-hour
						// unit. For example, a mining speed of 12.2 shows as "13" plus that unit.
						ProductionSpeed.Set(string.Format("{0} {1}",
							Math.Ceiling(location != null && location.IsDinamicMine
								? location.GameData.MineData.DynamicMineData.MiningSpeed
								: user.Locations.GetMineResourcePerHour(Note)),
							Localizer.Instance.Localize("forms-commandCenter-locationsMeasureUnitsPerHour")));
						LocationProgress.Set(Note);
					}

					OccupantName.Set(string.Format("{0} {1}", Localizer.Instance.Localize("controls-globalMapLocationMenu-occupiedByPlayer"), userNote.SectorName));
					// Cleared first, so an occupant without an alliance, or with an alliance note
					// that is not available, shows no alliance line.
					OccupantAllianceName.Set(string.Empty);

					if (userNote.AllianceId.HasValue)
					{
						var allianceNote = AppModel.AllianceNotes[userNote.AllianceId.Value];
						if (allianceNote != null)
							OccupantAllianceName.Set(string.Format("{0} {1}", Localizer.Instance.Localize("controls-globalMapLocationMenu-occupantAlliance"), allianceNote.Name));
					}
				}
			}
			else
				IsUserOwner.Set(false);
			LocationState.Set((int)state);

			if (NoteChanged)
			{
				var mineType = StaticData.Current.MineData.GetMineType(Note.MineInfo.TypeId);
				// Without a mine type, the header and index are left as they were and base.Refresh
				// is skipped.
				if (mineType == null)
					return;

				View.Set(new GlobalMapLocationContext.LocationView
				{
					Kind = mineType.Kind,
					LocationName = Note.IsDynamicMine ? mineType.TypeName : Note.Name,
					Level = mineType.Level.ToString(System.Globalization.CultureInfo.InvariantCulture),
					MapPos = LocationsHelper.GetMapPosString(Note.MapPos)
				});

				// Biochips mines take one index per level above the Biochips kind, so level 3 maps
				// to Biochips + 2. Other kinds use their kind value directly.
				var index = (int)(mineType.Kind == MineKindId.Biochips
					? mineType.Kind + (mineType.Level - 1)
					: mineType.Kind);
				MineTypeIndex.Set(index);
			}
			// Called last because the base clears NoteChanged, which the header block above still
			// needs to read.
			base.Refresh(user);
		}

		public void OnAttack()
		{
			DoAction(Model.Gameplay.Troops.TroopsOrderId.Occupation);
		}

		public void OnRaid()
		{
			DoAction(Model.Gameplay.Troops.TroopsOrderId.Attack);
		}

		public void OnReinforcement()
		{
			DoAction(Model.Gameplay.Troops.TroopsOrderId.Reinforcement);
		}

		public void OnIntelligence()
		{
			DoAction(Model.Gameplay.Troops.TroopsOrderId.Intelligence);
		}

		/// <summary>
		/// The popup is closed before the form opens. Subclasses shape the request by overriding
		/// GetState.
		/// </summary>
		public void DoAction(TroopsOrderId orderId)
		{
			ClosePopup();
			AppViewModel.Forms.Open(FormType.TroopsSendingForm, GetState(orderId));
		}

		protected virtual TroopsSendingContext.State GetState(TroopsOrderId orderId)
		{
			var state = new TroopsSendingContext.State
				{
					FilterSettings = new TroopsFilterHelper.FilterSettings
						{
							OwnerId = AppModel.UserId,
							TargetId = -NoteId,
							MapObjTypeId = Model.Gameplay.Units.MapObjectTypeId.UserOrLocation
						},
					Filter = new TroopsFilterHelper.Filter { CategoryFilter = TroopsFilterCategories.ThisUserAll },
					OrderId = orderId,
					SelectedBunkerTroops = null,
					SelectedSectorTroopsPayload = null,
					FromGlobalMap = true
				};
			return state;
		}

		public void CollectMineResources()
		{
			// Does nothing unless the progress context reports resources ready and a location is
			// known.
			if (!LocationProgress.AvailableToCollect || LocationRef.IsNull)
				return;

			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				new CollectMineResourcesCmd(LocationRef.Get(user))
					.IfOk(cmd => MarkAsDirty())
					.Execute();
			}
		}

		public override void ClosePopup()
		{
			Close(true);
		}
	}
}
