/*
 * Turns a troop group id into a display index. Both ids in each pair share one value: Infantry
 * ones give 0, Armoured 1, Artillery 2 and Aerospace 3.
 */
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.UserInfo
{
    public class InventoryAffectedTroopsItemContext : SimpleContext, ISettableContext<int>
    {
        public readonly IntProperty TroopsGroupId = new IntProperty();

        public void Set(int troopsGroupId)
        {
            // An id outside these eight cases changes nothing, so TroopsGroupId keeps its previous
            // value, or 0 if it was never set.
            switch ((TroopsGroupId)troopsGroupId)
            {
                case Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Infantry:
                case Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Infantry2:
                    TroopsGroupId.Set(0);
                    break;
                case Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Armoured:
                case Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Armoured2:
                    TroopsGroupId.Set(1);
                    break;
                case Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Artillery:
                case Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Artillery2:
                    TroopsGroupId.Set(2);
                    break;
                case Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Aerospace:
                case Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Aerospace2:
                    TroopsGroupId.Set(3);
                    break;
            }
        }
    }
}
