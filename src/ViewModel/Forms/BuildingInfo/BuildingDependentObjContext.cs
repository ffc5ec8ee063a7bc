/*
 * Lists the building and troop types that depend on a scene object type at a given level, and
 * reports whether that list is empty. Shortened keeps only the first entry, with buildings ahead
 * of troops; every other type keeps the whole list.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Forms.BuildingInfo
{
    public class BuildingDependentObjContext : SimpleContext
    {
        public enum DependentObjectsType
        {
            Shortened,
            Total,
            // Dependents of a building that gives a bonus, and of one that gives none.
            Weak,
            Strong
        }

        public readonly Collection<RelatedObjItemContext> DependentObjList = new Collection<RelatedObjItemContext>();

        public bool DependentObjExistance
        {
            get { return (DependentObjList.Count != 0); }
        }

        public void SetFake(bool isMilitary)
        {
            // The fake list has 5 entries for a military building and 1 otherwise.
            DependentObjList.SetFake(isMilitary ? 5 : 1);
        }


        public void Set(SceneObjectType sot, int level, DependentObjectsType type)
        {
            var dependentBuildings = sot.GetDependentBuildings(level);
            IEnumerable<SceneObjectType> dependentObjList;

            // Example: 2 buildings and 3 troops give 5 entries, or just the first building when
            // Shortened. With no buildings, Shortened gives the first troop.
            if (type == DependentObjectsType.Shortened)
                dependentObjList = dependentBuildings.Concat(sot.GetDependentTroops(level)).Take(1);
            else
                dependentObjList = dependentBuildings.Concat(sot.GetDependentTroops(level));

            DependentObjList.Set(dependentObjList);
        }
    }
}
