/*
 * Builds the strategy-unit list of the black market from static data and orders it for display.
 * Each configured troop type is matched to its scene object type by id. Entries lacking troop or
 * sale info, or that are not strategy units, are skipped. The rest are wrapped in item contexts,
 * sorted and pushed into Collection.
 */
namespace Assets.ViewModel.Forms.BlackMarket
{
    using System.Collections.Generic;
    using System.Linq;
    using Assets.Model;
    using Assets.Model.Common.Misc;
    using Assets.Model.Gameplay;
    using Assets.Model.Gameplay.Common.SceneObjectTypes;
    using Assets.Model.Gameplay.Static;
    using Assets.Model.Gameplay.Troops;
    using Assets.ViewModel.Common.Contextes;
    using Assets.ViewModel.Common.Contextes.Core;

    public class BlackMarketStrategyTroopsTabContext : RefreshableContext
    {
        public readonly Collection<BlackMarketStrategyTroopsItemContext> Collection =
            new Collection<BlackMarketStrategyTroopsItemContext>();

        protected override void Refresh(UserReadContext user)
        {
            var data = StaticData.Current;
            var config = data.BlackMarketData.TroopTypes;
            var contexts = new List<BlackMarketStrategyTroopsItemContext>();

            foreach (var type in config)
            {
                var troopsType = type;
                var sceneType = data.SceneObjectTypes.FirstOrDefault(sceneObjectType => sceneObjectType.Id == (int)troopsType.TroopsTypeId);

                if (sceneType == null || sceneType.TroopsInfo == null || sceneType.SaleableInfo == null ||
                    ((TroopsTypeId)sceneType.Id).IsStrategyUnit() == false)
                {
                    continue;
                }

                contexts.Add(new BlackMarketStrategyTroopsItemContext().Set(sceneType));
            }

            // Power is computed once per type so the sort comparator only looks it up. A type id
            // listed twice in TroopTypes would make ToDictionary throw.
            var points = contexts.ToDictionary(context => context.Type.Value.Id,
                context => TroopsHelper.CalculatePower(context.Type.Value));

            var sortedContexts = contexts.ToList();
            // Negating CompareTroops reverses its order, so items it ranks higher come first.
            sortedContexts.Sort((context, itemContext) => -TroopsHelper.CompareTroops(user, context.Type, itemContext.Type,
                points[context.Type.Value.Id], points[itemContext.Type.Value.Id]));

            Collection.Set(sortedContexts);
        }
    }
}
