using Assets.Model.Gameplay;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.BlackMarket.MiscItems
{
    /// <summary>
    /// One artefact pack of the hero tab, set from the id of an artefact that a running black
    /// market event offers.
    /// </summary>
    public class SpecialPacksContext : SimpleContext, ISettableContext2<int>
    {
        public readonly IntProperty ArtefactId = new IntProperty();

        public void Set(UserReadContext user, int artefactId)
        {
            ArtefactId.Set(artefactId);
        }
    }
}
