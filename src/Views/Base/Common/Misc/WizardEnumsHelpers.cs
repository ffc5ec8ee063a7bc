using UnityEngine;

namespace Assets.Views.Base.Common.Misc
{
    /// <summary>
    /// Inspector markers for int fields that hold wizard ids and wizard step ids.
    /// </summary>
    public static class WizardEnumsHelpers
    {
        public class WizardStepIdAsInt : PropertyAttribute
        {
        }

        public class WizardIdAsInt : PropertyAttribute
        {
        }
    }
}
