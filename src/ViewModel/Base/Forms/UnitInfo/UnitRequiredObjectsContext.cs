/*
 * Asks the buying model which objects a unit type still lacks. It fills the required list and its
 * visibility flag from that answer, and records in Mode whether the unit can be bought.
 */
using System.Linq;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Forms.UnitInfo;

namespace Assets.ViewModel.Base.Forms.UnitInfo
{
    /// <summary>
    /// The buildings and technologies a unit still needs before it can be bought; Mode tells the
    /// unit form whether the purchase panel may be shown.
    /// </summary>
    public class UnitRequiredObjectsContext : SimpleContext
    {
        public readonly Collection<RelatedObjItemContext> RequiredObjectsList = new Collection<RelatedObjItemContext>();
        public readonly BoolProperty ShowRequired = new BoolProperty();

        public UnitInfoContext.UnitInfoFormMode Mode { get; private set; }

        public void Set(UserReadContext user, SceneObjectType type, UnitInfoContext.UnitSource source, bool isStrategist = false)
        {
            var missingObjects = user.Buying.GetBuyingObject(type).Buyable.MissingObjects;
            // A null list and an empty one both mean nothing is missing, so zero missing objects
            // gives CanBuy.
            var hasMissing = missingObjects != null && missingObjects.Count > 0;
            // With nothing missing, the list is cleared with null rather than built. Otherwise the
            // helper gets the missing objects together with the unit type's id.
            RequiredObjectsList.Set(hasMissing ? BuildingInfoHelper.GetRequiredObjList(missingObjects, type.Id).ToList() : null);
            ShowRequired.Set(hasMissing);
            // Mode uses the same test as ShowRequired, so the flag and the mode always agree after
            // Set.
            Mode = hasMissing ? UnitInfoContext.UnitInfoFormMode.SomeMissing : UnitInfoContext.UnitInfoFormMode.CanBuy;
        }
    }
}
