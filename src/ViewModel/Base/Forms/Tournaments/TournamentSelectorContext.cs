using System.Linq;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Forms.GlobalEvents;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
    /// <summary>
    /// The form a tournament sector button opens: the global events the player can take part in
    /// (the tournaments, then the missions of the player's alliance), each a list item that opens
    /// its own event.
    /// </summary>
    public class TournamentSelectorContext : FormContext
    {
        public readonly Collection<GlobalEventSelectorItemContext> Tournaments = new Collection<GlobalEventSelectorItemContext>();

        protected override void Refresh(UserReadContext user)
        {
            var missions = user.Alliance.Missions.GetAllianceMissions().ToList();
            Tournaments.Set(TournamentHelper.GetTournamentsList(user).Cast<GlobalEventSelectorItemContext>().Concat(missions.Select(mission =>
            {
                var item = new GlobalEventAllianceMissionItemContext();
                item.Set(user, new GlobalEventSelectorItemContext.Params
                {
                    EventId = mission.Id,
                    UsageType = GlobalEventSelectorItemContext.UsageType.ListItem,
                    Amount = missions.Count,
                    EventType = GlobalEventsHelper.EventType.AllianceMission
                });
                return (GlobalEventSelectorItemContext)item;
            })));
        }
    }
}
