/*
 * Builds the VIP status explanation form. Initialize reads the user's VIP level and points, sets
 * flags for the lowest level, the highest level and an active status, and fills a list of
 * per-level item contexts from static VIP data. While a status is active, the normalized refresh
 * updates a remaining-time string and turns itself off once that time runs out. Clicked level
 * items call back into RefreshVipStatusLevelList, so only one level keeps its bonuses expanded.
 * Two handlers open the black market form; one of them first shows a message box when a status is
 * already active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.VipStatus
{
	public class VipStatusExplanationContext : FormContext<VipStatusExplanationContext.State>
	{
		/// <summary>
		/// Form state. BonusesOpen decides whether the current level's item shows its bonuses, both
		/// when the list is built and when the form is enabled again.
		/// </summary>
		public class State
		{
			public bool BonusesOpen;
		}
		
		/// <summary>
		/// Captured once in Initialize and copied into every level item's Params.
		/// </summary>
		private int _currentLevel;
		private int _points;
		
		public readonly Collection<VipStatusLevelItemContext> VipStatusLevels = new Collection<VipStatusLevelItemContext>();
		
		public readonly BoolProperty VipMaxLevel = new BoolProperty();
		public readonly BoolProperty MinLevel = new BoolProperty();
		
		public readonly BoolProperty VipStatusActive = new BoolProperty();
		public readonly StringProperty StatusActivationTime = new StringProperty();
		
		public readonly IntProperty ScrollToIndex = new IntProperty();
		
		protected override void Initialize(UserReadContext user)
		{
			// When the feature is off or VIP data is missing, nothing else is set up, so the
			// title, flags and list keep their defaults.
			if(!AppModel.Settings.Features.VipEnabled || !user.Vip.HasData)
				return;
			
			TitleText.SetLocalizedValue("forms-vipStatusExplanation-headerTitle");
			
			_currentLevel = user.Vip.VipLevel;
			// The scroll target is the level number itself, not a position worked out from the
			// filtered list.
			ScrollToIndex.Set(_currentLevel);
			_points = user.Vip.VipPoints;
			
			MinLevel.Set(_currentLevel == 0);
			// The last valid index counts as the maximum level. For example, with 11 static
			// entries, level 10 or above sets the flag.
			VipMaxLevel.Set(_currentLevel >= StaticData.Current.VipData.VipLevels.Count-1);
			VipStatusActive.Set(user.Vip.ActiveState != null);
			
			if (VipStatusActive.Value)
			{
				// RefreshOnNormalized reads ActiveState.EndTime, so the subscription is only
				// enabled while a status exists.
				Subscriber.EnableOnNormalized();
			}
			
			user.Vip.VipLevelChanged.Subscribe(OnVipLevelChagedHandler);
			
			// The iterator runs here. Each item's ShowBonuses is taken from CurrentState as it
			// stands at this moment.
			VipStatusLevels.Set(GetVipLevelItemList());
			
			if(!AppModel.IsActive)
				MarkAsDirty();
		}
		
		/// <summary>
		/// The remaining time is EndTime minus the server's UTC now. For example, 1 h 30 min 20 s
		/// left is formatted without seconds. At zero or below, the flag is cleared and the
		/// subscription is disabled, so this method stops running.
		/// </summary>
		protected override void RefreshOnNormalized(UserReadContext user)
		{
			var timeLeft = user.Vip.ActiveState.EndTime - AppModel.ServerTime.UtcNow;
			
			if(timeLeft.TotalMilliseconds <= 0)
			{
				VipStatusActive.Set(false);
				Subscriber.DisableOnNormalized();
				return;
			}
			
			var timeStr = DateFormatHelper.GetDateTimeString(timeLeft, DateFormatModes.WithoutSeconds, false);
			
			StatusActivationTime.Set(timeStr);
		}
		
		/// <summary>
		/// Compares the stored _currentLevel with the number of static levels.
		/// </summary>
		private void OnVipLevelChagedHandler(UserReadContext user)
		{
			VipMaxLevel.Set(_currentLevel >= StaticData.Current.VipData.VipLevels.Count-1);
		}
		
		/// <summary>
		/// Yields one Params for each static level except level 0 and levels whose PointsToGet is
		/// 0. Only the entry matching the current level gets ShowBonuses, and only when BonusesOpen
		/// is set.
		/// </summary>
		private IEnumerable<VipStatusLevelItemContext.Params> GetVipLevelItemList()
		{
			var vipLevelList = StaticData.Current.VipData.VipLevels;
			
			foreach (var levelInfo in vipLevelList)
			{
				if(levelInfo.Level == 0 || levelInfo.PointsToGet == 0)
					continue;
				
				yield return new VipStatusLevelItemContext.Params
				{
					LevleInfo = levelInfo,
					CurrentLevel = _currentLevel,
					Points = _points,
					ShowBonuses = CurrentState.BonusesOpen && _currentLevel == levelInfo.Level,
					CallbackHandler = RefreshVipStatusLevelList,
				};
			}
		}

		/// <summary>
		/// Items collapse their bonuses in their own OnDisabled. This expands the current level's
		/// item again when the state asks for open bonuses.
		/// </summary>
		protected override void OnEnabled()
		{
			if(VipStatusLevels == null || VipStatusLevels.Count == 0 || !CurrentState.BonusesOpen)
				return;

			foreach (var levelItem in VipStatusLevels.Where(item => item.Level == _currentLevel))
			{
				levelItem.ShowBonuses.Set(true);
			}
		}

		/// <summary>
		/// Called by a clicked item with its level. It collapses every other expanded item and
		/// leaves the clicked one as it toggled itself.
		/// </summary>
		private void RefreshVipStatusLevelList(int level)
		{
			foreach (var item in VipStatusLevels.Where(item => item.Level != level && item.ShowBonuses))
			{
				item.ShowBonuses.Set(false);
			}
		}
		
		public void GetPointsHandler()
		{
			AppViewModel.Forms.Open(
				FormType.BlackMarketForm, 
				new BlackMarketContext.State()
				{
					ItemsState = new BlackMarketItemsContext.State()
					{
						TabToOpen = BlackMarketItemsContext.Tab.Items
					}
				});
		}
		
		/// <summary>
		/// With an active status it shows an explanation dialog. Otherwise it goes straight to the
		/// black market items tab.
		/// </summary>
		public void ActivateStatusHandler()
		{
			if(VipStatusActive)
			{
				bool vipActivatorBonusExist;
				// The user read context is disposed before the dialog opens; the lambda captures
				// only the bool.
				using (var user = AppModel.ReadUser())
				{
					vipActivatorBonusExist = user.BlackMarket.BoughtVipActivatorExist();
				}
				
				// The extra button label is passed only when a bought activator exists. If the
				// localized label comes back empty, the literal fallback text is used.
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("forms-vipStatus-statusActiveExplanationAlertText"), 
					DialogResult.Ok, 
					true,
					result =>
					{
						// Ok leads to the OwnItems tab only when the user owns a bought VIP
						// activator.
						if(result == DialogResult.Ok && vipActivatorBonusExist)
							AppViewModel.Forms.Open(
								FormType.BlackMarketForm, 
								new BlackMarketContext.State()
									{
										TabToOpen = BlackMarketContext.Tab.OwnItems
									});
					},
					null, 0, vipActivatorBonusExist ? 
					Localizer.Instance.Localize("forms-vipStatus-statusActiveExplanationAlertText-MyItemsButtonLabel") == string.Empty ? 
					"In my Items" : 
					Localizer.Instance.Localize("forms-vipStatus-statusActiveExplanationAlertText-MyItemsButtonLabel") : 
					null);
				// Returning here keeps the direct black market navigation below from also running.
				return;
			}
			
			AppViewModel.Forms.Open(
				FormType.BlackMarketForm, 
				new BlackMarketContext.State()
				{
					ItemsState = new BlackMarketItemsContext.State()
					{
						TabToOpen = BlackMarketItemsContext.Tab.Items
					}
				});
		}
	}
}
