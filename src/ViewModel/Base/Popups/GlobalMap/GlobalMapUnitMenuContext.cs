/*
 * Drives the popup menu for a moving unit on the global map. `Set` copies the popup state, a
 * `GlobalMapUnitContext`, into `Context`, and enabling the popup enables that child context. Each
 * action handler captures the unit, closes the popup, and then acts on the captured unit. It
 * either opens the troops info form filtered to this unit, or delegates to the unit's own target
 * and enemy handlers.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms.TroopsInfo;
using Assets.ViewModel.Forms.TroopsInfo;

namespace Assets.ViewModel.Base.Popups.GlobalMap
{
    public class GlobalMapUnitMenuContext : PopupContext<GlobalMapUnitContext>
    {
        /// <summary>
        /// Holds the unit this menu was opened for. It starts as null until `Set` runs.
        /// </summary>
        public readonly VariableContext<GlobalMapUnitContext> Context = new VariableContext<GlobalMapUnitContext>(null);

        public GlobalMapUnitMenuContext()
        {
        }

        protected override bool NullableState
        {
            get { return false; }
        }

        protected override void Set()
        {
            Context.SetValue(CurrentState);
        }

        protected override void DisableChildren()
        {
        }

        protected override void EnableChildren()
        {
            ((IContext)Context).Enable();
        }

        public void OnShowTroops()
        {
            // The unit is read into a local before `ClosePopup`, and only that local is used
            // afterwards.
            GlobalMapUnitContext state = Context.Value;
            ClosePopup();
            // For caravans the popup just closes and no troops form opens.
            if(state.CurrentStaticState.Value.UnitType != GlobalMapUnitContext.UnitType.Caravan)
            {
                // The troops form is filtered to this unit's owner, unit id and target id and
                // type. It shows moving troops of every kind, with the drop-down filter turned
                // off.
                AppViewModel.Forms.Open(FormType.TroopsInfoForm, new TroopsInfoContext.State
                    {
                        FilterSettings = new Model.Gameplay.Troops.TroopsFilterHelper.FilterSettings
                        {
                            OwnerId = state.OwnerUserId,
                            UnitId = state.UnitId,
                            TargetId = state.TargetId,
                            MapObjTypeId = state.TargetTypeId
                        },
                        Filter = new Model.Gameplay.Troops.TroopsFilterHelper.Filter
                        {
                            CategoryFilter = Model.Gameplay.Troops.TroopsFilterCategories.Moving,
                            KindIdfilter = Model.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId.All
                        },
                        OrderId = state.CurrentStaticState.Value.TroopsOrderId,
                        TurnOnDropDownFilter = false
                    });
            }
        }

        public void OnShowTarget()
        {
            GlobalMapUnitContext state = Context.Value;
            ClosePopup();
            state.OnShowTarget();
        }

        public void OnShowEnemy()
        {
            GlobalMapUnitContext state = Context.Value;
            ClosePopup();
            state.OnShowEnemy();
        }

        public override void ClosePopup()
        {
            Close(true);
        }
    }
}
