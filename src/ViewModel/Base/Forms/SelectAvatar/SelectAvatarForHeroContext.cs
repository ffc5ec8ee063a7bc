/*
 * Reuses the avatar picker with IsForm cleared, so the stock label shows the bare item count
 * instead of the localized in-stock text. Its GetAvatars builds the same list as the base: one
 * item per avatar info, each wired to AvatarChanged.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Base.Forms.SelectAvatar;

namespace Assets.ViewModel.Base.Forms.SelectAvatar
{
    public class SelectAvatarForHeroContext : SelectAvatarContext
    {
        public SelectAvatarForHeroContext() { }

        #region Base

        /// <summary>
        /// Replaces the base Initialize, so IsForm is false for every later refresh.
        /// </summary>
        protected override void Initialize(UserReadContext user)
        {
            IsForm = false;
        }

        #endregion // Base

        protected override IEnumerable<SelectAvatarItemContext.Params> GetAvatars()
        {
            return StaticData.Current.AvatarInfosData.Select(avatarInfo => new SelectAvatarItemContext.Params
            {
                AvatarIndex = avatarInfo.Index,
                Callback = AvatarChanged
            });
        }
    }
}
