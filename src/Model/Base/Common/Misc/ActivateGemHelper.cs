/*
 * Decides whether a gem can be activated at the current lab building level, and builds the
 * matching UI texts and reward parameters. GetGemActivationState turns the result of
 * CheckActivationAvailability into a state. GetActivationInfoText and GetButtonText map that state
 * to localized strings, so callers get the state first and then pass it to both text methods. Both
 * level checks read the per-level GemCraftLevelLimit of static object type 151.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;

using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Forms.Questinfo;
namespace Assets.Model.Base.Common.Misc
{
    public static class ActivateGemHelper
    {
        public static Parameters GetGemTrophyparameters(SceneObject gem)
        {
            // The reward source always shows the count and uses the normal display mode; only the
            // gem's id, type and level vary between calls.
            var source = new SourceDependedParameters
            {
                ShowCount = true,
                Mode = RewardDisplayMode.Normal
            };
            return new Parameters
            {
                GemId = gem.Id,
                TypeId = gem.TypeId,
                GemLevel = gem.Level,
                Source = source,
            };
        }

        public static GemActivationState GetGemActivationState(int gemLabLevel, int level)
        {
            return CheckActivationAvailability(gemLabLevel, level)
                ? GemActivationState.ActivationIsAllowed
                : GemActivationState.NeedBuildingUpgrade;
        }

        public static string GetActivationInfoText(GemActivationState activationState, int buldingLevel)
        {
            switch (activationState)
            {
                case GemActivationState.ActivationIsAllowed:
                    return Localizer.Instance.Localize("popups-gems-activationGemPopup-attentionArticle");
                case GemActivationState.NeedBuildingUpgrade:
                    // The building level fills the {0} slot of the localized template. States
                    // other than the two handled give an empty string.
                    return string.Format(Localizer.Instance.Localize("popups-gems-activationGemPopup-attentionArticle-gemHighLevel"), buldingLevel);
                default:
                    return string.Empty;
            }
        }

        public static string GetButtonText(GemActivationState activationState)
        {
            switch (activationState)
            {
                case GemActivationState.ActivationIsAllowed:
                    return Localizer.Instance.Localize("forms-gems-activationGemsControl-buttonActivateLabel");
                case GemActivationState.NeedBuildingUpgrade:
                    return Localizer.Instance.Localize("popups-gems-activationGemPopup-buttonUpdateBuildingLabel");
                default:
                    return string.Empty;
            }
        }

        public static bool CheckActivationAvailability(int gemLabLevel, int level)
        {
            var gemLabType = StaticData.GetObjectType(151);
            var labInfo = gemLabType.BuildingInfo.GetLevelInfo(gemLabLevel);
            var gemCraftLimit = labInfo.GemCraftLevelLimit;
            // A null limit for that lab level refuses activation. Otherwise the gem level may
            // equal the limit: a limit of 5 allows gem levels up to 5.
            return gemCraftLimit != null && level <= gemCraftLimit.Value;
        }

        public static int GetRequiredGemLabLevel(int gemLabLevel, int gemLevel)
        {
            var gemLabType = StaticData.GetObjectType(151);
            var maxLevel = gemLabType.BuildingInfo.LevelInfos.Length;
            var resultLevel = gemLabLevel;
            // Scans upward from the current lab level to LevelInfos.Length inclusive and stops at
            // the first level whose limit is null or at least gemLevel. If no level qualifies, the
            // current level is returned unchanged. Example: starting at level 2, with limit 3 at
            // level 2 and limit 5 at level 3, gem level 4 skips level 2 and returns 3.
            for (int newLevel = gemLabLevel; newLevel <= maxLevel; newLevel++)
            {
                var labInfo = gemLabType.BuildingInfo.GetLevelInfo(newLevel);
                var gemCraftLimit = labInfo.GemCraftLevelLimit;
                if (gemCraftLimit != null && gemLevel > gemCraftLimit.Value)
                {
                    continue;
                }
                resultLevel = newLevel;
                break;
            }
            return resultLevel;
        }
    }
}
