/*
 * Fills the list of objects still missing before a scene object can be bought, together with a
 * localized title. Both come from BuildingInfoHelper, using the object's missing objects and type
 * id.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.Model.Common.Misc;

#endregion

namespace Assets.ViewModel.Base.Forms.BuildingInfo
{
    public class RequiredObjectsContext : SimpleContext
    {
        public readonly Collection<RelatedObjItemContext> RequiredObjectsList = new Collection<RelatedObjItemContext>();
        public readonly StringProperty RequiredObjectsTitle = new StringProperty();

        public void Set(SceneObject so)
        {
            RequiredObjectsList.Set(BuildingInfoHelper.GetRequiredObjList(so.Buyable.MissingObjects, so.TypeId));
            RequiredObjectsTitle.SetLocalizedValue(BuildingInfoHelper.GetRequiredObjectsTitle(so));
        }

        /// <summary>
        /// Wraps each required object in an item state, and every item gets the same separator
        /// flag. Select is deferred, so items are built when the collection is enumerated.
        /// </summary>
        public static IEnumerable<RelatedObjItemContext.State> GetRequiredObjList(IEnumerable<RequiredObject> requiredObjects, bool showSeparator)
        {
            return requiredObjects.Select(item => new RelatedObjItemContext.State { RequiredObject = item, ShowSeparator = showSeparator });
        }
    }
}
