using UnityEngine;

namespace Assets.Views.Controls.Helpers
{
    /// <summary>
    /// A marker component with no behaviour of its own.
    /// </summary>
    public class WizardSelector : MonoBehaviour
    {
    }
}
