/*
 * A view model for one gem. Set copies the gem's id, type and level into bindable properties and
 * derives zero-based icon and type indexes. Clear hides the icon by setting its index to -1.
 */
using Assets.Dependencies.Logging;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Model.Common.Localization;

namespace Assets.ViewModel.Base.Forms.Gems
{
    public class GemContext : SimpleContext, ISettableContext<GemContext.Params>
    {
        public class Params
        {
            public long Id;
            public int TypeId;
            public int Level;
            public bool Enabled;
        }

        public readonly LongProperty Id = new LongProperty();
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly IntProperty TypeId = new IntProperty();
        public readonly IntProperty TypeIndex = new IntProperty();
        public readonly IntProperty Level = new IntProperty();

        public readonly BoolProperty GemEnabled = new BoolProperty();
        public readonly StringProperty GemsLevel = new StringProperty();


        public void Set(Params values)
        {
            Id.Set(values.Id);
            TypeId.Set(values.TypeId);
            Level.Set(values.Level);
            // Levels start at 1, so level 1 maps to icon 0 and level 3 to icon 2.
            IconIndex.Set(values.Level - 1);
            // Type ids are offset by 3001, so TypeId 3001 gives index 0 and 3004 gives index 3.
            TypeIndex.Set(values.TypeId - 3001);

            GemEnabled.Set(values.Enabled);
            GemsLevel.Set(Localizer.Instance.Localize("froms-gems-gemItem-level", values.Level));
        }

        public void Clear()
        {
            // Only the icon index is reset; id, type, level and the enabled flag keep their last
            // values.
            IconIndex.Set(-1);
        }
    }
}
