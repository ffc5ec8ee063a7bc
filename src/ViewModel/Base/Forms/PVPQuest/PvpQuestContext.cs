/*
 * Drives the PvP quest form, where three child contexts back the Description, PersonalInfo and
 * Ratings tabs and the integer TabIndex picks which one is enabled. Every TabIndex change, whether
 * it comes from the view or from Refresh copying State.TabToOpen, runs TabIndexOnChange and
 * SetButtonsText. That keeps the saved state, the active child and both button captions in step.
 * The two button handlers dispatch to the current tab's child. A successful start on the
 * description tab makes the next refresh open the personal-info tab.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Misc;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.ViewModel.Base.Forms.Questinfo;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using UnityEngine;

namespace Assets.ViewModel.Base.Forms.PVPQuest
{
	public class PvpQuestContext : FormContext<PvpQuestContext.State>
	{
		public enum Tab
		{
			Description,
			PersonalInfo,
			Ratings
		}

		public class State
		{
			public Tab TabToOpen;
		}

		public readonly PvpQuestDescriptionContext DescriptionInfo = new PvpQuestDescriptionContext();
		public readonly PvpQuestPersonalInfoContext PersonalInfo = new PvpQuestPersonalInfoContext();
		public readonly PvpQuestRatingsContext Ratings = new PvpQuestRatingsContext();
		public readonly IntProperty TabIndex = new IntProperty();
		public readonly IntProperty GlobalMissionState = new IntProperty();
		public readonly StringProperty FirstButtonText = new StringProperty();
		public readonly StringProperty SecondButtonText = new StringProperty();
		public readonly BoolProperty UserParticipateInCollecting = new BoolProperty();

		/// <summary>
		/// The child context that is enabled now; it stays null until the first tab switch, which
		/// Refresh uses to force one.
		/// </summary>
		private IContext _currentTab;

		protected override void Initialize(UserReadContext user)
		{
			TabIndex.OnChange += SetButtonsText;
			TabIndex.OnChange += TabIndexOnChange;
			DescriptionInfo.OnPvpQuestStarted += PVPMissionStarted;
			// Without an active PvP event the title is left untouched, though the handlers above
			// are already attached.
			if (user.GlobalEvents.PvP == null)
			{
				return;
			}
			Quest quest = user.Quests[user.GlobalEvents.PvP.QuestId];
			if (quest != null)
			{
				TitleText.Set((string)quest.Name);
			}
		}

		private void PVPMissionStarted()
		{
			// Only the saved state changes here; the tab actually switches when the dirty form
			// refreshes and SetTabIndex copies it into TabIndex.
			CurrentState.TabToOpen = Tab.PersonalInfo;
			MarkAsDirty();
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Quests.QuestStateChanged, user.GlobalEvents.PvP);
		}

		protected override void Refresh(UserReadContext user)
		{
			QuestState pvpState = user.GlobalEvents.PvP;
			// Nothing is updated unless the first completion carries PvP data; Completions is
			// assumed to hold at least one entry.
			if (pvpState != null && pvpState.Completions != null && pvpState.Completions[0].PvP != null)
			{
				SetTabIndex();
				// If SetTabIndex did not lead to TabIndexOnChange running, no child is active yet,
				// so it is run directly to enable the saved tab.
				if (_currentTab == null)
				{
					TabIndexOnChange();
				}
				SetButtonsText();
				// A negative rating position is treated as not taking part.
				UserParticipateInCollecting.Set(AppModel.Ratings.PvpRatingPosition >= 0);
				GlobalMissionState.Set((int)pvpState.StateId);
			}
		}

		protected override void EnableChildren()
		{
			// Only the active tab is enabled with the form; the other two children stay off.
			if (_currentTab != null)
			{
				_currentTab.Enable();
			}
		}

		protected override void DisableChildren()
		{
			if (_currentTab != null)
			{
				_currentTab.Disable();
			}
		}

		private void SetButtonsText()
		{
			Tab tab = (Tab)(int)TabIndex;
			// Description is value 0, so that tab keeps whatever captions were set before.
			if (tab != 0)
			{
				FirstButtonText.Set(PvpQuestHelper.GetPvpFirstButtonText(tab));
				SecondButtonText.Set(PvpQuestHelper.GetPvpSecondButtonText(tab));
			}
		}

		private void SetTabIndex()
		{
			int tabIndex = (int)CurrentState.TabToOpen;
			// Applies the saved tab when it differs from TabIndex, or when no child has been
			// activated yet.
			if (tabIndex != TabIndex || _currentTab == null)
			{
				TabIndex.Set(tabIndex);
			}
		}

		private void TabIndexOnChange()
		{
			// Writes the index back into the state so a later refresh reapplies this tab rather
			// than an older one.
			CurrentState.TabToOpen = (Tab)(int)TabIndex;
			if (_currentTab != null)
			{
				_currentTab.Disable();
			}
			_currentTab = GetTabContext(CurrentState.TabToOpen);
			// An index outside the enum yields null and leaves no tab enabled.
			if (_currentTab != null)
			{
				_currentTab.Enable();
			}
			WizardManager.HandlePVPTab(CurrentState.TabToOpen);
		}

		private IContext GetTabContext(Tab tab)
		{
			switch (tab)
			{
			case Tab.Description:
				return DescriptionInfo;
			case Tab.PersonalInfo:
				return PersonalInfo;
			case Tab.Ratings:
				return Ratings;
			default:
				return null;
			}
		}

		public void OnClickFirstButton()
		{
			Tab tab = (Tab)(int)TabIndex;
			switch (tab)
			{
			case Tab.Ratings:
				Ratings.OnClickShowUserInRating();
				break;
			case Tab.PersonalInfo:
				PersonalInfo.OnClickGoOnMap();
				break;
			}
		}

		public void OnClickSecondButton()
		{
			Tab tab = (Tab)(int)TabIndex;
			switch (tab)
			{
			case Tab.Description:
				DescriptionInfo.OnPvpStart();
				break;
			case Tab.PersonalInfo:
				PersonalInfo.OnClickOpenNotes();
				break;
			case Tab.Ratings:
				Ratings.OnClickShowTop();
				break;
			}
		}
	}
}
