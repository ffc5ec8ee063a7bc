using System.Collections.Generic;
using Assets.Views.Base.Controls.Wizard;
using UnityEngine;

namespace Assets.Views.Controls.Wizard
{
    /// <summary>
    /// Holds the sound items available to the wizard.
    /// </summary>
    public class WizardSoundHolder : MonoBehaviour
    {
        public List<WizardSoundItem> Clips;
    }
}
