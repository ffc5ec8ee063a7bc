/*
 * Binds the building levels info context to its form type identifier.
 */
using Assets.Views.Base.Common;
using Assets.Views.Common;


namespace Assets.ViewModel.Base.Forms.BuildingLevelsInfo
{
    public class BuildingLevelsInfoForm : Form<BuildingLevelsInfoContext>
    {
        public override FormType Type => FormType.BuildingLevelsInfoForm;
    }
}
