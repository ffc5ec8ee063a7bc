/*
 * Drives the dragon ability info form for the ability type in State.TypeId. It shows the ability's
 * level, the bonuses for the current and next level, its prerequisites, the research price and
 * time, the progress and the boost cost, and it handles the research, boost and cancel clicks.
 * Subscribe records the level and whether research is running, and only a running research enables
 * the normalized refresh, which re-runs just SetDynamicData (price, progress, boost). Refresh
 * fills everything through SetAbilityInfo and then resubscribes when the running state differs
 * from what Subscribe saw. Each command that changes the ability ends with
 * MarkAsDirtyAndResubscribe.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common;
using Assets.Model.Common;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Dragon;
using Assets.Model.Base.Gameplay.Dragon.Commands;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.Model;
using Assets.Model.Common.Logging;
using Assets.Model.Common.Misc;
using DateFormatModes = Assets.ViewModel.Base.Common.Misc.DateFormatModes;
using MiniBankHelper = Assets.ViewModel.Base.Common.Misc.MiniBankHelper;

namespace Assets.ViewModel.Base.Forms.Dragon
{
	public class DragonAbilityInfoContext : FormContext<DragonAbilityInfoContext.State>
	{
		public readonly IntProperty AbilityId = new IntProperty();
		
		/// <summary>
		/// Holds the number of researched levels, which is 0 when the ability was never researched.
		/// GetLevelInfo also uses it as the index of the next level in LevelInfos.
		/// </summary>
		public readonly IntProperty Level = new IntProperty();
		public readonly IntProperty MaxLevel = new IntProperty();
		
		
		public readonly StringProperty CommonDescription = new StringProperty();
		public readonly StringProperty Description = new StringProperty();
		
		public readonly IntProperty TreeNumber = new IntProperty();
		public readonly DragonBonusSelectionListItemContext CurrentBonus = new DragonBonusSelectionListItemContext();
		public readonly DragonBonusSelectionListItemContext NextBonus = new DragonBonusSelectionListItemContext();
		
		public readonly ContextList<DragonAbilityRequiredItemContext> RequiredObjects = new ContextList<DragonAbilityRequiredItemContext>();
		
		/// <summary>
		/// True only when the ability is at its last level and no research is running.
		/// </summary>
		public readonly BoolProperty IsDeveloped = new BoolProperty();
		/// <summary>
		/// LeftTime and StartValue are captured by ResetProgress: the seconds left, and the
		/// progress done as a fraction from 0 to 1.
		/// </summary>
		public readonly FloatProperty LeftTime = new FloatProperty();
		public readonly FloatProperty StartValue = new FloatProperty();
		public readonly BoolProperty ShowCancel = new BoolProperty(true);
		
		public readonly BoolProperty IsAvailable = new BoolProperty();
		public readonly ResourcesContext ResourcesPrice = new ResourcesContext();
		public readonly DragonResourcesContext DragonResourcesPrice = new DragonResourcesContext();

		public readonly StringProperty ConstructionSeconds = new StringProperty();

		public readonly BoolProperty InProgress = new BoolProperty(false);
		public readonly StringProperty DevelopTime = new StringProperty();
		public readonly IntProperty BoostCost = new IntProperty();
		public readonly BoolProperty GoldMoneyBoost = new BoolProperty();
		
		/// <summary>
		/// Blocks a second free boost command while the first one has not finished.
		/// </summary>
		private bool _isBoostCmdInProgress;
		/// <summary>
		/// Holds the level seen at Subscribe; SetAbilityInfo closes the form once the live level
		/// differs from it.
		/// </summary>
		private int _lastLevel;
		/// <summary>
		/// Records whether Subscribe enabled the normalized refresh; ResubscribeIfNeed compares it
		/// with the live state.
		/// </summary>
		private bool _isOnNormalize;

		public class State
		{
			public int TypeId;
			/// <summary>
			/// Set to true by prerequisite rows, so that closing this form returns to the form it
			/// was opened from.
			/// </summary>
			public bool OpenPreviousAfterResearch;
		}

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		
		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Dragon.OnChanged);

			_isOnNormalize = false;
			_lastLevel = 0;
			Ability ability = user.Dragon.GetAbility(CurrentState.TypeId);
			if (ability != null)
			{
				_lastLevel = ability.ConstructionInfo.Level;

				// Normalized refreshes are enabled only while research runs, since only then do
				// the time left and the progress keep changing.
				if (ability.ConstructionInfo.IsInProgress)
				{
					_isOnNormalize = true;
					Subscriber.EnableOnNormalized(user);
				}
			}
		}

		protected override void OnEnabled()
		{
			InProgress.Set(false);
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			SetDynamicData(user);
		}

		protected override void Refresh(UserReadContext user)
		{
			// Both checks run before any getter reads StaticData.Current or CurrentState.
			if (AppModel.IsActive && StaticData.Current == null)
			{
				Log.Error("Cannot init TechInfo without StaticData");
				CloseForm();
				return;
			}

			if (CurrentState == null)
			{
				Log.Error("CurrentState is null");
				CloseForm();
				return;
			}

			SetAbilityInfo(user);
			ResubscribeIfNeed(user);
		}

		private void ResubscribeIfNeed(UserReadContext user)
		{
			var ability = GetAbility(user);
			bool isOnNormalize = ability != null && ability.ConstructionInfo.IsInProgress;

			// The XOR is true only on a change. For example, if research started after Subscribe
			// (false versus true), resubscribing turns the normalized refresh on; when it ends,
			// resubscribing turns it off.
			if (_isOnNormalize ^ isOnNormalize)
			{
				MarkAsDirtyAndResubscribe();
			}
		}

		private void Clear()
		{
			RequiredObjects.Clear();
		}

		private void SetAbilityInfo(UserReadContext user)
		{
			Clear();
			
			Ability ability = GetAbility(user);
			if (ability != null)
			{
				// For example, the form was opened at level 2 and research finished at level 3, so
				// the form closes. The fields below are still filled after CloseForm.
				if (ability.ConstructionInfo.Level != _lastLevel)
					CloseForm();
			}
			
			TitleText.SetLocalizedValue("forms-dragonAbilityInfo-abilityTitle", GetAbilityType().Name);
			SetCommonData(user);
			SetBonusData(user);
			SetRequiredObjects(user);
			SetDynamicData(user);

			if (!MailHelper.ContainsFirstScrollReport(user))
				QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenAdviser, 4);
		}
		
		private void SetCommonData(UserReadContext user)
		{
			var ability = user.Dragon.GetAbility(CurrentState.TypeId);
			AbilityType abilityType = GetAbilityType();

			// This must run before SetDynamicData, because GetLevelInfo and the GetMissing helpers
			// read Level. RefreshOnNormalized reuses the Level left by the last full Refresh.
			Level.Set(ability == null ? 0 : ability.ConstructionInfo.Level);
			MaxLevel.Set(abilityType.LevelInfos.Count);
			IsDeveloped.Set(ability != null && ability.ConstructionInfo.Level == MaxLevel.Value && !ability.ConstructionInfo.IsInProgress);

			AbilityId.Set(CurrentState.TypeId);

			Description.Set(abilityType.Description);
			TreeNumber.Set((int)abilityType.TreeId);
		}

		private void SetBonusData(UserReadContext user)
		{
			var ability = user.Dragon.GetAbility(CurrentState.TypeId);
			AbilityType abilityType = GetAbilityType();
			
			int currentLevel = ability == null ? 0 : ability.ConstructionInfo.Level;
			bool hasBonus = currentLevel >= 0;
			// With no levels researched both bonus panels get an empty state; NextBonus at
			// max level gets an empty state with only the constructor argument.
			if (hasBonus)
			{
				CurrentBonus.Set(user,
					currentLevel > 0
						? new DragonBonusSelectionListItemContext.SelectionState(0)
						{
							TypeId = CurrentState.TypeId,
							LevelInfoByForce = currentLevel,
						}
						: new DragonBonusSelectionListItemContext.SelectionState(0));

				// For example, with 5 levels and level 2 researched, CurrentBonus shows level 2
				// and NextBonus shows level 3.
				NextBonus.Set(user,
					currentLevel > 0 && currentLevel < abilityType.LevelInfos.Count
						? new DragonBonusSelectionListItemContext.SelectionState(1)
						{
							TypeId = CurrentState.TypeId,
							LevelInfoByForce = currentLevel+1
						}
						: new DragonBonusSelectionListItemContext.SelectionState(1));
			}
		}

		private void SetRequiredObjects(UserReadContext user)
		{
			RequiredObjects.Set(user.Dragon.GetRequiredAbilities(CurrentState.TypeId));
		}

		private void SetDynamicData(UserReadContext user)
		{
			SetPriceData(user);
			SetProgress(user);
			SetBoostData(user);
		}

		private void SetPriceData(UserReadContext user)
		{
			var ability = user.Dragon.GetAbility(CurrentState.TypeId);
			AbilityType abilityType = GetAbilityType();

			bool hasRequired = user.Dragon.HasRequired(CurrentState.TypeId);
			// Research is possible when the ability was never started, or when it is below its
			// last level and nothing is running on it.
			bool canResearch = ability == null || (ability.ConstructionInfo.Level < ability.AbilityType.LevelInfos.Count && !ability.ConstructionInfo.IsInProgress);
			// A true result from HasRequired makes the ability unavailable, whatever canResearch
			// says.
			bool canConstruct = hasRequired ? false : canResearch;
			// Levels count from 1 but LevelInfos counts from 0, so the current level count indexes
			// the next level. Level 2 of 5 reads LevelInfos[2], the third level. canResearch keeps
			// this index below Count.
			int nextLevel = ability != null ? ability.ConstructionInfo.Level : 0;

			IsAvailable.Set(canConstruct);
			// When the ability is unavailable, the time and price fields are not updated and keep
			// their earlier values.
			if (canConstruct)
			{
				AbilityTypeLevelInfo nextLevelInfo = abilityType.LevelInfos[nextLevel];
				TimeSpan nextLevelTime = user.Dragon.GetAbilityImprovementTime(nextLevelInfo);
				ConstructionSeconds.Set(FormatHelper.GetDateTimeString(nextLevelTime, DateFormatModes.Short, false, false, false, false));
				ResourcesPrice.Set(nextLevelInfo.ImprovementPrice.Resources, string.Empty, GetMissingResources(user));
				DragonResourcesPrice.Set(nextLevelInfo.ImprovementPrice.DragonResources, string.Empty, GetMissingDragonResources(user),
					(int)nextLevelInfo.ImprovementPrice.DragonPoints, GetMissingDragonPoints(user));
			}
		}

		private void SetBoostData(UserReadContext user)
		{
			var ability = user.Dragon.GetAbility(CurrentState.TypeId);
			if (ability == null || !ability.ConstructionInfo.IsInProgress)
				return;

			Resources boostCost = user.Shop.GetInstantObjectPrice(BoostTypeId.InstantDragonAbility, CurrentState.TypeId);
			if (boostCost != null)
			{
				BoostCost.Set((int)boostCost.GoldMoney);
				// The gold quick boost is offered only when the user has no time-boost items.
				// Otherwise OnBoostClick opens the boost form.
				GoldMoneyBoost.Set(boostCost.GoldMoney > 0 && !BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems));
			}
			else
			{
				Log.Error("boostCost is null");
				BoostCost.Set(0);
				GoldMoneyBoost.Set(false);
			}
		}

		private void SetProgress(UserReadContext user)
		{
			var ability = user.Dragon.GetAbility(CurrentState.TypeId);
			bool isInProgress = ability != null && ability.ConstructionInfo.IsInProgress;
			// ResetProgress runs only when Set returns true. OnEnabled clears InProgress first, so
			// a research already running when the form is enabled moves it from false to true
			// again.
			if (InProgress.Set(isInProgress))
				ResetProgress(user);

			ShowCancel.Set(user.Shop.GetCancelTimeLeftSeconds(ability).HasValue);
			// A remaining time is shown only when both times are known and at least one second
			// remains; otherwise the text is emptied.
			if (ability != null && ability.ConstructionInfo.ConstructionStartTime.HasValue &&
				ability.ConstructionInfo.LeftTime.HasValue && ability.ConstructionInfo.LeftTime.Value.TotalSeconds >= 1)
				DevelopTime.Set(FormatHelper.GetDateTimeString(ability.ConstructionInfo.LeftTime.Value, DateFormatModes.Short, true, false, false, false));
			else
				DevelopTime.Set(string.Empty);
		}

		private void ResetProgress(UserReadContext user)
		{
			var ability = user.Dragon.GetAbility(CurrentState.TypeId);
			if (ability != null
				&& ability.ConstructionInfo.LeftTime != null
				&& ability.ConstructionInfo.Progress != null)
			{
				// Progress is a percentage, so 40 becomes 0.4.
				StartValue.Set(ability.ConstructionInfo.Progress.Value / 100f);
				LeftTime.Set((float)ability.ConstructionInfo.LeftTime.Value.TotalSeconds);
			}
			else
			{
				StartValue.Set(0);
				LeftTime.Set(0);
			}
		}
		
		private void CloseForm()
		{
			if (CurrentState.OpenPreviousAfterResearch)
				AppViewModel.Forms.OpenPrevious();
			else
				AppViewModel.Forms.Close();
		}

		private bool CheckResearchAvailability(UserReadContext user)
		{
			Resources cost = GetLevelInfo().ImprovementPrice.Resources;

			// This returns true when something is missing and a popup was opened, and the research
			// stops there.
			if (MiniBankHelper.TryOpenMissingResourcesPopup(cost, GetMissingDragonResources(user), GetMissingDragonPoints(user), MissingResourcesMode.VariaResourcesInfo, null))
				return false;

			// If any dragon ability is already being researched, a new research is refused with a
			// popup.
			if (user.Dragon.Abilities.Any(a => a.ConstructionInfo.IsInProgress))
			{
				AppViewModel.Popups.Open(PopupType.ConstructionAvailabilityPopup, new ConstructionAvailabilityContext.State
				{
					AbilityType = GetAbilityType()
				});
				return false;
			}
			return true;
		}

		private Ability GetAbility(UserReadContext user)
		{
			return user.Dragon.GetAbility(CurrentState.TypeId);
		}
		
		private AbilityType GetAbilityType()
		{
			return StaticData.Current.DragonAbilitiesData.GetAbilityType(CurrentState.TypeId);
		}

		private AbilityTypeLevelInfo GetLevelInfo()
		{
			AbilityType abilityType = GetAbilityType();
			// For example, with 5 level infos, Level 5 is past the last entry and yields null.
			if (abilityType.LevelInfos.Count <= Level)
			{
				Log.Error("Level is out of levelInfo list");
				return null;
			}
			return abilityType.LevelInfos[Level];
		}

		private Resources GetMissingResources(UserReadContext user)
		{
			AbilityTypeLevelInfo levelInfo = GetLevelInfo();
			Resources cost = levelInfo.ImprovementPrice.Resources;
			if (cost != null && !user.Resources.IsEnough(cost))
			{
				// This works on a clone of the price. For example, if it costs 100 of a resource
				// and the user has 60, the missing amount is 40. It returns null when the user has
				// enough.
				return levelInfo.ImprovementPrice.Resources.Clone().Substract(user.Resources.Raw);
			}
			return null;
		}

		private DragonResources GetMissingDragonResources(UserReadContext user)
		{
			AbilityTypeLevelInfo levelInfo = GetLevelInfo();
			DragonResources cost = levelInfo.ImprovementPrice.DragonResources;
			if (cost != null && !user.Dragon.IsEnough(cost))
			{
				return levelInfo.ImprovementPrice.DragonResources.Clone().Substract(user.Dragon.Resources);
			}
			return null;
		}

		private int GetMissingDragonPoints(UserReadContext user)
		{
			AbilityTypeLevelInfo levelInfo = GetLevelInfo();
			if (levelInfo == null)
				return 0;
			// The cast truncates, and a surplus becomes 0. A cost of 30 with 10 points gives 20;
			// with 45 points it gives 0.
			int missingPoints = (int)(levelInfo.ImprovementPrice.DragonPoints - user.Dragon.Points);
			return missingPoints <= 0 ? 0 : missingPoints;
		}

		#region Handlers
		public void OnBuyClick()
		{
			// The read scope ends before the command executes, so the command runs with the user
			// no longer held.
			using (var user = AppModel.ReadUser())
			{
				if (!CheckResearchAvailability(user))
					return;
			}

			ImproveAbilityCmd cmd = new ImproveAbilityCmd(CurrentState.TypeId);
			// Resubscribing after the command refreshes the form and turns on the normalized
			// refresh for the research that has started.
			cmd.IfFinished(c => MarkAsDirtyAndResubscribe());
			cmd.Execute();
		}

		public void OnBoostClick()
		{
			UserRef<Ability> ability;
			Resources boostCost;

			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				ability = new UserRef<Ability>(user, user.Dragon.GetAbility(CurrentState.TypeId));
				boostCost = user.Shop.GetInstantObjectPrice(BoostTypeId.InstantDragonAbility, CurrentState.TypeId);
			}

			// A price of zero or less is a free boost, sent directly with the guard flag set until
			// the command finishes.
			if (boostCost.GetAny() <= 0)
			{
				if (_isBoostCmdInProgress)
					return;

				_isBoostCmdInProgress = true;
				new BuyAbilityBoostCmd(ability).IfFinished(cmd =>
				{
					_isBoostCmdInProgress = false;
				}).Execute();
			}
			else if (GoldMoneyBoost.Value)
			{
				// A gold boost is first confirmed through the mini bank, and the command runs only
				// from the OK callback.
				MiniBankHelper.ValidatePurchase(
					new MiniBankHelper.Params
					{
						Price = boostCost,
						OnOkCallback = new BuyAbilityBoostCmd(ability).Execute
					});
			}
			else
			{
				// When the user has time-boost items, the boost form opens instead so they can be
				// used.
				AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(ability));
			}
		}

		public void OnCancelClick()
		{
			CancelImproveAbilityCmd cmd = new CancelImproveAbilityCmd(CurrentState.TypeId);
			// Resubscribing after the cancel stops the normalized refresh once nothing is running.
			cmd.IfFinished(c => MarkAsDirtyAndResubscribe());
			cmd.Execute();
		}
		#endregion
	}
}
