/*
 * Builds the Attacking or Defensive list of black market troops from static data. Each configured
 * troop type is matched to its scene object type by id. Entries with both troop and sale info that
 * are not strategy units are kept if their kind fits the tab. These are then wrapped in item
 * contexts, sorted and pushed into Collection.
 */
using Assets.ViewModel.Base.Forms.BlackMarket.TroopItems;
namespace Assets.ViewModel.Forms.BlackMarket
{
    using System.Collections.Generic;
    using System.Linq;
    using Assets.Model;
    using Assets.Model.Common.Misc;
    using Assets.Model.Gameplay;
    using Assets.Model.Gameplay.Common.SceneObjectTypes;
    using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
    using Assets.Model.Gameplay.Static;
    using Assets.Model.Gameplay.Troops;
    using Assets.ViewModel.Common.Contextes;
    using Assets.ViewModel.Common.Contextes.Core;

    public class BlackMarketTroopsTabContext : RefreshableContext
    {
        private BlackMarketTroopsContext.Tab _tab;
        public readonly Collection<BlackMarketTroopsItemContext> Collection = new Collection<BlackMarketTroopsItemContext>();

        public BlackMarketTroopsTabContext(BlackMarketTroopsContext.Tab tab)
        {
            _tab = tab;
        }

        public BlackMarketTroopsTabContext Set(BlackMarketTroopsContext.Tab tab)
        {
            this._tab = tab;
            // The list is rebuilt on the next refresh even when the tab value did not change.
            this.MarkAsDirty();
            return this;
        }

        protected override void Refresh(UserReadContext user)
        {
            var data = StaticData.Current;
            var config = data.BlackMarketData.TroopTypes;
            var contexts = new List<BlackMarketTroopsItemContext>();

            foreach (var type in config)
            {
                var troopsType = type;
                var sceneType = data.SceneObjectTypes.FirstOrDefault(sceneObjectType => sceneObjectType.Id == (int)troopsType.TroopsTypeId);

                if (sceneType == null)
                {
                    continue;
                }

                if (sceneType.TroopsInfo != null && sceneType.SaleableInfo != null && !((TroopsTypeId)sceneType.Id).IsStrategyUnit())
                {
                    // The conditional operator binds looser than ||, so the Attacking tab keeps
                    // attacking kinds and every other tab value keeps Defensive or Recon kinds.
                    if (_tab == BlackMarketTroopsContext.Tab.Attacking
                        ? sceneType.TroopsInfo.KindId == TroopsKindId.Attacking
                        : sceneType.TroopsInfo.KindId == TroopsKindId.Defensive ||
                          sceneType.TroopsInfo.KindId == TroopsKindId.Recon)
                    {
                        var item = new BlackMarketTroopsItemContext();
                        item.Set(new BlackMarketTroopsItemContext.Parameters(0) { Type = sceneType });
                        contexts.Add(item);
                    }
                }
            }

            // Power is computed once per type for the comparator. A type id repeated in TroopTypes
            // would make ToDictionary throw.
            var points = contexts.ToDictionary(context => context.Type.Value.Id,
                context => TroopsHelper.CalculatePower(context.Type.Value));

            var sortedContexts = contexts.ToList();
            // The negated comparison puts the items that CompareTroops ranks higher first.
            sortedContexts.Sort((context, itemContext) => -TroopsHelper.CompareTroops(user, context.Type, itemContext.Type,
                                                               points[context.Type.Value.Id], points[itemContext.Type.Value.Id]));

            Collection.Set(sortedContexts);
        }
    }
}
