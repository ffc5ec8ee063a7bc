/*
 * Lists the objects that a locked building still needs, built from its Buyable.MissingObjects and
 * type id, under a localized title chosen by BuildingInfoHelper.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Forms.BuildingInfo
{
    public class RequiredObjectsContext : SimpleContext
    {
        public readonly Collection<RelatedObjItemContext> RequiredObjectsList = new Collection<RelatedObjItemContext>();
        public readonly StringProperty RequiredObjectsTitle = new StringProperty();

        public void Set(SceneObject so)
        {
            RequiredObjectsList.Set(BuildingInfoHelper.GetRequiredObjList(so.Buyable.MissingObjects, so.TypeId));
            var title = BuildingInfoHelper.GetRequiredObjectsTitle(so);
            RequiredObjectsTitle.Set(Localizer.Instance.Localize(title));
        }
    }
}
