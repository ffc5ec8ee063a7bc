/*
 * One selectable row in a rank picker. It holds the rank id, its localized name, its table index,
 * and whether it is the last rank in the table.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.AllianceBroadcastMessage
{
    public class RankCheckerItemContext : SimpleContext
    {
        public AllianceMemberRankId RankId;

        public readonly BoolProperty Selected = new BoolProperty(true);

        public readonly StringProperty RankName = new StringProperty();

        public readonly IntProperty RankIndex = new IntProperty();

        public readonly BoolProperty LastRankInTable = new BoolProperty();

        public bool IsSelected { get { return Selected.Value; } }

        public RankCheckerItemContext Set(string rankName, int index, AllianceMemberRankId id)
        {
            RankId = id;
            // The name is lowercased to build the key, so a rank name "Deputy" looks up
            // "ranks-deputy".
            RankName.Set(Localizer.Instance.Localize("ranks-" + rankName.ToLower()));
            RankIndex.Set(index);
            // A rank counts as last when its numeric id is at least
            // RankCheckerItemsContext.InvertedRanksWeight.
            LastRankInTable.Set((int)RankId >= RankCheckerItemsContext.InvertedRanksWeight);
            return this;
        }

        public void OnClick()
        {
            // The deputy row cannot be toggled by clicking, so it keeps its current selection,
            // which starts as true.
            if(RankId != AllianceMemberRankId.Deputy)
            {
                Selected.Set(!Selected.Value);
            }
        }
    }
}
