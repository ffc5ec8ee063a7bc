/*
 * Shows a raid location from the user's raid data on the global map. Subscribe listens only to
 * changes of this location's Id, and OnRefresh updates the position and destroyed flag each time.
 * It rebuilds the view from the static raid type only when none exists yet or the note changed.
 * OpenMenu opens the raid menu and, during an active wizard, first advances it to the attack
 * button step.
 */
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.Wizard;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls.MainScene.Map
{
	public class GlobalMapRaidLocationContext : GlobalMapItemContext<RaidLocation>
	{
		public class RaidLocationView
		{
			/// <summary>
			/// Shared placeholder view used for destroyed locations and for unknown raid types.
			/// </summary>
			public static readonly RaidLocationView Empty = new RaidLocationView { Name = "<EMPTY>" } ;
			public RaidLocationTypeId Type;
			public int Level;
			public string Name;
			public bool IsAttacking;
            public bool IsStoryMission;
		}

		public readonly Property<RaidLocationView> View = new Property<RaidLocationView>();
		public readonly BoolProperty IsDestroyed = new BoolProperty();
		public readonly IntProperty LocationTypeIndex = new IntProperty();
		/// <summary>
		/// Whether the tutorial's pointer is shown on this location.
		/// </summary>
		public readonly BoolProperty ShowPointer = new BoolProperty();

		public GlobalMapRaidLocationContext() {}

		protected override void Subscribe(UserReadContext user)
		{
			// A context without a note has no Id to filter on, so nothing is subscribed.
			if (NoteId == -1)
				return;
			Subscriber.Enable<RaidLocation>(user.Raids.LocationChanged, rl => rl.Id == NoteId);
		}

		protected override void OnRefresh(UserReadContext user)
		{
			Position.Set(new MapPosStruct(Note.MapPos));
			IsDestroyed.Set(Note.Closed);
            // A closed location shows the placeholder and skips the type lookup, even when its
            // note is unchanged.
            if (IsDestroyed)
            {
                View.Set(RaidLocationView.Empty);
                return;
            }

			// The view is built once and rebuilt only when a different note is assigned.
			if (View.Value != null && !NoteChanged) return;

			RaidLocationType type = StaticData.GetRaidLocationType(Note.TypeId);
			if (type == null)
			{
				View.Set(RaidLocationView.Empty);
				return;
			}

			// Ordinary locations get index 0 and every other kind gets 1, so an attacking location
			// also gets 1.
			LocationTypeIndex.Set(type.KindId == RaidLocationKindId.Ordinary ? 0 : 1);

            View.Set(new RaidLocationView
			{
				Level = Note.Level,
				Type = Note.TypeId,
				Name = (string)type.Name,
				IsAttacking = type.KindId == RaidLocationKindId.Attacking,
                IsStoryMission = Note.StoryInfo != null
			});
		}

		public void TogglePointer(bool show)
		{
			ShowPointer.Set(show);
		}

		public override void OpenMenu()
		{
            // Closed locations open no menu.
            if (Note.Closed)
                return;
            
            // During the tutorial the wizard is first moved to the attack button step and its
            // popup is closed, so the raid menu opens without the wizard popup.
            if (AppViewModel.MainScene.Context.Wizard.HasAnActiveWizard)
            {
                AppViewModel.MainScene.Context.Wizard.ActiveWizard.SetWizardStep(WizardStep.RaidLocationAttackButton);
                AppViewModel.Popups.CloseSync(PopupType.WizardPopup);
            }
               
            
            AppViewModel.Popups.Open(PopupType.GlobalMapRaidLocationMenuPopup, Note);
		}
	}
}
