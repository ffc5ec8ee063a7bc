/*
 * Shows one tournament scoring requirement and turns a click on its button into navigation to the
 * place where that kind of points is earned. Set stores the stats type in a field and also fills
 * the name, button text, type id and points; OnClick reads that field later. Set must therefore
 * run before OnClick, or the switch uses the enum's default value.
 */
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.Dragon;
using Assets.ViewModel.Base.Forms.Radar;
using Assets.ViewModel.Forms.Radar;
using Assets.ViewModel.Base.Forms.ScientificCenter;
using Assets.ViewModel.Forms.ScientificCenter;
using Assets.Model.Base.Gameplay.Quests.Completions;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
    public class TournamentRequirmentItemContext : SimpleContext, ISettableContext<TournamentRequirmentItemContext.Params>
    {
        public readonly StringProperty CollectedPoints = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly IntProperty RequirmentTypeId = new IntProperty();
        public readonly BoolProperty PointsVisibility = new BoolProperty();
        private TournamentStatsType _requirmentType;

        public void Set(Params data)
        {
            // OnClick relies on this stored value, because the bound properties alone do not keep
            // the type.
            _requirmentType = data.StatisticsType;

            Name.Set(TournamentHelper.GetRequirmentName(data.StatisticsType));
            // The id is the enum value minus one, so the enum value 1 becomes 0.
            RequirmentTypeId.Set((int)data.StatisticsType - 1);

            ButtonText.Set(TournamentHelper.GetRequirmentButtonText(data.StatisticsType));
            PointsVisibility.Set(data.PointsVisibility);

            // A null point count is shown as 0.
            var points = data.CollectedPoints == null ? 0 : data.CollectedPoints.Value;
            CollectedPoints.Set(points);
        }

        public void OnClick()
        {
            // Any stats type not listed below falls through the switch and does nothing.
            switch (_requirmentType)
            {
                case TournamentStatsType.PvP:
                case TournamentStatsType.ResourcesRobbed:
                    // The forms are closed first so that the map opened next is visible.
                    AppViewModel.Forms.Close();
                    AppViewModel.MainScene.OpenMap();
                    break;

                case TournamentStatsType.PvE:
                    AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State(RadarContext.Tab.RaidLocations));
                    break;

                case TournamentStatsType.TroopsTrained:
                    AppViewModel.Forms.Open(FormType.UnitShopForm);
                    break;

                case TournamentStatsType.TowerTroopsKilled:
                    AppViewModel.Forms.Close();
                    AppViewModel.MainScene.OpenMap();
                    // After the map opens, its mode is inverted, so the final mode depends on what
                    // it was before this call.
                    AppViewModel.MainScene.Context.GlobalMap.InvertMapMode();
                    break;


                case TournamentStatsType.TechnologiesFinished:
                    AppViewModel.Forms.Open(FormType.ScientificCenterForm, new ScientificCenterContext.State
                    {
                        TabToOpen = ScientificCenterContext.Tab.TechTree
                    });
                    break;

                case TournamentStatsType.BuildingsFinished:
                    // This case only closes the forms and returns the player to the main scene.
                    AppViewModel.Forms.Close();
                    break;

                case TournamentStatsType.DynamicMinePvP:
                    AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State(RadarContext.Tab.DynamicMines));
                    break;

                case TournamentStatsType.DynamicMineResourcesCollected:
                    AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State(RadarContext.Tab.DynamicMines));
                    break;

                case TournamentStatsType.DragonMonsterKilled:
                    // The Dragon form opens only when this building check passes. Otherwise the
                    // click does nothing here.
                    if (FormsHelper.ValidateBuildingExistance(1000))
                    {
                        AppViewModel.Forms.Open(FormType.DragonInfoForm, new DragonInfoContext.State(DragonInfoContext.Tab.Battle));
                    }
                    break;

                case TournamentStatsType.DragonAbilityFinished:
                    if (FormsHelper.ValidateBuildingExistance(1000))
                    {
                        AppViewModel.Forms.Open(FormType.DragonInfoForm, new DragonInfoContext.State(DragonInfoContext.Tab.AbilitiesTree));
                    }
                    break;
            }
        }

        public class Params
        {
            public TournamentStatsType StatisticsType;
            public int? CollectedPoints;
            public bool PointsVisibility;
        }
    }
}
