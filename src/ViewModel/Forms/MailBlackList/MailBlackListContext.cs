/*
 * View-model for the black list form: each refresh rebuilds the rows from the user's blocked ids
 * and sets a flag for whether the list is empty.
 */
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Forms.MailBlackList
{
    public class MailBlackListContext : FormContext
    {
        public readonly Collection<BlackListItemContext> BlackList = new Collection<BlackListItemContext>();

        public readonly BoolProperty IsBlackListEmpty = new BoolProperty();

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-MailClient-mailBlackListTitle");
        }

        protected override void Refresh(UserReadContext user)
        {
            var ignores = user.Messages.BlackList.ToList();
            BlackList.Set(ignores, u => new BlackListItemContext(u));
            // Read after Set so the flag matches the new row count; an empty model list gives
            // true.
            IsBlackListEmpty.Set(BlackList.ItemsCount == 0);
        }
    }
}
