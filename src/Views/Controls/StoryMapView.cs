using Assets.ViewModel.Base.Forms.Radar;

namespace Assets.Views.Controls
{
    using Assets.Views.Base.Common;
    using Assets.Views.Common;
    using Assets.ViewModel.Forms.Radar;

    /// <summary>
    /// The view bound to StoryMapContext. The map helpers query it for the unlocked level.
    /// </summary>
    public class StoryMapView : BaseView<StoryMapContext>
    {
    }
}
