/*
 * Turns a gem's GemBonus into display strings and list item contexts for the gem activation popup.
 * GetGroupBonusesList walks the fixed GemBonusTypes array in order and asks GetGemBonusText for
 * each type. It skips empty results, which stand for zero bonuses, and makes one
 * GemBonusItemContext per remaining type. The other methods pick the first non-zero bonus type and
 * collapse affected troop type ids into distinct group ids. They also build localized
 * affected-group and function strings, joining the templates with bracketed markup fragments.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;

using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Base.Popups.ActivategemPopup;
namespace Assets.Model.Base.Common.Misc
{
  public static class GemBonusHelper
  {
    /// <summary>
    /// Markup fragments placed before localized templates and inserted values; GetGemBonusText
    /// writes the same two literals inline.
    /// </summary>
    private const string TextField = "[-]";
    private const string ValueField = "[FEF6D4]";

    /// <summary>
    /// This order sets the order of entries built by GetGroupBonusesList.
    /// </summary>
    private static readonly GemBonusType[] GemBonusTypes =
    {
      GemBonusType.Attack,
      GemBonusType.DefenceInfantry,
      GemBonusType.DefenceArmoured,
      GemBonusType.DefenceArtillery,
      GemBonusType.DefenceAerospace
    };

    /// <summary>
    /// For a known type, args is the value put into the shared value template and key is that
    /// type's label template. With showtext, the label gets args plus the opening fragment as {0},
    /// and the closing fragment is appended; without it, only args is returned. An unlisted
    /// bonusType leaves both empty, so showtext gives just "[-]".
    /// </summary>
    public static string GetGemBonusText(GemBonus bonus, GemBonusType bonusType, bool showtext)
    {
      if (bonus == null)
      {
        return string.Empty;
      }

      var args = string.Empty;
      var key = string.Empty;
      switch (bonusType)
      {
        case GemBonusType.Attack:
          // The absolute-value test treats zero as no bonus while keeping negative bonuses; the
          // empty string it returns is what GetGroupBonusesList skips.
          if (Math.Abs(bonus.AttackBonus) <= double.Epsilon)
          {
            return string.Empty;
          }
          args = string.Format(Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value"),
            bonus.AttackBonus);
          key = Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-attackBonus");
          break;
        case GemBonusType.DefenceInfantry:
          if (Math.Abs(bonus.DefenceInfantryBonus) <= double.Epsilon)
          {
            return string.Empty;
          }
          args = string.Format(Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value"),
            bonus.DefenceInfantryBonus);
          key = Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-defenceInfantryBonus");
          break;
        case GemBonusType.DefenceArmoured:
          if (Math.Abs(bonus.DefenceArmouredBonus) <= double.Epsilon)
          {
            return string.Empty;
          }
          args = string.Format(Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value"),
            bonus.DefenceArmouredBonus);
          key = Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-defenceArmouredBonus");
          break;
        case GemBonusType.DefenceArtillery:
          if (Math.Abs(bonus.DefenceArtilleryBonus) <= double.Epsilon)
          {
            return string.Empty;
          }
          args = string.Format(Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value"),
            bonus.DefenceArtilleryBonus);
          key = Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-defenceArtilleryBonus");
          break;
        case GemBonusType.DefenceAerospace:
          if (Math.Abs(bonus.DefenceAerospaceBonus) <= double.Epsilon)
          {
            return string.Empty;
          }
          args = string.Format(Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value"),
            bonus.DefenceAerospaceBonus);
          key = Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-defenceAerospaceBonus");
          break;
      }

      return showtext ? string.Format(key, args + "[FEF6D4]") + "[-]" : args;
    }

    /// <summary>
    /// Checks in a fixed order and returns the first non-zero field, so a bonus with both attack
    /// and infantry defence reports Attack; if all five fields are zero, the result is null.
    /// </summary>
    public static GemBonusType? GetGemBonusType(GemBonus bonus)
    {
      if (Math.Abs(bonus.AttackBonus) >= double.Epsilon)
      {
        return GemBonusType.Attack;
      }
      if (Math.Abs(bonus.DefenceInfantryBonus) >= double.Epsilon)
      {
        return GemBonusType.DefenceInfantry;
      }

      if (Math.Abs(bonus.DefenceArmouredBonus) >= double.Epsilon)
      {
        return GemBonusType.DefenceArmoured;
      }

      if (Math.Abs(bonus.DefenceArtilleryBonus) >= double.Epsilon)
      {
        return GemBonusType.DefenceArtillery;
      }

      if (Math.Abs(bonus.DefenceAerospaceBonus) >= double.Epsilon)
      {
        return GemBonusType.DefenceAerospace;
      }

      return null;
    }

    /// <summary>
    /// Maps troop type ids to group ids in first-seen order. Two types from the same group yield
    /// one entry. Ids with no static type or no TroopsInfo are skipped.
    /// </summary>
    public static List<int> GetAffectedTroopGroupsList(List<int> affectedTypes)
    {
      if (affectedTypes == null)
      {
        return null;
      }

      var affectedGroups = new List<int>();

      foreach (var affectedType in affectedTypes)
      {
        var type = StaticData.GetObjectType(affectedType);
        if (type == null || type.TroopsInfo == null)
        {
          continue;
        }
        if (!affectedGroups.Contains((int) type.TroopsInfo.GroupId))
        {
          affectedGroups.Add((int) type.TroopsInfo.GroupId);
        }
      }

      return affectedGroups;
    }

    public static string GetAffectedTypesString(List<int> affectedGroups)
    {
      if (affectedGroups == null)
      {
        return string.Empty;
      }
      var affectedTypesString = string.Empty;
      foreach (var groupId in affectedGroups)
      {
        // Each group title gets a leading space, so the joined string starts with a space; an
        // empty list leaves it empty.
        affectedTypesString += " " +
                               Localizer.Instance.Localize(
                                 TroopsLocalizationHelper.GetTroopsGroupIdTitle((TroopsGroupId)groupId));
      }

      var textTemplate = ValueField + Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-affectedType");
      // The opening fragment comes before the whole template, and the closing fragment comes
      // before the inserted group names.
      return string.Format(textTemplate, TextField + affectedTypesString);
    }

    public static string GetAffectedFunctionString(GemBonus bonus)
    {
      // Only a positive AttackBonus counts as attacking; zero or negative gives the defensive
      // kind.
      var functionString = bonus.AttackBonus > 0
        ? TroopsTypeInfoHelper.GetUnitKind(TroopsKindId.Attacking)
        : TroopsTypeInfoHelper.GetUnitKind(TroopsKindId.Defensive);

      var textTemplate = ValueField + Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-functionType");
      return string.Format(textTemplate, " " + TextField + functionString);
    }

    public static List<GemBonusItemContext> GetGroupBonusesList(GemBonus bonus, bool showText)
    {
      var list = new List<GemBonusItemContext>();
      foreach (var gemBonusType in GemBonusTypes)
      {
        var gemBonus = GetGemBonusText(bonus, gemBonusType, showText);
        // Types whose text is empty, such as those with a zero bonus, get no list entry.
        if (gemBonus == string.Empty)
        {
          continue;
        }
        var context = new GemBonusItemContext();
        // The cast converts between the two GemBonusType enums by their underlying numbers.
        context.Set(new GemBonusItemContext.State { BonusType = (ViewModel.Base.Common.Misc.GemsHelper.GemBonusType)gemBonusType, Value = gemBonus, Bonuses = bonus });
        list.Add(context);
      }

      return list;
    }
  }
}
