/*
 * One selectable favorite type in a picker. Set gives it a type, an icon id and a localized title.
 * A click reports the type to OnSelect listeners and then marks this item active; other items are
 * not deactivated here.
 */
using System;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay.Misc;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Forms.CommandCenter.Contacts
{
 public class FavoriteUserTypeItemContext : SimpleContext
    {
        public readonly BoolProperty IsActive = new BoolProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly IntProperty TypeId = new IntProperty();

        public event Action<FavoriteUserTypeId> OnSelect; 

        public FavoriteUserTypeId FavoriteTypeId { get; private set; }

        public void Set(FavoriteUserTypeId typeId, string title)
        {
            int iconTypeId = UsersHelper.GetFavoriteUserIconTypeId(typeId);

            // An unknown type leaves the item unchanged.
            if (iconTypeId == -1)
                return;

            FavoriteTypeId = typeId;
            TypeId.Set(iconTypeId);
            Title.Set(Localizer.Instance.Localize(title));
        }

        public void Activate()
        {
            IsActive.Set(true);
        }

        public void Deactivate()
        {
            IsActive.Set(false);
        }

        public void OnClick()
        {
            // Listeners run before this item becomes active.
            if (OnSelect != null)
                OnSelect(FavoriteTypeId);

            Activate();
        }
    }
}
