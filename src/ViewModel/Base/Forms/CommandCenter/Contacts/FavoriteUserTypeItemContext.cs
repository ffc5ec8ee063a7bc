/*
 * Represents one selectable favourite-user category with a localized title, an icon type id and an
 * active flag. A parent configures it through Set(Params), which also replaces its select
 * callback. A click reports FavoriteTypeId to that callback and then marks this item active.
 */
using System;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Misc;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;

namespace Assets.ViewModel.Base.Forms.CommandCenter.Contacts
{
    public class FavoriteUserTypeItemContext : SimpleContext, ISettableContext<FavoriteUserTypeItemContext.Params>
    {
        public readonly BoolProperty IsActive = new BoolProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly IntProperty TypeId = new IntProperty();
        private Action<FavoriteUserTypeId> _onSelect;

        public event Action<FavoriteUserTypeId> OnSelect
        {
            add { _onSelect += value; }
            remove { _onSelect -= value; }
        }

        public FavoriteUserTypeId FavoriteTypeId { get; private set; }

        public void Set(Params value)
        {
            // If the type has no icon the overload returns early, but the callback and active flag
            // below are still applied.
            Set(value.UserTypeId, value.Title);
            // Plain assignment replaces any handlers added through OnSelect rather than adding to
            // them.
            _onSelect = value.Callback;
            IsActive.Set(value.IsActive);
        }

        public void Set(FavoriteUserTypeId typeId, string title)
        {
            int iconId = AvatarHelper.GetFavoriteUserIconTypeId(typeId);
            // An icon id of -1 leaves the type, icon and title from the previous Set unchanged.
            if (iconId == -1) return;

            FavoriteTypeId = typeId;
            TypeId.Set(iconId);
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
            // The callback runs before this item becomes active.
            if (_onSelect != null) _onSelect.Invoke(FavoriteTypeId);
            Activate();
        }

        public class Params
        {
            public FavoriteUserTypeId UserTypeId;
            public string Title;
            public Action<FavoriteUserTypeId> Callback;
            public bool IsActive;
        }
    }
}
