/*
 * Builds one radar list row for a raid location and handles the row's actions. Set copies several
 * values into bindable properties: name, coordinates, rounded distance from the user, level,
 * sprite and a localized strength text. For story locations it also looks up the matching story
 * step in static data to fill the reward list. Set keeps the location id, map position and story
 * step in fields. Action, OnMoveToMap and OpenSideMission read those fields, so they act on a
 * location only after Set has accepted one.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using LocationsHelper = Assets.ViewModel.Base.Common.Misc.LocationsHelper;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Network;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Controls.MainScene;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Forms.SideMissions;
using Assets.ViewModel.Forms.TroopsSending;
using Assets.ViewModel.Popups;
using Assets.Views.Controls.MainScene.Map;
using Assets.Model.Base.Gameplay.Map;
using Assets.ViewModel.Base;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.Views.NGUI.Controls.MainScene.Map;

namespace Assets.ViewModel.Forms.Radar
{
	public class RaidLocationContext : SimpleContext, ISettableContext2<RaidLocation>
	{
		/// <summary>
		/// Inclusive range of strength values that Set and MakeStrengthStringAndForce accept.
		/// </summary>
		public const int MinStrengh = 1;

		public const int MaxStrengh = 5;

		/// <summary>
		/// Kept by Set so Action can aim the troops sending filter at this location.
		/// </summary>
		private long _raidLocationId;

		public readonly StringProperty Name = new StringProperty();

		/// <summary>
		/// Kept by Set for OnMoveToMap, which opens the map at this position.
		/// </summary>
		private MapPos _position;

		public readonly StringProperty TextureName = new StringProperty();

		public readonly StringProperty Coords = new StringProperty();

		public readonly StringProperty Range = new StringProperty();

		public readonly StringProperty Status = new StringProperty();

		public readonly IntProperty Level = new IntProperty();

		public readonly BoolProperty IsAttacking = new BoolProperty();
		/// <summary>
		/// Set by the list that shows the row last, so the view can drop its separator.
		/// </summary>
		public readonly BoolProperty IsLastInList = new BoolProperty();

		/// <summary>
		/// Filled by MakeStrengthStringAndForce: strengths 1 to 4 give the same number, and
		/// strength 5 gives 4.
		/// </summary>
		public readonly IntProperty Force = new IntProperty();

		public readonly BoolProperty IsSideMission = new BoolProperty();

		public readonly Collection<TrophyItemContext> RewardCollection = new Collection<TrophyItemContext>();

		/// <summary>
		/// Assigned only by Set for side missions, and only once the story type is found.
		/// OpenSideMission refuses to open while it is null.
		/// </summary>
		private RaidLocationStoryTypeStep _storyStep;

		public enum LocationForce
		{
			None,
			Low,
			LowerMiddle,
			UpperMiddle,
			High
		}

		void ISettableContext2<RaidLocation>.Set(UserReadContext user, RaidLocation raidLocation)
		{
			Set(user, raidLocation);
		}

		/// <summary>
		/// Returns null and changes no property when the user or location is null or the strength
		/// is outside 1 to 5, so callers must check the result. Otherwise it returns this. The
		/// range check must come first because MakeStrengthStringAndForce throws on any other
		/// strength.
		/// </summary>
		public RaidLocationContext Set(UserReadContext user, RaidLocation raidLocation)
		{
			RaidLocationContext result;
			if (raidLocation == null || user == null || raidLocation.Strength > 5 || raidLocation.Strength < 1)
			{
				result = null;
			}
			else
			{
				this._raidLocationId = raidLocation.Id;
				string text = Localizer.Instance.Localize("forms-radar-rangeValue");
				this._position = raidLocation.MapPos;
				this.Name.Set(raidLocation.Type.Name);
				this.Coords.Set(LocationsHelper.GetMapPosString(raidLocation.MapPos));
				// The distance is rounded to two decimals before it goes into the localized
				// template, so a distance of 12.3456 shows as 12.35.
				this.Range.Set(string.Format(text, Math.Round(UnitWrapperReadOnly.GetDistance(user.MapPos, raidLocation.MapPos), 2)));
				this.Level.Set(raidLocation.Level);
				this.Status.Set(raidLocation.Type.Description);
				// The sprite depends on four inputs: closed state, location type, whether the
				// location has story info, and whether it is attacking.
				this.TextureName.Set(GlobalMapUtils.GetRaidLocationSpriteName(raidLocation.Closed, (int)raidLocation.TypeId, raidLocation.StoryInfo != null, raidLocation.KindId == RaidLocationKindId.Attacking));
				this.Status.Set(this.MakeStrengthStringAndForce(raidLocation.Strength));
				this.IsAttacking.Set(raidLocation.KindId == RaidLocationKindId.Attacking);
				this.IsSideMission.Set(raidLocation.StoryInfo != null);
				bool isSideMission = this.IsSideMission;
				if (isSideMission)
				{
					// When no story type or step matches, Set returns this early and leaves the
					// reward list as it was.
					RaidLocationStoryType raidLocationStoryType = StaticData.Current.RaidLocationStoryTypes.FirstOrDefault((RaidLocationStoryType type) => type.StoryId == raidLocation.StoryInfo.StoryId);
					// Returning here also leaves _storyStep holding whatever an earlier Set
					// stored.
					if (raidLocationStoryType == null)
					{
						result = this;
						return result;
					}
					this._storyStep = raidLocationStoryType.Steps.FirstOrDefault((RaidLocationStoryTypeStep step) => step.StepId == raidLocation.StoryInfo.StepId);
					if (this._storyStep == null)
					{
						result = this;
						return result;
					}
					// Attacking locations show the step's attacking bonus, and every other kind
					// shows its defensive bonus.
					RaidLocationStoryBonus bonus = (raidLocation.KindId == RaidLocationKindId.Attacking) ? this._storyStep.AttackingLocationBonus : this._storyStep.DefensiveLocationBonus;
					this.RewardCollection.Set(RaidLocationRewardHelper.CreateTrophyItemContextList(bonus, false, false, false));
				}
				result = this;
			}
			return result;
		}

		/// <summary>
		/// Strengths 1 to 4 join the shared strength label with a per-level text. Strength 5 uses a
		/// single not-checked text. Any other value throws, which Set avoids by checking the range
		/// first.
		/// </summary>
		private string MakeStrengthStringAndForce(int strength)
		{
			string result;
			switch (strength)
			{
			case 1:
				this.Force.Set(1);
				result = string.Format("{0} {1}", Localizer.Instance.Localize("forms-radar-raidLocation-strengthLevel"), Localizer.Instance.Localize("forms-radar-raidLocation-strengthLevel-1"));
				break;
			case 2:
				this.Force.Set(2);
				result = string.Format("{0} {1}", Localizer.Instance.Localize("forms-radar-raidLocation-strengthLevel"), Localizer.Instance.Localize("forms-radar-raidLocation-strengthLevel-2"));
				break;
			case 3:
				this.Force.Set(3);
				result = string.Format("{0} {1}", Localizer.Instance.Localize("forms-radar-raidLocation-strengthLevel"), Localizer.Instance.Localize("forms-radar-raidLocation-strengthLevel-3"));
				break;
			case 4:
				this.Force.Set(4);
				result = string.Format("{0} {1}", Localizer.Instance.Localize("forms-radar-raidLocation-strengthLevel"), Localizer.Instance.Localize("forms-radar-raidLocation-strengthLevel-4"));
				break;
			case 5:
				this.Force.Set(4);
				result = Localizer.Instance.Localize("forms-radar-raidLocation-strengthLevel-notChecked");
				break;
			default:
				throw new InvalidOperationException("Error! Strength value must be between 1 and 5");
			}
			return result;
		}

		/// <summary>
		/// Does nothing while the app is inactive. With the raid location wizard active it only
		/// asks to move to the map. Otherwise it opens troops sending, filtered to this user's
		/// troops targeting this location: merge raids for attacking locations, resource transfer
		/// for the rest. Popups close in both cases.
		/// </summary>
		public void Action()
		{
			bool appInactive = !AppModel.IsActive;
			if (!appInactive)
			{
				bool raidLocationWizardActive = AppViewModel.MainScene.Context.Wizard.Utils.RaidLocationWizardActive;
				if (raidLocationWizardActive)
				{
					this.OnMoveToMap();
				}
				else
				{
					AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
					{
						FilterSettings = new TroopsFilterHelper.FilterSettings { OwnerId = AppModel.UserId, TargetId = this._raidLocationId, MapObjTypeId = MapObjectTypeId.RaidLocation },
						Filter = new TroopsFilterHelper.Filter { CategoryFilter = TroopsFilterCategories.ThisUserAll },
						OrderId = (this.IsAttacking ? TroopsOrderId.MergeRaids : TroopsOrderId.TransferResources)
					});
				}
				AppViewModel.CloseAllPopups();
			}
		}

		/// <summary>
		/// Only a Yes answer opens the map at the kept position and closes the current form. Any
		/// other result does nothing.
		/// </summary>
		public void OnMoveToMap()
		{
			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-raidLocationAvatarPrefab-goToMapAlert"), DialogResult.Yes | DialogResult.No, true, delegate(DialogResult result)
			{
				bool declined = result != DialogResult.Yes;
				if (!declined)
				{
					AppViewModel.MainScene.OpenMap(this._position, GlobalMapContext.GlobalMapStates.Normal);
					AppViewModel.Forms.Close();
				}
			}, null, DialogArg.ResultCloseTimer, null);
		}

		/// <summary>
		/// Opens only when three things hold: story raids are enabled, this row is a side mission,
		/// and a story step was found. On top of that, an opened story quest must have a completion
		/// for this story and step.
		/// </summary>
		public void OpenSideMission()
		{
			bool cannotOpen = !AppModel.Settings.Features.StoryRaidsEnabled || !this.IsSideMission || this._storyStep == null;
			if (!cannotOpen)
			{
				using (UserReadContext userReadContext = AppModel.ReadUserOrUseCurrent())
				{
					// _storyStep is set here: a side mission whose story type or step Set did not
					// find stops at the check above.
					QuestState questState = userReadContext.Quests.GetOpenedStoryQuests().FirstOrDefault((QuestState state) => state.Completions.FirstOrDefault((QuestCompletion completion) => completion.RaidLocation != null && completion.RaidLocation.StoryId == this._storyStep.StoryId && completion.RaidLocation.StepId == this._storyStep.StepId) != null);
					bool questMissing = questState == null;
					if (questMissing)
					{
						return;
					}
				}
				// Opened after the user read context is disposed; the form receives only the story
				// and step ids.
				AppViewModel.Forms.Open(FormType.SideMissionForm, new SideMissionContext.State
				{
					StoryId = this._storyStep.StoryId,
					StepId = this._storyStep.StepId
				});
			}
		}
	}
}
