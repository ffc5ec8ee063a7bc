/*
 * A view model for one gem list entry. Set copies the icon index and count and builds a localized
 * level string from the gem level. Set always leaves Enable false, and a click only writes a log
 * line.
 */
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Common.Logging;

namespace Assets.ViewModel.Base.Forms.Gems
{
    public class GemItemContext : SimpleContext, ISettableContext<GemItemContext.Params>

    {
        public class Params
        {
            public int GemIconIndex;
            public int GemsCount;
            public int GemLevel;
        }

        public readonly IntProperty IconIndex = new IntProperty();
        public readonly IntProperty Count = new IntProperty();
        public readonly StringProperty Level = new StringProperty();
        public readonly BoolProperty Enable = new BoolProperty();

        /// <summary>
        /// One logger is shared by every instance; the declaring type is taken from the current
        /// method's reflection info.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public void Set(Params value)
        {
            IconIndex.Set(value.GemIconIndex);
            Count.Set(value.GemsCount);
            Level.Set(Localizer.Instance.Localize("froms-gems-gemItem-level", value.GemLevel));
            // Every entry is disabled after Set, whatever its parameters.
            Enable.Set(false);
        }

        public void OnClick()
        {
            // No selection state or navigation follows a click; it is only logged.
            Log.Info("WAS SELECTED GEM !");
        }
   }
}
