/*
 * Form shell around the avatar picker: it sets the localized title once and exposes a
 * SelectAvatarContext as Context, which does all the selecting and buying. Its own Refresh only
 * checks that the model is active and throws otherwise.
 */
using System;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;

namespace Assets.ViewModel.Base.Forms.SelectAvatar
{
    public class SelectAvatarFormContext : FormContext
    {
        /// <summary>
        /// Keeps the base class's Initialize, which sets IsForm to true, so stock is shown as
        /// localized text.
        /// </summary>
        public readonly SelectAvatarContext Context = new SelectAvatarContext();

        public SelectAvatarFormContext() { }

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-selectAvatar-title");
        }

        protected override void Refresh(UserReadContext user)
        {
            if (!AppModel.IsActive)
                throw new InvalidOperationException("Cannot init SelectAvatar without StaticData");
        }
    }
}
