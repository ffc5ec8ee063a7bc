using Assets.Views.Base.Common;
using Assets.Views.Common;
using Assets.Views.Base.Common.UI.Property;
using Assets.Views.Base.Gameplay.Common.SceneObjects.BuildingPanels.BuildingLevelsInfo;


namespace Assets.ViewModel.Base.Forms.BuildingLevelsInfo
{
    /// <summary>
    /// Form bound to BuildingLevelsInfoContext and registered under its own form type.
    /// </summary>
    public class BuildingLevelsInfoForm : Form<BuildingLevelsInfoContext>
    {
        public override FormType Type => FormType.BuildingLevelsInfoForm;
    }
}
