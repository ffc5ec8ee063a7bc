/*
 * Static helpers for the dragon ability screens. Two comparers order abilities, given either by
 * type id or as Ability objects: VIP group first, then higher level first, then higher type id
 * first. CheckAndExecuteDragonRefreshing decides when dragon data needs reloading.
 * OpenSelectAbilitiesForm opens the selection form, or offers the abilities tree when nothing can
 * be activated. CheckStoreCapacity reports instant resource grants that would overflow storage.
 * The comparers and the store check each read the user through AppModel.ReadUserOrUseCurrent
 * inside a using block.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Dependencies.Logging;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Base;
using Assets.ViewModel;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Stormfall.Forms.Dragon;
using Assets.Model.Common.Logging;
using Assets.ViewModel.Base.Forms.Dragon;

namespace Assets.ViewModel.Stormfall.Common
{
   public class DragonHelpers
   {
      private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

      /// <summary>
      /// Comparison over ability type ids for sorting: a negative result puts first ahead. While
      /// the dragon is active, levels come from SelectedAbilitiesLevelById. Otherwise they come
      /// from owned abilities' ConstructionInfo, and an id not found in that source counts as level
      /// 0.
      /// </summary>
      public static int ActivationSelectionDragonAbilitiesComparer(int first, int second)
      {
         var firstAbilityType = StaticData.Current.DragonAbilitiesData.GetAbilityType(first);
         var secondAbilityType = StaticData.Current.DragonAbilitiesData.GetAbilityType(second);

         // An unknown type (logged) sorts after a known one, and two unknown types compare equal.
         if (firstAbilityType == null && secondAbilityType == null)
         {
            Log.Error("Dragon ability type is null");
            return 0;
         }

         if (firstAbilityType == null)
         {
            Log.Error("Dragon ability type is null");
            return 1;
         }

         if (secondAbilityType == null)
         {
            Log.Error("Dragon ability type is null");
            return -1;
         }

         // VIP abilities always precede non-VIP ones, whatever their levels.
         if (firstAbilityType.GroupId == AbilityGroupId.Vip && secondAbilityType.GroupId != AbilityGroupId.Vip)
            return -1;

         if (firstAbilityType.GroupId != AbilityGroupId.Vip && secondAbilityType.GroupId == AbilityGroupId.Vip)
            return 1;


         // Stays 0 when Abilities is null, so the type id alone decides the order.
         int compareValue = 0;
         using (var user = AppModel.ReadUserOrUseCurrent())
         {
            if (user.Dragon.Abilities != null)
            {
               var firstAbilityLevel = 0;
               var secondAbilityLevel = 0;

               if (user.Dragon.IsActive())
               {
                  if (user.Dragon.SelectedAbilitiesLevelById != null)
                  {
                     // TryGetValue leaves the out value at 0 for an id missing from the
                     // dictionary, so unselected abilities rank as level 0.
                     user.Dragon.SelectedAbilitiesLevelById.TryGetValue(first, out firstAbilityLevel);
                     user.Dragon.SelectedAbilitiesLevelById.TryGetValue(second, out secondAbilityLevel);
                  }
                  else
                     Log.Error("SelectedAbilitiesLevelById dictionary is null");
               }
               else
               {
                  var firstAbility = user.Dragon.GetAbility(first);
                  var secondAbility = user.Dragon.GetAbility(second);

                  firstAbilityLevel = firstAbility == null ? 0 : firstAbility.ConstructionInfo.Level;
                  secondAbilityLevel = secondAbility == null ? 0 : secondAbility.ConstructionInfo.Level;
               }

               // Comparing second to first gives descending order: with levels 3 and 5,
               // 5.CompareTo(3) is 1, so the level-5 ability sorts first.
               compareValue = secondAbilityLevel.CompareTo(firstAbilityLevel);
            }
         }

         // Ties also sort by type id descending: ids 7 and 12 give 12.CompareTo(7) = 1, so 12
         // comes first.
         return compareValue == 0 ? secondAbilityType.Id.CompareTo(firstAbilityType.Id) : compareValue;
      }

      /// <summary>
      /// Same ordering as the id comparer, but for Ability objects. The same reference, including
      /// two nulls, compares equal, and a null ability sorts last. Levels are read directly from
      /// each ability's ConstructionInfo, never from the selection dictionary.
      /// </summary>
      public static int DragonAbilitiesComparer(Ability first, Ability second)
      {
         if (first == second)
            return 0;

         if (first == null)
            return 1;

         if (second == null)
            return -1;

         var firstAbilityType = first.AbilityType;
         var secondAbilityType = second.AbilityType;

         if (firstAbilityType == null && secondAbilityType == null)
         {
            Log.Error("Dragon ability type is null");
            return 0;
         }

         if (firstAbilityType == null)
         {
            Log.Error("Dragon ability type is null");
            return 1;
         }

         if (secondAbilityType == null)
         {
            Log.Error("Dragon ability type is null");
            return -1;
         }

         if (firstAbilityType.GroupId == AbilityGroupId.Vip && secondAbilityType.GroupId != AbilityGroupId.Vip)
            return -1;

         if (firstAbilityType.GroupId != AbilityGroupId.Vip && secondAbilityType.GroupId == AbilityGroupId.Vip)
            return 1;


         int compareValue = 0;
         // The user is read only to test that Abilities is non-null; when it is null, levels are
         // ignored and the type id decides.
         using (var user = AppModel.ReadUserOrUseCurrent())
         {
            if (user.Dragon.Abilities != null)
            {
               int firstAbilityLevel = first.ConstructionInfo.Level;
               int secondAbilityLevel = second.ConstructionInfo.Level;

               compareValue = secondAbilityLevel.CompareTo(firstAbilityLevel);
            }
         }

         return compareValue == 0 ? secondAbilityType.Id.CompareTo(firstAbilityType.Id) : compareValue;
      }

      /// <summary>
      /// Asks for fresh dragon data once the server day has changed since currentDate (the daily
      /// battles start again at midnight UTC) or once the hits wait is over; currentDate then holds
      /// the server day seen.
      /// </summary>
      public static void CheckAndExecuteDragonRefreshing(UserReadContext user, ref DateTime currentDate, Action refresh)
      {
         // Uses the server clock's UTC date, so the day boundary does not depend on the device
         // clock.
         var today = AppModel.ServerTime.UtcNow.Date;
         // A default currentDate marks the first call. That call only records today and never
         // counts as a day change. Example: stored 5th, now 6th gives true.
         var dayChanged = currentDate != default(DateTime) && currentDate != today;
         currentDate = today;
         // Hits count as back only when a refresh time is set and the remaining seconds have
         // reached zero or below.
         var hitsBack = user.Dragon.HitsRefreshTime.HasValue && user.Dragon.GetLeftHitsRefreshSeconds() <= 0;
         if (dayChanged || hitsBack)
            refresh();
      }

      /// <summary>
      /// The form opens with ResetSelection so it reloads the saved selection from user data.
      /// </summary>
      public static void OpenSelectAbilitiesForm()
      {
         bool isEnabled;
         using (var user = AppModel.ReadUserOrUseCurrent())
         {
            // Only existence matters; Any stops at the first activable ability.
            isEnabled = user.Dragon.GetActivableAbilities(true).Any();
         }

         if (isEnabled)
            AppViewModel.Forms.Open(FormType.DragonAbilitiesSelectForm, new DragonAbilitiesSelectContext.State {ResetSelection = true});
         else
         {
            AppViewModel.Popups.Open(PopupType.AlertPopup, new AlertPopupContext.State
            {
               Buttons = DialogResult.Yes | DialogResult.No,
               Message = Localizer.Instance.Localize("popup-dragonInfo-noAbilitiesGoToTree"),
               IsCancellable = true,
               OnDialogResult = result =>
                  {
                     // Ok is accepted alongside the Yes button the popup shows.
                     if (result == DialogResult.Yes || result == DialogResult.Ok)
                     {
                        // When the info form is already current, it is left with OpenPrevious
                        // before the info form is opened again on the abilities tree tab.
                        if (AppViewModel.Forms.CurrentForm.Type == FormType.DragonInfoForm)
                           AppViewModel.Forms.OpenPrevious();

                        AppViewModel.Forms.Open(FormType.DragonInfoForm, new DragonInfoContext.State(DragonInfoContext.Tab.AbilitiesTree));
                     }
                  }
            });
         }
      }

      /// <summary>
      /// Lazily yields one entry per ability whose instant money, titanite or uranium grant would
      /// push the stock above its limit. Each entry carries the overflow, the storing building's
      /// name and a message. As an iterator, nothing runs until enumeration, and the user context
      /// stays open until enumeration ends or the enumerator is disposed.
      /// </summary>
      public static IEnumerable<LostResourcesParams> CheckStoreCapacity(IEnumerable<Ability> abilities, bool formatString = false)
      {
         using (var user = AppModel.ReadUserOrUseCurrent())
         {
            foreach (var ability in abilities)
            {
               // A new Resources per ability, so yielded entries share no state.
               var lostResource = new LostResourcesParams { Res = new Resources() };

               // LevelInfos is zero-based while levels start at 1, so level 3 reads LevelInfos[2].
               // The cast truncates a fractional effect value.
               var resCount = (int)ability.AbilityType.LevelInfos[ability.ConstructionInfo.Level - 1].Bonus.EffectValue;
               if (resCount <= 0)
                  continue;

               int overflowRes;
               string format;
               string resource;
               switch (ability.AbilityType.EffectTypeId)
               {
                  case AbilityEffectTypeId.MoneyInstantly:
                     // Overflow is stock plus grant minus limit. With 900 money, a 300 grant and a
                     // 1000 limit, the overflow is 200. With 600 money it would be -100, and the
                     // ability is skipped.
                     lostResource.Res.Money = user.Resources.Raw.Money + resCount - user.Resources.ResourcesLimit.Money;
                     overflowRes = (int)lostResource.Res.Money;
                     if (lostResource.Res.Money <= 0d)
                        continue;

                     lostResource.BuildingName = (string)StaticData.GetObjectType(BuildingTypeId.BuildingIdSenate).Name;
                     // formatString picks either a plain "{0} {1}" layout or a localized format.
                     // Both receive the overflow count and the localized resource name.
                     format = !formatString ? "{0} {1}" : Localizer.Instance.Localize("controls-resourceItem-meatColorCode_2");
                     resource = Localizer.Instance.Localize("forms-blackMarket-resourceKit-meat");
                     break;
                  case AbilityEffectTypeId.TitaniteInstantly:
                     lostResource.Res.Titanite = user.Resources.Raw.Titanite + resCount - user.Resources.ResourcesLimit.Titanite;
                     overflowRes = (int)lostResource.Res.Titanite;
                     if (lostResource.Res.Titanite <= 0d)
                        continue;

                     lostResource.BuildingName = (string)StaticData.GetObjectType(BuildingTypeId.BuildingIdTitaniumShaft).Name;
                     format = !formatString ? "{0} {1}" : Localizer.Instance.Localize("controls-resourceItem-steelColorCode_2");
                     resource = Localizer.Instance.Localize("forms-blackMarket-resourceKit-steel");
                     break;
                  case AbilityEffectTypeId.UraniumInstantly:
                     lostResource.Res.Uranium = user.Resources.Raw.Uranium + resCount - user.Resources.ResourcesLimit.Uranium;
                     overflowRes = (int)lostResource.Res.Uranium;
                     if (lostResource.Res.Uranium <= 0d)
                        continue;

                     lostResource.BuildingName = (string)StaticData.GetObjectType(BuildingTypeId.BuildingIdUraniumMine).Name;
                     format = !formatString ? "{0} {1}" : Localizer.Instance.Localize("controls-resourceItem-goldColorCode_2");
                     resource = Localizer.Instance.Localize("forms-blackMarket-resourceKit-gold");
                     break;
                  // Other effect types produce no entry.
                  default:
                     continue;
               }

               // overflowRes is the overflow truncated to int.
               lostResource.Message = string.Format(format, overflowRes, resource);

               yield return lostResource;
            }
         }
      }
   }
}
