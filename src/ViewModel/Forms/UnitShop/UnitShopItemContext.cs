/*
 * Backs one unit card in a shop tab. Set assigns the scene object type; on a real change it marks
 * the context dirty, resubscribes to that type's buying object and flags that the name and kind
 * data must be rebuilt. Each Refresh updates only the locked state unless the type changed. The
 * owned and affordable counts are recomputed on the normalized update.
 */
using System.Collections.Generic;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Controls.Wizard;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Forms.UnitInfo;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.UnitShop
{
	public class UnitShopItemContext : RefreshableContext
	{
		public readonly StringProperty Name = new StringProperty();

		public readonly StringProperty Attack = new StringProperty();

		public readonly StringProperty Defense = new StringProperty();

		public readonly StringProperty ReconDefense = new StringProperty();

		public readonly LongProperty AvailableCount = new LongProperty();

		public readonly LongProperty HasCount = new LongProperty();

		public readonly BoolProperty IsAttackingUnit = new BoolProperty();

		public readonly BoolProperty IsDefensiveUnit = new BoolProperty();

		public readonly BoolProperty IsReconUnit = new BoolProperty();

		public readonly BoolProperty IsAvailable = new BoolProperty();

		public readonly StringProperty TypeSprite = new StringProperty();

		public readonly Property<SceneObjectType> Type = new Property<SceneObjectType>();

		/// <summary>
		/// Set by Set when the type changes and cleared by Refresh once the name and kind stats are
		/// rebuilt, so that work is not repeated on every refresh.
		/// </summary>
		private bool _typeChanged;

		public UnitShopItemContext()
		{
		}

		public UnitShopItemContext Set(SceneObjectType type)
		{
			if (Type.Set(type))
			{
				MarkAsDirtyAndResubscribe();
				_typeChanged = true;
			}
			return this;
		}

		protected override void Subscribe(UserReadContext user)
		{
			// With no type yet there is no buying object to listen to, so nothing is subscribed.
			if ((SceneObjectType)Type != null)
			{
				Subscriber.Enable(user.Buying.GetBuyingObject(Type).Buyable.OnChanged);
				Subscriber.EnableOnNormalized(user);
			}
		}

		protected override void RefreshFake()
		{
			Name.Set("Кот");
			Attack.Set(60);
			Defense.Set(1800);
			IsAttackingUnit.Set(true);
			IsAvailable.Set(true);
			AvailableCount.Set(0);
			HasCount.Set(0);
		}

		protected override void Refresh(UserReadContext user)
		{
			if ((SceneObjectType)Type == null)
			{
				return;
			}

			if (_typeChanged)
			{
				Name.Set(TroopsHelper.GetTroopNameString(user, Type.Value));
				RefreshUnitKindInfo(user);
				_typeChanged = false;
			}
			IsAvailable.Set(!user.Buying.GetBuyingObject(Type).Buyable.IsLocked);
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			RefreshCounts(user);
		}

		private void RefreshUnitKindInfo(UserReadContext user)
		{
			// Only the flag, stat string and sprite matching the kind are set. The Attack, Defense
			// and ReconDefense strings of the other kinds keep whatever they held, and a kind
			// outside these three leaves the sprite unchanged.
			TroopsKindId kindId = ((SceneObjectType) Type).TroopsInfo.KindId;
			IsAttackingUnit.Set(kindId == TroopsKindId.Attacking);
			IsDefensiveUnit.Set(kindId == TroopsKindId.Defensive);
			IsReconUnit.Set(kindId == TroopsKindId.Recon);
			if (IsAttackingUnit)
			{
				Attack.Set(user.Troops.GetAttackString(user, Type, TroopsOwnerType.Own));
				TypeSprite.Set("attack_icon");
			}
			else if (IsDefensiveUnit)
			{
				Defense.Set(user.Troops.GetDefenderString(user, Type));
				TypeSprite.Set("defence_icon");
			}
			else if (IsReconUnit)
			{
				ReconDefense.Set(user.Troops.GetReconString(Type, TroopsOwnerType.Own));
				TypeSprite.Set("spy_action_icon");
			}
		}

		public void RefreshCounts(UserReadContext user)
		{
			// A type missing from the owned troops counts as zero.
			Dictionary<int, long> countByType = user.Troops.Get().CountByType;
			var typeCount = countByType.ContainsKey(Type.Value.Id) ? countByType[Type.Value.Id] : 0;
			HasCount.Set(typeCount);
			var oneUnitPrice = user.Shop.GetPrice(Type, 1);
			var allMoney = user.Resources.Raw;
			// Starts unbounded and is lowered to the smallest ratio of held amount to unit price
			// over each resource the price uses. For example, a price of 50 money and 20 titanite
			// against 500 money and 100 titanite gives 10 and 5, so 5 units.
			var availableCount = double.PositiveInfinity;
			if (oneUnitPrice.Money > 0)
				availableCount = allMoney.Money/oneUnitPrice.Money;
			double Cnt;
			if (oneUnitPrice.GoldMoney > 0)
			{
				Cnt = allMoney.GoldMoney/oneUnitPrice.GoldMoney;
				availableCount = (Cnt < availableCount) ? Cnt : availableCount;
			}
			if (oneUnitPrice.Titanite > 0)
			{
				Cnt = allMoney.Titanite/oneUnitPrice.Titanite;
				availableCount = (Cnt < availableCount) ? Cnt : availableCount;
			}
			if (oneUnitPrice.Uranium > 0)
			{
				Cnt = allMoney.Uranium/oneUnitPrice.Uranium;
				availableCount = (Cnt < availableCount) ? Cnt : availableCount;
			}
			if (oneUnitPrice.Biochips > 0)
			{
				Cnt = allMoney.Biochips/oneUnitPrice.Biochips;
				availableCount = (Cnt < availableCount) ? Cnt : availableCount;
			}
			AvailableCount.Set((int)availableCount);
		}

		public void OnOpenCallback()
		{
			// While the troops wizard runs on any step other than the assistant-only one, unit
			// info opens with the quest source instead of the default one.
			if (AppViewModel.MainScene.Context.Wizard.Utils.TroopsWizardActive && 
				AppViewModel.MainScene.Context.Wizard.ActiveWizard.Step != WizardStep.UnitShopAssistantOnly)
			{
				AppViewModel.Forms.Open(FormType.UnitInfoForm, new UnitInfoContext.State(Type, UnitInfoContext.UnitSource.Quest, null, TroopsOwnerType.Own));
			}
			else
			{
				AppViewModel.Forms.Open(FormType.UnitInfoForm, new UnitInfoContext.State(Type, UnitInfoContext.UnitSource.Default, null, TroopsOwnerType.Own));
			}
		}		
	}
}
