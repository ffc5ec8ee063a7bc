/*
 * Lists the city technologies still missing for one level of a technology type. Set looks up that
 * level's requirements in static data and drops those the user's alliance city already has active.
 * It then hands the rest to Technologies as item states, flagging the final one.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Helpers;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.AllianceCity;

namespace Assets.ViewModel.Base.Popups
{
    public class AllianceCityRequiredTechnologiesPopupContext : PopupContext<AllianceCityRequiredTechnologiesPopupContext.State>
    {
        public readonly ContextList<AllianceCityRequiredTechnologyContext> Technologies =
            new ContextList<AllianceCityRequiredTechnologyContext>();

        public AllianceCityRequiredTechnologiesPopupContext()
        {
        }

        protected override void Set()
        {
            var type = StaticData.Current.AllianceCityData.GetTechnologyType(CurrentState.TechTypeId);
            // Levels are 1-based, so Level 3 reads LevelInfos[2].
            AllianceCityTechnologyLevelInfo info = type.LevelInfos[CurrentState.Level - 1];
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                List<AllianceCityRequiredTechnologyContext.State> ids = info.RequiredCityTechnologies
                    .Where(req => !user.Alliance.City.Technology.HasActiveTechnology(req.TypeId, req.Level))
                    .Select(req2 => new AllianceCityRequiredTechnologyContext.State { TechTypeId = req2.TypeId, Level = req2.Level })
                    .ToList();

                // Only the final remaining requirement gets IsLast; when none remain, nothing is
                // flagged and the list is empty.
                var last = ids.LastOrDefault();
                if (last != null)
                {
                    last.IsLast = true;
                }

                Technologies.Set(ids);
            }
        }

        public class State
        {
            public int TechTypeId;
            public int Level;
        }
    }
}
