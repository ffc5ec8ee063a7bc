/*
 * Lists every alliance city technology for the technologies tab. Subscribe hooks the city's change
 * event and its technology change event, and Refresh rebuilds the list from the static technology
 * types.
 */
using System.Linq;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.AllianceCity
{
    /// <summary>
    /// Technologies tab of the alliance city: every technology type with the level researched.
    /// </summary>
    public class AllianceCityTechnologiesTabContext : RefreshableContext
    {
        public readonly ContextList<AllianceCityTechnologyBonusItemContext> Technologies = new ContextList<AllianceCityTechnologyBonusItemContext>();

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Alliance.City.OnChanged);
            Subscriber.Enable(user.Alliance.City.Technology.OnChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // One item per technology type id, in the order the static data lists them; each item
            // is set from its id with the user.
            Technologies.GetSetter(StaticData.Current.AllianceCityData.TechnologyTypes.Select(t => t.Id))
                .Set<AllianceCityTechnologyBonusItemContext>(user);
        }
    }
}
