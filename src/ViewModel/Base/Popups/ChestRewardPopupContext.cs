/*
 * Shows the rewards of an alliance mission chest. State.ChestIndex picks a step in
 * MissionItemIdByStep, and that step's item id looks up a static bonus pack, which is turned into
 * trophy item contexts. When the index is past the list or the pack lookup gives null, the popup
 * closes itself instead of showing items.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Base.Controls.TrophyItems;

namespace Assets.ViewModel.Base.Popups
{
    public class ChestRewardPopupContext : PopupContext<ChestRewardPopupContext.State>
    {
        public readonly Collection<TrophyItemRegularContext> Items = new Collection<TrophyItemRegularContext>();

        public class State
        {
            public int ChestIndex;
        }

        public void OnClose()
        {
            AppViewModel.Popups.CloseSync(PopupType.ChestRewardPopup);
        }

        protected override void Set()
        {
            ProcessAllianceMission();
        }

        private void ProcessAllianceMission()
        {
            // An index equal to Count is already out of range; for example, ChestIndex 3 with
            // three steps closes the popup.
            if (CurrentState.ChestIndex >= StaticData.Current.AllianceData.MissionItemIdByStep.Count)
            {
                OnClose();
                return;
            }
            var itemId = StaticData.Current.AllianceData.MissionItemIdByStep[CurrentState.ChestIndex];
            var packItemInfo = StaticData.Current.BlackMarketData.StaticBonusPacks[itemId];
            if (packItemInfo == null)
            {
                OnClose();
                return;
            }

            using (var user = AppModel.ReadUser())
            {
                // The user read context stays open while the helper builds the items and the
                // collection is filled.
                Items.Set(user, TrophiesHelper.GetTrophyItemContexts(user, packItemInfo, new TrophiesHelper.MakerParams{DoNotShowAllianceReward = true}));
            }
        }

    }
}
