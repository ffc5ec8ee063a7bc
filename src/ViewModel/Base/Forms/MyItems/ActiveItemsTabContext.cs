/*
 * Builds the active-items tab. FillData reads the user's effects once and sorts them into four
 * context lists using the EffectsDataGetters filters, then totals the list sizes. Refresh also
 * sets the active and expired counts. OnHideAllExpired runs a command that removes finished states
 * and marks the tab dirty when the command completes.
 */
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems;

namespace Assets.ViewModel.Base.Forms.MyItems
{
    public class ActiveItemsTabContext : ConstantTabContext<Categories>
    {
        /// <summary>
        /// There is one list per category, and each list is refilled in FillData from the same
        /// effect snapshot.
        /// </summary>
        public readonly ContextList<ActiveEffectItemContext> UnitsItems = new ContextList<ActiveEffectItemContext>();
        public readonly ContextList<ActiveEffectItemContext> SectorItems = new ContextList<ActiveEffectItemContext>();
        public readonly ContextList<ActiveEffectItemContext> ResourcesItems = new ContextList<ActiveEffectItemContext>();
        public readonly ContextList<ActiveEffectItemContext> MiscItems = new ContextList<ActiveEffectItemContext>();

        public readonly IntProperty ActiveItemsCount = new IntProperty();
        public readonly IntProperty AllItemsCount = new IntProperty();
        public readonly IntProperty ExpiredItemsCount = new IntProperty();

        public override Categories Data { get { return Categories.ActiveItems; } }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Effect.OnEffectsChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            FillData(user);

            // This count comes from GetAllActiveEffects(false) on the model rather than from the
            // lists above, so it does not depend on the four filters.
            ActiveItemsCount.Set(user.Effect.GetAllActiveEffects(false).Count());

            // Union drops contexts that repeat across the lists before IsExpired is counted, so a
            // context that appears in two lists is counted once.
            ExpiredItemsCount.Set(UnitsItems
                .Union(SectorItems)
                .Union(ResourcesItems)
                .Union(MiscItems)
                .Count(context => context.IsExpired));
        }

        protected void FillData(UserReadContext user)
        {
            // ToList materializes the effects once, so the four lazy filters below each iterate
            // the same snapshot.
            var effects = user.Effect.GetAllEffects(true).ToList();

            UnitsItems.GetSetter(EffectsDataGetters.GetUnitsActiveEffects(effects)).Set<ActiveEffectItemContext>();
            SectorItems.GetSetter(EffectsDataGetters.GetSectorActiveEffects(effects)).Set<ActiveEffectItemContext>();
            ResourcesItems.GetSetter(EffectsDataGetters.GetResourcesActiveEffects(effects)).Set<ActiveEffectItemContext>();
            MiscItems.GetSetter(EffectsDataGetters.GetMiscActiveEffects(effects)).Set<ActiveEffectItemContext>();

            // The sum is taken only after all four setters have run; MiscItems adds nothing
            // because its filter yields no effects.
            AllItemsCount.Set(UnitsItems.Count + SectorItems.Count + ResourcesItems.Count + MiscItems.Count);
        }

        public void OnHideAllExpired()
        {
            var cmd = new Model.Base.Gameplay.Effects.Commands.RemoveFinishedStatesCmd();
            // MarkAsDirty runs only through the IfFinished callback, after the command has
            // finished.
            cmd.IfFinished(c => MarkAsDirty()).Execute();
        }
    }
}
