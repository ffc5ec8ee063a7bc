/*
 * Form context listing every first deposit pack state as AggressivePackContext items. The list is
 * rebuilt on each refresh triggered by aggressive quest state or payment product changes.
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
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Forms.AggressivePackItems
{
    public class AggressivePacksFormContext : FormContext<AggressivePacksFormContext>
    {
        public readonly Collection<AggressivePackContext> Items = new Collection<AggressivePackContext>();

        protected override void Initialize(UserReadContext user)
        {
            TitleText.Set(Localizer.Instance.Localize("forms-aggressivePacksForm-title"));
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.AggressiveStatesChanged);
            Subscriber.Enable(AppModel.Payments.OnProductsChange);
        }

        protected override void Refresh(UserReadContext user)
        {
            var states = user.Quests.GetFirstDepositStates();

            // With no states the form closes instead of showing an empty list; it calls Close
            // here, where the single-pack form uses CloseSync.
            if(states.Count == 0)
            {
                AppViewModel.Forms.Close();
                return;
            }

            // Each refresh creates new item contexts. Set receives false here, while the
            // single-pack form passes true.
            Items.Set(states.Select(item =>
            {
                var context = new AggressivePackContext();
                context.Set(user, item, false);
                return context;
            }));
        }
    }
}
