/*
 * Shows a sector skin icon on this GameObject's UISprite. The bound property holds either a sector
 * skin value, mapped to an index through GlobalMapSectorsHelper, or a plain integer index. The
 * index picks a name from the global sector skin icon list, and "_preview" is appended when
 * Preview is set. The sprite uses the regular atlas if that atlas contains the name, otherwise the
 * buyable one. A missing or out-of-range index leaves the sprite unchanged.
 */
using System;

using Assets.Model;
using Assets.Model.Gameplay.SectorScene;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Common.Binding.Core.Helpers;
using Assets.Views.Controls.Helpers;

using UnityEngine;

namespace Assets.Views.Controls.Bindings
{
    [AddComponentMenu("Braredex/Bindings/Game/Sector Skin Icon Binding")]
    public class SectorSkinIconBinding : Views.Common.Binding.Core.NguiBinding
    {
        [Serializable]
        public class Atlases
        {
            public UIAtlas RegularSectorAtlas;
            public UIAtlas BuyableSectorAtlas;
        }

        public bool Preview = true;
        public Atlases AtlasesParams;
        
        protected Property<int> ContentIdInt;
        protected Property<SectorSkinType> SectorSkinType;

        protected UISprite SpriteReceiver;
        protected UIWidget Widget;

        protected override void OnAwake()
        {
            Widget = gameObject.GetComponent<UIWidget>();
            SpriteReceiver = gameObject.GetComponent<UISprite>();

            if (SpriteReceiver == null)
            {
                // A missing UISprite fails at Awake rather than at the first value change.
                throw new NullReferenceException("SpriteReceiver == null");
            }
        }

        protected override void Bind()
        {
            // Nothing is bound while the model is inactive, so the icon keeps its current sprite.
            if (!AppModel.IsActive)
            {
                return;
            }

            Property property = FindProperty(Path);
            if (property == null)
            {
                return;
            }

            // The skin type is tried first, and the integer only if that fails; a property of
            // neither type is not subscribed.
            if (!PropertiesHelper.TryGetProperty(property, out SectorSkinType)
                && !PropertiesHelper.TryGetProperty(property, out ContentIdInt))
            {
                return;
            }

            property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref SectorSkinType);
            Unsubscribe(ref ContentIdInt);
        }

        protected override void OnChange()
        {
            // The value stays -1 when neither typed property resolves, and SetContentFrame rejects
            // it.
            int contentId = -1;

            if (SectorSkinType != null && SectorSkinType.Value != null)
            {
                contentId = (int)GlobalMapSectorsHelper.GetCustomSectorSkin(SectorSkinType.Value.Id);
            }
            else if(ContentIdInt != null)
            {
                contentId = (int)ContentIdInt;
            }

            SetContentFrame(contentId);

            base.OnChange();
        }

        protected virtual void SetContentFrame(int contentId)
        {
            if (SpriteReceiver == null)
            {
                return;
            }

            var spritesNames = GlobalSpriteNamesList.GetIconsNames(GlobalSpriteNamesList.IconsListType.SectorSkins);

            if (contentId < 0 || contentId >= spritesNames.Count)
            {
                return;
            }

            var spriteName = spritesNames[contentId];
            if (Preview)
            {
                spriteName += "_preview";
            }

            // The atlas is switched only when both atlases are assigned; otherwise the current
            // atlas is kept and only the name changes.
            if (AtlasesParams.RegularSectorAtlas != null && AtlasesParams.BuyableSectorAtlas != null)
            {
                SpriteReceiver.atlas = AtlasesParams.RegularSectorAtlas.GetSprite(spriteName) != null
                    ? AtlasesParams.RegularSectorAtlas
                    : AtlasesParams.BuyableSectorAtlas;
            }
            SpriteReceiver.spriteName = spriteName;
            SpriteReceiver.GetAtlasSprite();
        }
    }
}
