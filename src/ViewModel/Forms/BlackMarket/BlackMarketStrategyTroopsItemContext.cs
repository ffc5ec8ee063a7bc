/*
 * A black market row for one strategy troop type. Set stores the type and its id. Refresh fills
 * the name, gold price, kind flags and an attack, defence or recon range, then may recheck the
 * user-level requirement. Experience changes trigger a refresh through Subscribe, and
 * OnOpenCallback opens the unit info form for the type.
 */
using System;
using System.Linq;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.UnitInfo;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.BlackMarket
{
	public class BlackMarketStrategyTroopsItemContext : RefreshableContext
	{
		public readonly StringProperty                 Name = new StringProperty();
		public readonly StringProperty                 MinAttack = new StringProperty();
		public readonly StringProperty                 MaxAttack = new StringProperty();
		public readonly StringProperty                 MinDefence = new StringProperty();
		public readonly StringProperty                 MaxDefence = new StringProperty();
		public readonly StringProperty                 MinReconDefence = new StringProperty();
		public readonly StringProperty                 MaxReconDefence = new StringProperty();
		public readonly StringProperty                 GoldMoneyCount = new StringProperty();
		public readonly BoolProperty                   IsAttackingUnit = new BoolProperty();
		public readonly BoolProperty                   IsDefensiveUnit = new BoolProperty();
		public readonly BoolProperty                   IsReconUnit = new BoolProperty();
		public readonly BoolProperty                   IsAvailable = new BoolProperty();
		public readonly StringProperty                 RequiredLevel = new StringProperty();
		public readonly IntProperty                    TypeId = new IntProperty();
		public readonly Property<SceneObjectType>      Type = new Property<SceneObjectType>();
		/// <summary>
		/// Starting at negative infinity makes the first gold comparison in Refresh exceed 0.01, so
		/// the first refresh always checks the requirement.
		/// </summary>
		private double _tempGoldMoney = double.NegativeInfinity; 

		public BlackMarketStrategyTroopsItemContext()
		{
			
		}

		public BlackMarketStrategyTroopsItemContext Set(SceneObjectType type)
		{
			// A null type, or the type already set, is ignored and does not mark the row dirty.
			if (Type.Value != type && type != null)
			{
				Type.Set(type);
				TypeId.Set(Type.Value.Id);
				MarkAsDirty();
			}
			return this;
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Experience.OnChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			Name.Set(TroopsHelper.GetTroopNameString(user, Type.Value));

			SetCommonUnitInfo(user);

			double currentGoldMoney = user.Resources.Raw.GoldMoney;
			// The level requirement is re-evaluated when gold changes by more than 0.01, or while
			// the offer is still unavailable.
			if (Math.Abs(_tempGoldMoney - currentGoldMoney) > 0.01 || !IsAvailable)
			{
				_tempGoldMoney = user.Resources.Raw.GoldMoney;
				RefreshRequirmentsStatus(user);
			}
		}

		private void SetCommonUnitInfo(UserReadContext user)
		{
			GoldMoneyCount.Set(user.Shop.GetBlackMarketPrice(TypeId).GoldMoney);

			TroopsKindId kind = Type.Value.TroopsInfo.KindId;
			IsAttackingUnit.Set(kind == TroopsKindId.Attacking);
			IsDefensiveUnit.Set(kind == TroopsKindId.Defensive);
			IsReconUnit.Set(kind == TroopsKindId.Recon);

			// The attack power is cut to an int before being stored as a double, so any fraction
			// is dropped.
			double power = (int)user.Troops.GetAttackPower(user, Type);

			TroopsTypeInfo info = Type.Value.TroopsInfo;
			// The defence figures come from the type's level 1 info.
			TroopsLevelInfo levelInfo = info.GetLevelInfo(1);

			// Only the branch for the unit's kind runs, so the ranges of the other kinds keep
			// whatever values they had.
			if (IsAttackingUnit)
			{
				MinAttack.Set((long)power);
				MaxAttack.Set((long)(info.SupportParameters.MaxAttack + power));
			}
			else if (IsDefensiveUnit)
			{
				double supportDefensed = info.SupportParameters.MaxDefence;
				double infantry = levelInfo.BattleParameters.GetDefence(TroopsGroupId.Infantry);
				double armored = levelInfo.BattleParameters.GetDefence(TroopsGroupId.Armoured);
				double artillery = levelInfo.BattleParameters.GetDefence(TroopsGroupId.Artillery);
				double aerospace = levelInfo.BattleParameters.GetDefence(TroopsGroupId.Aerospace);
				// Min is the lowest of the four group defences, and max is the highest plus the
				// support MaxDefence. For example, 10, 20, 15 and 30 with support 5 give 10 and
				// 35.
				var values = new[] {infantry, armored, artillery, aerospace};
				MinDefence.Set((long)(values.Min()));
				MaxDefence.Set((long)(values.Max() + supportDefensed));
			}
			else if (IsReconUnit)
			{
				// The recon range starts at the Recon entry of the Defense table and adds the
				// support MaxIntelligence for the maximum.
				MinReconDefence.Set((long)levelInfo.BattleParameters.Defense[(int) TroopsGroupId.Recon].Defense);
				MaxReconDefence.Set((long)(info.SupportParameters.MaxIntelligence + levelInfo.BattleParameters.Defense[(int)TroopsGroupId.Recon].Defense));
			}
		}

		private void RefreshRequirmentsStatus(UserReadContext user)
		{
			int requiredLevel = StaticData.Current.BlackMarketData.StrategyTroopsMinimalUserLevel;
			// For example, a minimum of 10 and a user at level 9 give an unavailable row with the
			// required-level text. Once available, RequiredLevel is not cleared.
			IsAvailable.Set(user.Experience.Level >= requiredLevel);
			if (!IsAvailable)
			{
				RequiredLevel.Set(Model.Common.Localization.Localizer.Instance.Localize("forms-blackMarket-troops-requiredLevel", requiredLevel));
			}
		}

		public void OnOpenCallback()
		{
			// The form is opened with the black market as the unit source, null for the fourth
			// argument and own troops as owner.
			AppViewModel.Forms.Open(FormType.UnitInfoForm, new UnitInfoContext.State(Type, UnitInfoContext.UnitSource.BlackMarket, null, Controls.TroopsOwnerType.Own));
		}
	}
}
