using System;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Common.Binding.Core.Helpers;

namespace Assets.Views.NGUI.Controls.Bindings
{
    /// <summary>
    /// Shows the icon of a content: the bound property is a SceneObjectType or a long or int id,
    /// and the sprite name is Template formatted with the id.
    /// </summary>
    public abstract class BaseContentIconBinding : NguiBinding
    {
        public string Template = "{0}";

        /// <summary>
        /// Set by subclasses whose frame depends on the scene object type of the id.
        /// </summary>
        protected bool GetSceneObjectTypeById;

        protected Property<SceneObjectType> SceneObjectType;
        protected Property<long> ContentIdLong;
        protected Property<int> ContentIdInt;

        protected UISprite SpriteReceiver;

        protected override void OnAwake()
        {
            SpriteReceiver = gameObject.GetComponent<UISprite>();

            if (SpriteReceiver == null)
            {
                throw new NullReferenceException("SpriteReceiver == null");
            }
        }

        protected override void Bind()
        {
            Property property = FindProperty(Path);
            if (property == null)
            {
                return;
            }

            if (!PropertiesHelper.TryGetProperty(property, out SceneObjectType)
                && !PropertiesHelper.TryGetProperty(property, out ContentIdLong)
                && !PropertiesHelper.TryGetProperty(property, out ContentIdInt))
            {
                return;
            }

            property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref SceneObjectType);
            Unsubscribe(ref ContentIdLong);
            Unsubscribe(ref ContentIdInt);
        }

        protected override void OnChange()
        {
            long contentId = -1;

            if (SceneObjectType != null && SceneObjectType.Value != null)
            {
                contentId = SceneObjectType.Value.Id;
            }
            else if (ContentIdLong != null)
            {
                contentId = ContentIdLong.Value;
            }
            else if (ContentIdInt != null)
            {
                contentId = ContentIdInt.Value;
            }

            // -1 means nothing to show; the current sprite stays.
            if (contentId >= 0)
            {
                SetContentFrame(contentId);
            }

            base.OnChange();
        }

        protected virtual void SetContentFrame(long contentId)
        {
            if (SpriteReceiver == null)
            {
                return;
            }

            SpriteReceiver.spriteName = string.Format(Template, contentId);
            SpriteReceiver.GetAtlasSprite();
        }
    }
}
