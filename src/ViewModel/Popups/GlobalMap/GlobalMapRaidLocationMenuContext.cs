/*
 * Popup view model for a raid location on the global map, fed a RaidLocation note. It subscribes
 * to raid location changes for this id. Each Refresh rebuilds the view, coordinates and strength
 * status, plus a reward list when the player's own raid data marks the location as a story step.
 * The action button closes the popup and opens troop sending with an attack or intelligence order
 * chosen by the location kind.
 */
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Forms.SideMissions;
using Assets.ViewModel.Forms.TroopsSending;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.TroopsSending;

namespace Assets.ViewModel.Popups.GlobalMap{
	public class GlobalMapRaidLocationMenuContext : GlobalMapMenuContext<RaidLocation> {
		public readonly Property<GlobalMapRaidLocationContext.RaidLocationView> View = new Property<GlobalMapRaidLocationContext.RaidLocationView>();
		public readonly IntProperty LocationTypeIndex = new IntProperty();
		public readonly StringProperty MapPos = new StringProperty();
		public readonly StringProperty Status = new StringProperty();

		public readonly BoolProperty IsSideMission = new BoolProperty();
		public readonly Collection<TrophyItemContext> RewardCollection = new Collection<TrophyItemContext>();

		protected override bool NullableState{
			get{ return false; }
		}

		protected override void Subscribe(UserReadContext user){
			// NoteId is -1 when there is no note; then nothing is subscribed.
			if (NoteId == -1) return;
			Subscriber.Enable(user.Raids.LocationChanged, rl => rl.Id == NoteId);
		}

		protected override void Refresh(UserReadContext user){
			var type = StaticData.GetRaidLocationType(Note.TypeId);
			// An unknown type stops the refresh before base.Refresh, so NoteChanged is not reset.
			if (type == null)
				return;

			View.Set(new GlobalMapRaidLocationContext.RaidLocationView{Level = Note.Level, Type = Note.TypeId, Name = type.Name, IsAttacking = type.KindId == RaidLocationKindId.Attacking});
			MapPos.Set(string.Format("{0}{1}; {2}{3}", Localizer.Instance.Localize("forms-common-mapPosX"), Note.MapPos.X, Localizer.Instance.Localize("forms-common-mapPosY"), Note.MapPos.Y));
			Status.Set(MakeStrengthString(Note.Strength));
			// 0 for attacking locations and 1 for all others.
			LocationTypeIndex.Set(View.Value.IsAttacking ? 0 : 1);
			var l = user.Raids.Locations.FirstOrDefault(location => location.Id == NoteId);
			// Reset on every refresh so a previous location's side mission flag and rewards do not
			// linger when the lookups below fail.
			IsSideMission.Set(false);
			RewardCollection.Set(new System.Collections.Generic.List<TrophyItemContext>());
			if (l != null) {
				IsSideMission.Set(l.StoryInfo != null);
				if (IsSideMission) {
					var story = StaticData.Current.RaidLocationStoryTypes.FirstOrDefault(storyType => storyType.StoryId == l.StoryInfo.StoryId);
					if (story != null) {
						var step = story.Steps.FirstOrDefault(s => s.StepId == l.StoryInfo.StepId);
						if (step != null) {
							// The step holds separate bonuses; the one matching the location's own
							// kind is shown.
							RaidLocationStoryBonus bonus = (l.KindId == (int) RaidLocationKindId.Attacking ? step.AttackingLocationBonus : step.DefensiveLocationBonus);
							RewardCollection.Set(RaidLocationRewardHelper.CreateTrophyItemContextList(bonus, false, false, false));
						}
					}
				}
			}
			base.Refresh(user);
		}

		/// <summary>
		/// Maps strength to text: 0 is closed, 1 to 4 give the level prefix plus that level's
		/// label, 5 is not checked, and any other value throws InvalidOperationException. For
		/// example, 3 gives the prefix followed by the level 3 label.
		/// </summary>
		private static string MakeStrengthString(int strength){
			switch (strength){
				case 0:
					return Localizer.Instance.Localize("forms-raidLocation-closed");
				case 1:
					return string.Format("{0} {1}", Localizer.Instance.Localize("forms-radar-raidLocation-strengthLevel"), Localizer.Instance.Localize("forms-radar-raidLocation-strengthLevel-1"));
				case 2:
					return string.Format("{0} {1}", Localizer.Instance.Localize("forms-radar-raidLocation-strengthLevel"), Localizer.Instance.Localize("forms-radar-raidLocation-strengthLevel-2"));
				case 3:
					return string.Format("{0} {1}", Localizer.Instance.Localize("forms-radar-raidLocation-strengthLevel"), Localizer.Instance.Localize("forms-radar-raidLocation-strengthLevel-3"));
				case 4:
					return string.Format("{0} {1}", Localizer.Instance.Localize("forms-radar-raidLocation-strengthLevel"), Localizer.Instance.Localize("forms-radar-raidLocation-strengthLevel-4"));
				case 5:
					return Localizer.Instance.Localize("forms-radar-raidLocation-strengthLevel-notChecked");
				default:
                    throw new System.InvalidOperationException("Error! Strength value must be between 1 and 5");
            }
		}

		public void OnActionClicked(){
			ClosePopup();
			// The popup is already closed before these checks, so an inactive app or a missing
			// view just dismisses it.
			if (!AppModel.IsActive || View.Value == null)
				return;

			AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State{
				FilterSettings = new TroopsFilterHelper.FilterSettings { OwnerId = AppModel.UserId, TargetId = NoteId, MapObjTypeId = MapObjectTypeId.RaidLocation },
				Filter = new TroopsFilterHelper.Filter { CategoryFilter = TroopsFilterCategories.ThisUserAll },
				OrderId = View.Value.IsAttacking ? TroopsOrderId.Attack : TroopsOrderId.Intelligence,
				FromGlobalMap = true
			});
		}

		public void ClosePopup(){
			// An active wizard's popup is closed synchronously before this popup.
			if (AppViewModel.MainScene.Context.Wizard.HasAnActiveWizard)
				AppViewModel.Popups.CloseSync(PopupType.WizardPopup);

			Close(true);
		}
	}
}
