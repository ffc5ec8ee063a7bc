/*
 * Presents one black market troop type: its name, price, the stat line and icon name for its kind,
 * and whether the user's level unlocks it. Set assigns the type and marks the item dirty. Refresh
 * fills the display properties and re-checks the level requirement only when gold has moved or the
 * item is still locked. OnOpenCallback opens the unit info form for the type.
 */
using System;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.UnitInfo;

namespace Assets.ViewModel.Forms.BlackMarket
{
   public class BlackMarketTroopsItemContext : RefreshableContext
   {
      /// <summary>
      /// Starts at negative infinity so the first Refresh always sees a difference and evaluates
      /// the requirements.
      /// </summary>
      private double _tempGoldMoney = double.NegativeInfinity;

      public readonly StringProperty Name = new StringProperty();
      public readonly StringProperty Attack = new StringProperty();
      public readonly StringProperty Defense = new StringProperty();
      public readonly StringProperty ReconDefense = new StringProperty();
      public readonly StringProperty GoldMoneyCount = new StringProperty();
      public readonly BoolProperty IsAttackingUnit = new BoolProperty();
      public readonly BoolProperty IsDefensiveUnit = new BoolProperty();
      public readonly BoolProperty IsReconUnit = new BoolProperty();

      public readonly BoolProperty IsAvailable = new BoolProperty();
      public readonly StringProperty RequiredLevel = new StringProperty();
      public readonly StringProperty TypeSprite = new StringProperty();
      public readonly IntProperty TypeId = new IntProperty();
      public readonly Property<SceneObjectType> Type = new Property<SceneObjectType>();

      public BlackMarketTroopsItemContext Set(SceneObjectType type)
      {
         // A null type or the same instance leaves everything as it is; only a new type updates
         // TypeId and triggers a refresh.
         if (ReferenceEquals(Type.Value, type) == false && type != null)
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

         var resources = user.Resources;
         var initialGoldMoney = resources.Raw.GoldMoney;
         // The requirement status is re-evaluated when gold changes by more than 0.01, or while
         // the item is still locked.
         if (Math.Abs(_tempGoldMoney - initialGoldMoney) > 0.01 || !IsAvailable)
         {
            _tempGoldMoney = user.Resources.Raw.GoldMoney;
            RefreshRequirmentsStatus(user);
         }
      }

      private void SetCommonUnitInfo(UserReadContext user)
      {
         var goldMoneyCount = user.Shop.GetBlackMarketPrice(TypeId.Value).GoldMoney;
         // The price is cast to long, dropping any fraction, so 12.9 is shown as 12.
         GoldMoneyCount.Set((long) goldMoneyCount);

         // At most one of the three kind flags can be true. A kind outside these sets none of them
         // and writes no stat or icon.
         var troopsKindId = Type.Value.TroopsInfo.KindId;
         IsAttackingUnit.Set(troopsKindId == TroopsKindId.Attacking);
         IsDefensiveUnit.Set(troopsKindId == TroopsKindId.Defensive);
         IsReconUnit.Set(troopsKindId == TroopsKindId.Recon);

         // Only the stat string for the current kind is written; the other two keep whatever they
         // held before.
         if (IsAttackingUnit)
         {
            Attack.Set(user.Troops.GetAttackString(user, Type.Value, TroopsOwnerType.Own));
            TypeSprite.Set("attack_icon");
         }
         else if (IsDefensiveUnit)
         {
            Defense.Set(user.Troops.GetDefenderString(user, Type.Value, true));
            TypeSprite.Set("defence_icon");
         }
         else if (IsReconUnit)
         {
            ReconDefense.Set(user.Troops.GetReconString(Type.Value, TroopsOwnerType.Own, true));
            TypeSprite.Set("spy_action_icon");
         }
      }

      private void RefreshRequirmentsStatus(UserReadContext user)
      {
         var config = StaticData.Current.BlackMarketData;

         var level = user.Experience.Level;
         var requiredLevel = config.TroopsMinimalUserLevel;
         // The item is available once the user's level reaches the configured minimum. With a
         // minimum of 10, level 10 unlocks it and level 9 shows the required-level text.
         IsAvailable.Set(level >= requiredLevel);

         if (!IsAvailable)
         {
            RequiredLevel.Set(Localizer.Instance.Localize("forms-blackMarket-troops-requiredLevel", requiredLevel));
         }
      }

      public void OnOpenCallback()
      {
         AppViewModel.Forms.Open(FormType.UnitInfoForm, new UnitInfoContext.State(Type.Value, UnitInfoContext.UnitSource.BlackMarket, null, TroopsOwnerType.Own));
      }
   }
}
