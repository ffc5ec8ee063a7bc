/*
 * One entry in the avatar list. Set copies the index, initial highlight and callback from Params,
 * and OnClick reports the item's SpriteIndex back through that callback.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.SelectAvatar
{
    public class SelectAvatarItemContext : SimpleContext, ISettableContext<SelectAvatarItemContext.Params>
    {
        public readonly BoolProperty ItemSelected = new BoolProperty();
        public readonly IntProperty SpriteIndex = new IntProperty();
        /// <summary>
        /// Supplied through Set; it stays null until then, and OnClick does nothing in that state.
        /// </summary>
        protected Action<int> OnClickAction;

        public SelectAvatarItemContext() { }

        public void Set(Params data)
        {
            SpriteIndex.Set(data.AvatarIndex);
            ItemSelected.Set(data.IsSelected);
            OnClickAction = data.Callback;
        }

        public void OnClick()
        {
            // Passes the item's own index, so one shared callback can serve every item in the
            // list.
            if (OnClickAction != null)
                OnClickAction(SpriteIndex.Value);
        }

        public class Params
        {
            public int AvatarIndex;
            public Action<int> Callback;
            /// <summary>
            /// Copied into ItemSelected by Set; the picker's GetAvatars leaves it false.
            /// </summary>
            public bool IsSelected;
        }
    }
}
