/*
 * Declares an empty class with no members.
 */
namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class WizardUtils
    {
    }
}
