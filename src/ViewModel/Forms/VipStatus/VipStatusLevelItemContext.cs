/*
 * One row of the VIP level list. Set copies a static level record, together with the user's level
 * and points, into display properties: the points threshold text, current and achieved flags, and
 * a shortfall text. It then builds the row's bonus entries. A click toggles the row's bonuses and
 * reports its level to the parent's callback, which collapses the other rows. Disabling the row
 * collapses it.
 */
using System;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Forms.VipStatus
{
	public class VipStatusLevelItemContext : SimpleContext, ISettableContext<VipStatusLevelItemContext.Params>
	{
		/// <summary>
		/// Filled by the parent form. CallbackHandler is invoked on every click with this row's
		/// level.
		/// </summary>
		public struct Params
		{
			public VipLevelInfo LevleInfo;
			public int CurrentLevel;
			public int Points;
			public bool ShowBonuses;
			public Action<int> CallbackHandler;
		}
		
		private VipLevelInfo _levelInfo;
		public Action<int> CallbackHandler;
		
		private int _currentLevel;
		private int _points;
		
		public readonly Collection<VipStatusBonusItemContext> BonusItems = new Collection<VipStatusBonusItemContext>();
		
		public readonly BoolProperty ShowBonuses = new BoolProperty();
		
		public readonly IntProperty Level = new IntProperty();
		public readonly StringProperty LevelWithPoints = new StringProperty();
		public readonly StringProperty NotEnoughPoints = new StringProperty();
		
		public readonly BoolProperty CurrentLevel = new BoolProperty();
		public readonly IntProperty AchievedLevel = new IntProperty();

		/// <summary>
		/// Must run before OnItemClickHandler, which relies on _levelInfo and CallbackHandler set
		/// here.
		/// </summary>
		public void Set(Params data)
		{
			_levelInfo = data.LevleInfo;
			_currentLevel = data.CurrentLevel;
			_points = data.Points;
			ShowBonuses.Set(data.ShowBonuses);
			
			CallbackHandler = data.CallbackHandler;
			
			Level.Set(_levelInfo.Level);
			LevelWithPoints.Set(Localizer.Instance.Localize("forms-vipStatus-bonusInfo-levelTilteLabel", _levelInfo.PointsToGet));
			
			CurrentLevel.Set(_levelInfo.Level == _currentLevel);
			// 1 for levels at or below the user's level, otherwise 0. With current level 3, levels
			// 1 to 3 get 1 and level 4 gets 0.
			AchievedLevel.Set(_levelInfo.Level <= _currentLevel ? 1 : 0);
			
			// A negative value is the shortfall, shown as its absolute value. For example, 120
			// points against 200 needed gives -80 and a text showing 80. When there are enough
			// points, NotEnoughPoints is left unset.
			var pointsLeft = _points - _levelInfo.PointsToGet;
			if (pointsLeft < 0)
			{
				NotEnoughPoints.Set(
					Localizer.Instance.Localize("forms-vipStatus-bonusInfo-leftPointsToAchieveLevel", Math.Abs(pointsLeft)));
			}
			
			InitializeBobnuses();
		}

		/// <summary>
		/// The parent's OnEnabled re-expands the current level when its state has BonusesOpen.
		/// </summary>
		protected override void OnDisabled()
		{
			ShowBonuses.Set(false);
		}
		
		/// <summary>
		/// Appends one entry for each bonus greater than zero, in a fixed order. Values cast to int
		/// lose any fraction, so 2.5 would show as 2. Explanation holds a localization key, not
		/// display text.
		/// </summary>
		private void InitializeBobnuses()
		{
			if (_levelInfo.RobberyCountBonus > 0)
			{
				BonusItems.Add(new VipStatusBonusItemContext.Params
				{
					IconIndex = 14,
					BonusCounter = _levelInfo.RobberyCountBonus,
					Explanation = "forms_formVipBonusItemControl_robbery"
				});
			}
			if (_levelInfo.CapacityBonus > 0)
			{
				BonusItems.Add(new VipStatusBonusItemContext.Params
				{
					IconIndex = 4,
					BonusCounter = (int)_levelInfo.CapacityBonus,
					Explanation = "forms_formVipBonusItemControl_capacity"
				});
			}
			if (_levelInfo.CaravanCapacityBonus > 0)
			{
				BonusItems.Add(new VipStatusBonusItemContext.Params
				{
					IconIndex = 8,
					BonusCounter = _levelInfo.CaravanCapacityBonus,
					Explanation = "forms_formVipBonusItemControl_caravan"
				});
			}
			if (_levelInfo.TitaniteProductionAcceleration > 0)
			{
				BonusItems.Add(new VipStatusBonusItemContext.Params
				{
					BonusCounter = (int)_levelInfo.TitaniteProductionAcceleration,
					Explanation = "forms_formVipBonusItemControl_titanium"
				});
			}
			if (_levelInfo.UraniumProductionAcceleration > 0)
			{
				BonusItems.Add(new VipStatusBonusItemContext.Params
				{
					IconIndex = 1,
					BonusCounter = (int)_levelInfo.UraniumProductionAcceleration,
					Explanation = "forms_formVipBonusItemControl_uranium"
				});
			}
			if (_levelInfo.CreditsProductionAcceleration > 0)
			{
				BonusItems.Add(new VipStatusBonusItemContext.Params
				{
					IconIndex = 2,
					BonusCounter = (int)_levelInfo.CreditsProductionAcceleration,
					Explanation = "forms_formVipBonusItemControl_credits"
				});
			}
			if (_levelInfo.AttackBonus > 0)
			{
				BonusItems.Add(new VipStatusBonusItemContext.Params
				{
					IconIndex = 6,
					BonusCounter = (int)_levelInfo.AttackBonus,
					Explanation = "forms_formVipBonusItemControl_attack"
				});
			}
			if (_levelInfo.DefenseBonus > 0)
			{
				BonusItems.Add(new VipStatusBonusItemContext.Params
				{
					IconIndex = 7,
					BonusCounter = (int)_levelInfo.DefenseBonus,
					Explanation = "forms_formVipBonusItemControl_defence"
				});
			}
			if (_levelInfo.SpeedBonus > 0)
			{
				BonusItems.Add(new VipStatusBonusItemContext.Params
				{
					IconIndex = 3,
					BonusCounter = (int)_levelInfo.SpeedBonus,
					Explanation = "forms_formVipBonusItemControl_speed"
				});
			}
			if (_levelInfo.RaidSpeedBonus > 0)
			{
				BonusItems.Add(new VipStatusBonusItemContext.Params
				{
					IconIndex = 5,
					BonusCounter = (int)_levelInfo.RaidSpeedBonus,
					Explanation = "forms_formVipBonusItemControl_raidSpeed"
				});
			}
			if (_levelInfo.DailyQuestCountBonus > 0)
			{
				BonusItems.Add(new VipStatusBonusItemContext.Params
				{
					IconIndex = 9,
					BonusCounter = _levelInfo.DailyQuestCountBonus,
					Explanation = "forms_formVipBonusItemControl_dailyDailyQuestCount"
				});
			}
			if (_levelInfo.AllianceQuestCountBonus > 0)
			{
				BonusItems.Add(new VipStatusBonusItemContext.Params
				{
					IconIndex = 10,
					BonusCounter = _levelInfo.AllianceQuestCountBonus,
					Explanation = "forms_formVipBonusItemControl_dailyAllianceQuestCount"
				});
			}
			if (_levelInfo.VipQuestCountBonus > 0)
			{
				BonusItems.Add(new VipStatusBonusItemContext.Params
				{
					IconIndex = 11,
					BonusCounter = _levelInfo.VipQuestCountBonus,
					Explanation = "forms_formVipBonusItemControl_dailyVipQuestCount"
				});
			}
			// At most one auto-completion entry is added: daily only, or daily plus alliance.
			// Alliance auto-completion without daily adds none.
			if (_levelInfo.DailyQuestAutoCompletionEnabled && !_levelInfo.AllianceQuestAutoCompletionEnabled)
			{
				BonusItems.Add(new VipStatusBonusItemContext.Params
				{
					IconIndex = 12,
					Explanation = "forms_formVipBonusItemControl_dailyVipQuestAutocomplete"
				});
			}
			else if (_levelInfo.DailyQuestAutoCompletionEnabled && _levelInfo.AllianceQuestAutoCompletionEnabled)
			{
				BonusItems.Add(new VipStatusBonusItemContext.Params
				{
					IconIndex = 12,
					Explanation = "forms_formVipBonusItemControl_dailyVipQuestAutocomplete_ally"
				});
			}
			// The chat entry is added for every level and always comes last.
			BonusItems.Add(new VipStatusBonusItemContext.Params
			{
				IconIndex = 13,
				Explanation = "forms_formVipBonusItemControl_chat"
			});
		}

		/// <summary>
		/// The toggle happens before the callback, so the parent sees this row's new state while it
		/// collapses the others.
		/// </summary>
		public void OnItemClickHandler()
		{
			ShowBonuses.Set(!ShowBonuses);
			CallbackHandler.Invoke(_levelInfo.Level);
		}
	}
}
