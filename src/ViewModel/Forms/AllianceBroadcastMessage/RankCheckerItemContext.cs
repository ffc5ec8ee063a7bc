/*
 * Represents one selectable rank row in the broadcast recipient picker. Set fills in the rank id,
 * a localized rank name and a display index. Selected starts as true, so every rank is included
 * until the user clicks it off, and the Deputy rank cannot be turned off at all.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Forms.AllianceBroadcastMessage
{
    public class RankCheckerItemContext : SimpleContext
    {
        public AllianceMemberRankId RankId;
        public readonly BoolProperty Selected = new BoolProperty(true);
        public readonly StringProperty RankName = new StringProperty();
        public readonly IntProperty RankIndex = new IntProperty();

        public bool IsSelected
        {
            get
            {
                return Selected.Value;
            }
        }

        public RankCheckerItemContext Set(string rankName, int index, AllianceMemberRankId id)
        {
            RankId = id;
            // The localization key is built from the lowercased rank name; for example, "Leader"
            // gives "ranks-leader".
            RankName.Set(Localizer.Instance.Localize(string.Format("ranks-{0}", rankName.ToLower())));
            RankIndex.Set(index);
            return this;
        }

        public void OnClick()
        {
            // Clicks on the Deputy row are ignored, and because Selected starts true, Deputy stays
            // selected.
            if (RankId != AllianceMemberRankId.Deputy)
                Selected.Set(!Selected.Value);
        }
    }
}
