/*
 * Form context that shows one aggressive pack offer for a single quest state: either the one named
 * in the state or the user's first deposit state. It refreshes when quest states or payment
 * products change. It closes itself once no matching open quest state remains.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Bank;

namespace Assets.ViewModel.Base.Forms.AggressivePackItems
{
    public class AggressivePackFormContext : FormContext<AggressivePackFormContext.State>
    {
        public readonly AggressivePackContext AggressivePack = new AggressivePackContext();

        public class State
        {
            public QuestDepositDiscount Discount;

            public UserRef<QuestState> QuestStateRef;

            public bool ShowBackButton;

            public bool CreatedAsSpecialOffer;
        }

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-aggressivePackForm-title");
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.StatesChanged);
            Subscriber.Enable(AppModel.Payments.OnProductsChange);
        }

        protected override void Refresh(UserReadContext user)
        {
            CanGoBack.Set(CurrentState.ShowBackButton);
            // A null QuestStateRef means no specific quest was requested, so the first deposit
            // state is used instead.
            var state = !CurrentState.QuestStateRef.IsNull ? CurrentState.QuestStateRef.Get(user) : user.Quests.GetFirstDepositState();
            var completedState = state == null ? null : user.Quests.OpenedStates.FirstOrDefault(s => s.QuestId == state.QuestId);

            // Closes synchronously when there is no state, when the state is completed, or when
            // its quest id is missing from OpenedStates. In those cases AggressivePack is not
            // filled.
            if(state == null || state.StateId == QuestStateId.Completed || completedState == null)
            {
                AppViewModel.Forms.CloseSync();
                return;
            }

            AggressivePack.Set(user, state, true);
        }
    }
}
