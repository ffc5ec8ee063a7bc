/*
 * Shows the level-up popup. It sums the rewards for every level gained into a gift list of gold,
 * skill points and black market boost items. Identical boost items are merged, with their counts
 * added up. ClosePopup calls the optional callback after closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Popups
{
	public class LevelUpContext : PopupContext<LevelUpContext.State>
	{
		protected int DeltaLevel;

		public readonly StringProperty Level = new StringProperty();
		public readonly StringProperty Text = new StringProperty();
		public readonly Collection<TrophyItemContext> Gifts = new Collection<TrophyItemContext>();

	    protected override void Set()
		{
			ILocalizator loc = Localizer.Instance;
		    Level.Set(loc.Localize("forms-common-level", CurrentState.NewLevel));
		    // The text uses colour markup. The experience value closes the colour and then reopens
		    // it, so only the surrounding text is tinted.
		    Text.Set(string.Format("[FDDEA8]{0}[-]", loc.Localize("popups-levelup-text", string.Format("[-]{0}[FDDEA8]", CurrentState.Experience))));
			DeltaLevel = CurrentState.NewLevel - CurrentState.OldLevel;
			int deltaGold = 0;
			int deltaSkillPoints = 0;
			
			Dictionary<int, BoostParams> itemsToUpgrade = new Dictionary<int, BoostParams>();
			
			// The loop covers each level after OldLevel up to and including NewLevel. For example,
			// going from 3 to 5 adds the rewards for levels 4 and 5. If NewLevel is not above
			// OldLevel, no rewards are added.
			for (int i = CurrentState.OldLevel + 1; i <= CurrentState.NewLevel; i++)
			{
				// считаем кристаллы 
				deltaGold += ExperienceWrapper.GetSomeByUserLevel(
					i, StaticData.Current.UserLevelData.CrystalsForLevel);

				// скилпоинты
				deltaSkillPoints += StaticData.GetSkillPointsByUserLevel(i);

				// предметы
				int blackMarketId = ExperienceWrapper.GetSomeByUserLevel(i, StaticData.Current.BlackMarketData.ItemsPerLevel);
				// если предмет предполагается, то считаем его
				if (blackMarketId != -1)
				{
					BlackMarketItem milestone = StaticData.Current.BlackMarketData.GetType(blackMarketId);

					BoostParams param;
					// Repeated items share one entry keyed by their black market id, and each
					// repeat adds one to its quantity.
					if (itemsToUpgrade.TryGetValue(blackMarketId, out param))
					{
						itemsToUpgrade[blackMarketId].Quantity++;
					}
					else
					{
						itemsToUpgrade[blackMarketId] = new BoostParams {Boost = milestone, 
						BoostNumber = BoostsHelper.GetAccelerationBoostIconId(milestone), Quantity = 1};
					}
				}
			}

			// Gifts are ordered gold first, then skill points, then items. Gold and skill points
			// are added only when their totals are positive.
			List<TrophyItemContext> gifts = new List<TrophyItemContext>();
			if (deltaGold > 0)
			{
				gifts.Add(new TrophyItemContext().Set(ResourceTypeId.GoldMoney, deltaGold));
			}
			if (deltaSkillPoints > 0)
			{
				gifts.Add(new TrophyItemContext()
												.Set(TrophyItemContext.TrophyTypes.SkillPoints, deltaSkillPoints));
			}
			gifts.AddRange(itemsToUpgrade.Values.Select(CreateTrophyItem));

			Gifts.Set(gifts);
		}

		private static TrophyItemContext CreateTrophyItem(BoostParams item)
		{
			// The boost's duration in seconds is shown as a full time string next to its quantity
			// and icon id.
			return new TrophyItemContext().Set(
				TrophyItemContext.TrophyTypes.TimeBoost,
				DateFormatHelper.GetDateTimeString(TimeSpan.FromSeconds(item.Boost.BoostData.TimeSeconds), DateFormatModes.Full, false, true),
				item.Quantity, item.BoostNumber, 0, item.Boost.Id);
		}

		public void ClosePopup()
		{
			Close(false);

			// The callback runs after the popup has closed.
			if (CurrentState.Callback != null)
				CurrentState.Callback();
		}

		#region Nested

		public class State
		{
			public int OldLevel;
			public int NewLevel;
			public long Experience;
			public Action Callback;
		}

		private class BoostParams
		{
			public BlackMarketItem Boost;
			public int BoostNumber;
			public int Quantity;
		}

		#endregion
	}
}
