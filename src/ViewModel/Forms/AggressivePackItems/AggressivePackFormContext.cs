/*
 * Form for the aggressive pack offer, tied to the first-deposit quest. On initialization it sets a
 * localized title, and it subscribes to quest state changes and payment product changes. Each
 * refresh closes the form when the quest state is missing or completed, and otherwise fills the
 * pack from that state.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Forms.Bank;

namespace Assets.ViewModel.Forms.AggressivePackItems
{
    public class AggressivePackFormContext : FormContext<AggressivePackFormContext.State>
    {
        public readonly AggressivePackContext AggressivePack = new AggressivePackContext();

        
        protected override void Initialize(UserReadContext user)
        {
            TitleText.Set(Localizer.Instance.Localize("forms-aggressivePackForm-title"));
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.StatesChanged);
            Subscriber.Enable(Model.AppModel.Payments.OnProductsChange);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Whether a back button is shown comes from the state the form was opened with.
            CanGoBack.Set(CurrentState.ShowBackButton);

            QuestState state = user.Quests.GetFirstDepositState();

            // A missing or completed first-deposit state means there is no offer to show, so the
            // form closes itself and returns before AggressivePack is filled.
            if (state == null || state.StateId == QuestStateId.Completed)
            {
                AppViewModel.Forms.CloseSync();
                return;
            }
            
            AggressivePack.Set(user, state, true);
        }

        public class State
        {
            public bool ShowBackButton;
        }
    }
}
