/*
 * Presents one troop type as a black-market offer and keeps its name, gold price, kind icon, power
 * range and level lock in sync with the user. Set stores the type and its id. Refresh then runs
 * SetCommonUnitInfo to fill price and stats, and re-runs the level check only when the cached gold
 * amount has moved or the item is still locked. PriceInGoldMoney holds the per-unit price so
 * subclasses can scale it by a chosen quantity, and OnOpenCallback opens the unit info form for
 * the same type.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.BlackMarket.TroopItems
{
	public class BlackMarketTroopsItemContext : BlackMarketItemBaseContext
	{
		public readonly BoolProperty IsAvailable = new BoolProperty();
		public readonly StringProperty MinValue = new StringProperty();
		public readonly StringProperty MaxValue = new StringProperty();
		public readonly StringProperty Power = new StringProperty();
		public readonly BoolProperty IsStrategyUnit = new BoolProperty();
		public readonly IntProperty UnitType = new IntProperty();
		public readonly StringProperty RequiredLevel = new StringProperty();
		public readonly StringProperty TypeSprite = new StringProperty();
		public readonly StringProperty GoldMoneyCount = new StringProperty();
		public readonly IntProperty TroopCategoryId = new IntProperty();
		/// <summary>
		/// Starting at negative infinity makes the gold difference in Refresh infinite on the first
		/// call, so the requirement check runs at least once.
		/// </summary>
		private double _tempGoldMoney = double.NegativeInfinity;
		protected long PriceInGoldMoney;

		public readonly IntProperty TypeId = new IntProperty();
		public readonly Property<SceneObjectType> Type = new Property<SceneObjectType>();

		/// <summary>
		/// Refresh reads Type and TypeId, so both are filled from the parameters before the base
		/// parameters are applied; value.Type must be non-null because its Id is read at once.
		/// </summary>
		public override void Set(Parameters value)
		{
			Type.Set(value.Type);
			TypeId.Set(Type.Value.Id);
			base.Set(value);
		}

		protected override void Subscribe(UserReadContext user)
		{
			// Only the user's experience change is enabled as a trigger, which is what the level
			// requirement in RefreshRequirmentsStatus depends on.
			Subscriber.Enable(user.Experience.OnChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			Name.Set(TroopsHelper.GetTroopNameString(user, Type.Value));

			// The black-market price for this type goes through the discount check and is then
			// used for the displayed price and unit stats.
			var blackMarketTroopPrice = user.Shop.GetBlackMarketPrice(TypeId);
			CheckDiscountAndGetActualPrice(user, StaticDiscountTypeId.BlackMarket, blackMarketTroopPrice, TypeId);
			SetCommonUnitInfo(user, blackMarketTroopPrice);

			var tempUserResources = user.Resources.Raw.GoldMoney;
			// The requirement status is recomputed when gold money has moved by more than
			// 0.01 since the last check, or while the item is still unavailable.
			if (Math.Abs(_tempGoldMoney - tempUserResources) > 0.01 || !IsAvailable)
			{
				_tempGoldMoney = user.Resources.Raw.GoldMoney;
				RefreshRequirmentsStatus(user);
			}
		}
				
		private void SetCommonUnitInfo(UserReadContext user, Resources price)
		{
			// The cast truncates toward zero, so a gold price of 149.9 is stored and shown as 149.
			PriceInGoldMoney = (long)price.GoldMoney;
			GoldMoneyCount.Set(PriceInGoldMoney);
			var unitKind = Type.Value.TroopsInfo.KindId;
			// A troop counts as a strategy unit exactly when it has support parameters; that also
			// selects the stricter minimum level later.
			IsStrategyUnit.Set(Type.Value.TroopsInfo.SupportParameters != null);
			TroopCategoryId.Set((int)TroopsItemHelper.GetTroopType(Type.Value.Id));
			UnitType.Set((int)unitKind);
			// Each known kind sets its power text and icon sprite; any other kind leaves the
			// previous Power and TypeSprite values in place.
			switch (unitKind)
			{
				case TroopsKindId.Attacking:
					Power.Set(TroopsHelper.GetAttackString(user, (SceneObjectType)Type));
					TypeSprite.Set("attack_icon");
					break;
				case TroopsKindId.Defensive:
					Power.Set(TroopsHelper.GetDefenderString(user, Type.Value));
					TypeSprite.Set("defence_icon");
					break;
				case TroopsKindId.Recon:
					Power.Set(TroopsHelper.GetReconString(user, (SceneObjectType)Type));
					TypeSprite.Set("spy_action_icon");
					break;
			}

			// Units without support parameters get no min/max range, and MinValue and MaxValue
			// keep whatever they held before.
			if (Type.Value.TroopsInfo.SupportParameters == null)
				return;

			var supportParameters = Type.Value.TroopsInfo.SupportParameters;
			switch (unitKind)
			{
				case TroopsKindId.Attacking:
					// For attackers the range runs from the current attack power to that power
					// plus MaxAttack, each value truncated to int.
					var attackPower = (int)user.Troops.GetAttackPower(user, Type);
					MinValue.Set(attackPower);
					MaxValue.Set(attackPower + (int)supportParameters.MaxAttack);
					break;
				case TroopsKindId.Defensive:
					// Defenders take the weakest of the four group defence powers as the minimum
					// and the strongest plus MaxDefence as the maximum; powers 10, 20, 15 and 5
					// with a bonus of 7 give 5 and 27.
					var bonusPower = (int)supportParameters.MaxDefence;
					var infantryDefPower = (int)user.Troops.GetDefenderPowerForGroup(Type, TroopsGroupId.Infantry);
					var armouredDefPower = (int)user.Troops.GetDefenderPowerForGroup(Type, TroopsGroupId.Armoured);
					var artilleryDefPower = (int)user.Troops.GetDefenderPowerForGroup(Type, TroopsGroupId.Artillery);
					var aerospaceDefPower = (int)user.Troops.GetDefenderPowerForGroup(Type, TroopsGroupId.Aerospace);
					var defPowers = new[] { infantryDefPower, armouredDefPower, artilleryDefPower, aerospaceDefPower };
					MinValue.Set(defPowers.Min());
					MaxValue.Set(defPowers.Max() + bonusPower);
					break;
				case TroopsKindId.Recon:
					var reconPower = (int)user.Troops.GetReconPower(Type);
					MinValue.Set(reconPower);
					MaxValue.Set(reconPower + (int)supportParameters.MaxIntelligence);
					break;
			}
		}

		private void RefreshRequirmentsStatus(UserReadContext user)
		{
			// Strategy units and ordinary troops each have their own minimal user level in the
			// static black-market data.
			var minLevel = Type.Value.TroopsInfo.SupportParameters != null
                ? StaticData.Current.BlackMarketData.StrategyTroopsMinimalUserLevel
                : StaticData.Current.BlackMarketData.TroopsMinimalUserLevel;
			IsAvailable.Set(user.Experience.Level >= minLevel);
			// The required-level text is only rewritten while the item is locked, so after
			// unlocking it keeps the last value.
			if (!IsAvailable)
				RequiredLevel.SetLocalizedValue("forms-blackMarket-troops-requiredLevel", minLevel);
		}

		public void OnOpenCallback()
		{
			// Opens the unit info form for this type, marked as coming from the black market and
			// owned by the player.
			AppViewModel.Forms.Open(FormType.UnitInfoForm, new Assets.ViewModel.Forms.UnitInfo.UnitInfoContext.State(Type.Value, Assets.ViewModel.Forms.UnitInfo.UnitInfoContext.UnitSource.BlackMarket, null, TroopsOwnerType.Own));
		}

	}
}
