/*
 * Drives the global-map popup for a city that belongs to an alliance. It fills the owner name,
 * emblem and level on refresh, and picks a button set: own alliance, foreign, or none. It also
 * gates the intelligence, attack, reinforcement and city-info actions behind alert checks. Each
 * action passes a list of Checks to HasAllerts, which asks TryGetAlert for the first failing check
 * and shows it in an Ok dialog. Most alerts simply block the action. The burn-level alert instead
 * lets the attack go ahead through a callback once the user presses Ok.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Common;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Forms.Embassy;
using Assets.ViewModel.Forms.Embassy.Emblem;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Forms.TroopsSending;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Popups.GlobalMap
{
	public class GlobalMapAllianceCityMenuContext : GlobalMapAllianceSectorMenuContext
	{
		/// <summary>
		/// Preconditions an action can ask for. TryGetAlert tests them in its own fixed order, not
		/// in the order of the array the caller passes.
		/// </summary>
		private enum Checks
		{
			WithoutAllianceCity,

			IsTrial,

			IsBeginner,

			IsAllianceDissolve,

			IsNotBurnLevel
		}



		/// <summary>
		/// Id of the current user's own alliance city, captured on each refresh and 0 when the user
		/// has none. The beginner check reads it to test the user's own novice protection.
		/// </summary>
		long _ownAllianceCityId;
		public readonly IntProperty Level = new IntProperty();

		public GlobalMapAllianceCityMenuContext()
		{
		}

		long AllianceId
		{
			// Falls back to 0 when the city has no alliance, but IsNoteAvailable already stops
			// Refresh for such notes before any of the overrides below run.
			get { return Note.CityInfo.AllianceId ?? 0; }
		}

		protected override bool IsNoteAvailable()
		{
			return Note.IsCity && Note.CityInfo.AllianceId.HasValue;
		}

		protected override bool IsViewChanged()
		{
			// The header is rebuilt only when none exists yet or the city's name differs from the
			// one shown, so ordinary refreshes keep the same view object.
			return View.Value == null || View.Value.Name != Note.Name;
		}

		protected override LocationView GetView()
		{
			return new LocationView
				{
					TowerId = AllianceId,
					Name = Note.Name,
					MapPos = LocationsHelper.GetMapPosString(Note.MapPos),
				};
		}

		protected override void OnRefresh(UserReadContext user)
		{
			Level.Set(Note.CityInfo.Level);
			// Stored before the alliance lookup so the beginner check has a value even when the
			// early return below is taken.
			_ownAllianceCityId = user.Alliance.City.Id ?? 0;
			AllianceNote allianceNote = AppModel.AllianceNotes[AllianceId];
			// The alliance note may not be available; the owner name is then blanked, and the
			// emblem keeps whatever it showed before.
			if (allianceNote == null)
			{
				OwnerName.Set(string.Empty);
				return;
			}

			AllianceEmblemData emblem = new AllianceEmblemData().Set(allianceNote.Logo, allianceNote.Id);
			AllianceEmblem.Set(emblem, allianceNote.Name);
			OwnerName.Set(allianceNote.Name);
		}

		protected override EmbassyContext.State GetStateToOpenEmbassy()
		{
			return new EmbassyContext.State
				{
					TabToOpen = StateIndex.Value == (int)ButtonStates.Own ? EmbassyContext.Tab.AllianceInfo : EmbassyContext.Tab.Alliances
				};
		}

		protected override ButtonStates GetButtonsState(UserReadContext user)
		{
			// The own-alliance test runs first, so the user's own alliance always gets the Own
			// buttons, even if its id also matches the static id checked next.
			if (user.Alliance.HasAlliance && AllianceId == user.Alliance.Id)
				return ButtonStates.Own;
			// The alliance matching BraredexAllianceId gets no buttons at all.
			if (StaticData.Current.BraredexAllianceId.HasValue
				&& StaticData.Current.BraredexAllianceId == AllianceId)
				return ButtonStates.HideAll;
			return ButtonStates.Foreigh;
		}

		/// <summary>
		/// Returns true with the localization key of the first failing check, or false with an
		/// empty key. doAction is set only by the burn-level check, marking an alert the user can
		/// confirm rather than one that blocks.
		/// </summary>
		bool TryGetAlert(out string key, out bool doAction, ICollection<Checks> checks)
		{
			key = string.Empty;
			doAction = false;
			// A null or empty check list never produces an alert.
			if (checks == null || checks.Count == 0)
				return false;
			// Trial is tested before every other check. For example, a trial user without an
			// alliance city gets the trial message, not the no-city one.
			if (checks.Contains(Checks.IsTrial) && AllianceCityHelper.IsUserTrial())
			{
				key = "popups-globalMapAllianceCityMenuContext-alerts-isTrial";
				return true;
			}
			if (checks.Contains(Checks.WithoutAllianceCity))
			{
				bool isHasUserAllianceCity;
				// The user context is read only for this flag and disposed right after by the
				// using block.
				using (var user = AppModel.ReadUserOrUseCurrent())
				{
					isHasUserAllianceCity = user.Alliance.City.HasAllianceCity;
				}
				if (!isHasUserAllianceCity)
				{
					key = "popups-globalMapAllianceCityMenuContext-alerts-hasntAllianceCity";
					return true;
				}
			}
			if (checks.Contains(Checks.IsBeginner))
			{
				// The target city's protection is tested before the user's own. If both are
				// protected, the target-side "beginner" key wins over "youBeginner".
				if (AppModel.LocationNotes.IsAllianceCitiesUnderNoviceProtection(new[] { Note.Id }))
				{
					key = "popups-globalMapAllianceCityMenuContext-alerts-beginner";
					return true;
				}
				if (AppModel.LocationNotes.IsAllianceCitiesUnderNoviceProtection(new[] { _ownAllianceCityId }))
				{
					key = "popups-globalMapAllianceCityMenuContext-alerts-youBeginner";
					return true;
				}
			}
			if (checks.Contains(Checks.IsAllianceDissolve))
			{
				if (AllianceCityHelper.IsAllianceDissolve(AllianceId))
				{
					key = "globalMap-allianceCity-dissolution-actionAlert";
					return true;
				}
			}
			if (checks.Contains(Checks.IsNotBurnLevel))
			{
				// This is the only branch that sets doAction, turning the alert into a
				// confirmation for the caller's callback.
				if (AllianceCityHelper.IsBurnLevel(Note))
				{
					key = "popups-globalMapAllianceCityMenuContext-alerts-isNotBurnLevel";
					doAction = true;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Shows the alert found by TryGetAlert and returns true so the caller aborts its normal
		/// path. The optional callback is deferred until the dialog closes.
		/// </summary>
		bool HasAllerts(ICollection<Checks> checks, Action onDialogResult = null)
		{
			bool doAction;
			string key;
			if (!TryGetAlert(out key, out doAction, checks))
				return false;
			AppViewModel.Alerts.Open(
				PopupType.Ok,
				new AlertPopupContext.State
					{
						Buttons = DialogResult.Ok,
						IsCancellable = true,
						Message = Localizer.Instance.Localize(key),
						OnDialogResult = result =>
							{
								// The callback runs only for doAction alerts that close with Ok.
								// Cancelling, or any blocking alert, leaves the action undone.
								if (doAction 
									&& result == DialogResult.Ok 
									&& onDialogResult != null)
									onDialogResult();
							}
					}
				);
			return true;
		}

		public void OnInCityClicked()
		{
			// Only the trial check guards opening the alliance city info form.
			if (HasAllerts(new[]
			               	{
			               		Checks.IsTrial,
			               	}))
				return;

			AppViewModel.Forms.Open(FormType.AllianceCityInfoForm, null);
		}

		public override void OnIntelligenceClicked()
		{
			if (HasAllerts(new[]
			               	{
			               		Checks.WithoutAllianceCity,
			               		Checks.IsTrial,
			               		Checks.IsBeginner,
			               		Checks.IsAllianceDissolve
			               	}))
				return;

			base.OnIntelligenceClicked();
		}

		public override void OnAttackClicked()
		{
			// SendAttack doubles as the dialog callback. If only the burn-level check fails, the
			// user sees the alert and the attack is sent after pressing Ok. If no check fails,
			// SendAttack runs directly below.
			if (HasAllerts(new[]
			               	{
			               		Checks.WithoutAllianceCity,
			               		Checks.IsTrial,
			               		Checks.IsBeginner,
			               		Checks.IsAllianceDissolve,
			               		Checks.IsNotBurnLevel
			               	},
			               SendAttack))
				return;
			SendAttack();
		}

		void SendAttack()
		{
			// Uses the Attack order with all troop kinds, unlike the base attack, which sends
			// Occupation.
			if (IsPreparationSucces())
				Send(TroopsOrderId.Attack, Model.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId.All);
		}

		public override void OnReinforcementClicked()
		{
			if (HasAllerts(new[]
			               	{
			               		Checks.IsTrial
			               	}))
				return;

			base.OnReinforcementClicked();
		}
	}
}
