using Assets.ViewModel.Controls.Wizard;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    /// <summary>
    /// The reinforcements tutorial as the provider names it; no step of it is defined yet.
    /// </summary>
    public class ReinforcementsWizardContext : BaseWizardContext
    {
    }
}
