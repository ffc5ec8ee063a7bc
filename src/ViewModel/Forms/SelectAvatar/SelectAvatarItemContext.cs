/*
 * One avatar tile: Set stores the avatar index as both Index and SpriteIndex along with a selected
 * flag. A click passes Index to the handler the parent form put in OnItemClick.
 */
using System;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Shop;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using DatabaseUploader.Model.Avatar;

namespace Assets.ViewModel.Forms.SelectAvatar
{
    public class SelectAvatarItemContext : SimpleContext
    {
        public readonly BoolProperty ItemSelected = new BoolProperty();
        public readonly IntProperty SpriteIndex = new IntProperty();
        public Action<int> OnItemClick;

        public int Index { get; private set; }

        public SelectAvatarItemContext Set(int avatarIndex, bool selected)
        {
            ItemSelected.Set(selected);
            SpriteIndex.Set(avatarIndex);
            Index = avatarIndex;
            return this;
        }

        public void OnClick()
        {
            // With no handler assigned, a click does nothing.
            if (OnItemClick != null)
                OnItemClick.Invoke(Index);
        }
    }
}
