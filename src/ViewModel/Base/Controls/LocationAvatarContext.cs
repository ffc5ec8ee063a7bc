/*
 * Shows an avatar for either a raid location or a mine location note, and turns a click into a
 * dialog that can open the map at that place. Each Set overload clears the field the other one
 * uses, so at most one source is held at a time, and OnAvatarClick checks the note first. A raid
 * location sets the level, the attack flag, the sprite name and the avatar index. A mine note sets
 * the mine level-type index and the avatar index from the static mine type. Expired dynamic mines,
 * closed raid locations, and the case where nothing was set each show an alert instead of a map
 * prompt.
 */
using Assets.Model.Base;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Raids;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms.Radar;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls
{
	public class LocationAvatarContext : SimpleContext
	{
		private RaidLocation _raidLocation;
		private LocationNote _locationNote;

		public readonly IntProperty Level = new IntProperty();
		public readonly IntProperty AvatarIndex = new IntProperty();
		public readonly StringProperty TextureName = new StringProperty();
		public readonly BoolProperty IsAttacking = new BoolProperty();
		public readonly StringProperty LevelMineTypeIndex = new StringProperty();

		public void Set(RaidLocation raidLocation)
		{
			if(raidLocation == null)
			{
				return;
			}

			// Clearing the note makes OnAvatarClick act on this raid location.
			_locationNote = null;
			_raidLocation = raidLocation;

			Level.Set(raidLocation.Level);
			IsAttacking.Set(raidLocation.KindId == RaidLocationKindId.Attacking);

			// The sprite name depends on the attack flag set just above, on whether the location
			// is closed, and on whether it has story info.
			TextureName.Set(raidLocation.TypeId.GetRaidLocationSpriteName(raidLocation.Closed, raidLocation.StoryInfo != null, IsAttacking));
			AvatarIndex.Set(raidLocation.TypeId.GetSpriteId());
		}

		public void Set(LocationNote locationNote)
		{
			if (locationNote == null || locationNote.MineInfo == null)
			{
				return;
			}

			_locationNote = locationNote;
			_raidLocation = null;

			var mineType = StaticData.Current.MineData.GetMineType(locationNote.MineInfo.TypeId);

			// When the mine type has no resource type, the note is still kept for clicks, but no
			// display values change.
			if (mineType.ResourceType == null)
			{
				return;
			}

			// The index is built from the mine kind, as an int, and the mine's level.
			LevelMineTypeIndex.Set(LocationsHelper.GetMineLevelTypeIndex((int)mineType.Kind, mineType.Level));
			AvatarIndex.Set((int)mineType.Kind);
			IsAttacking.Set(false);
		}

		public void OnAvatarClick()
		{
			if (_locationNote != null && _locationNote.MapPos != null)
			{
				// An expired dynamic mine gets only an OK alert and no map jump.
				if (_locationNote.IsDynamicMine && _locationNote.IsExpiredDynamicMine())
				{
					AppViewModel.Dialogs.OpenMessageBox(
						Localizer.Instance.Localize("controls-dynamicMineLocationAvatarPrefab-expiredLocation"),
						DialogResult.Ok,
						true,
						null,
						null,
						null,
						false,
						ButtonColor.Red
					);
				}
				else
				{
					AppViewModel.Dialogs.OpenMessageBox(
						_locationNote.IsDynamicMine ? Localizer.Instance.Localize("controls-dynamicMineLocationAvatarPrefab-goToMapAlert") : Localizer.Instance.Localize("controls-mineLocationAvatarPrefab-goToMapAlert"),
						DialogResult.Yes | DialogResult.No,
						true,
						delegate (DialogResult result)
						{
							// Any answer other than Yes does nothing. Yes opens the map at the
							// note's position in Normal state and then calls Forms.Close.
							if (result != DialogResult.Yes)
								return;

							AppViewModel.MainScene.OpenMap(_locationNote.MapPos, GlobalMapContext.GlobalMapStates.Normal);
							AppViewModel.Forms.Close();
						},
						null,
						null,
						false,
						ButtonColor.Red
					);
				}
			}
			else if (_raidLocation != null && !_raidLocation.Closed)
			{
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("controls-raidLocationAvatarPrefab-goToMapAlert"),
					DialogResult.Yes | DialogResult.No,
					true,
					delegate (DialogResult result)
					{
						if (result != DialogResult.Yes)
							return;

						AppViewModel.MainScene.OpenMap(_raidLocation.MapPos, GlobalMapContext.GlobalMapStates.Normal);
						AppViewModel.Forms.Close();
					},
					null,
					null,
					false,
					ButtonColor.Red
				);
			}
			else 
			{
				// Reached for a closed raid location, for a note without a map position, or when
				// nothing has been set. Each of these shows the raid-closed alert text.
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("controls-reportItem-raidLocationIsClosedAlert"),
					DialogResult.Ok,
					true,
					null,
					null,
					null,
					false,
					ButtonColor.Red
				);
			}
		}

	}
}
