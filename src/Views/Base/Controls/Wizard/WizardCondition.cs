using System;
using System.Collections.Generic;

namespace Assets.Views.Base.Common.Misc
{
    /// <summary>
    /// One event a tutorial waits for: its kind and the value it carries (a unique step id for
    /// an explicit call, a FormType for an opened form).
    /// </summary>
    [Serializable]
    public class WizardCondition
    {
        public enum ConditionType { ExplicitCall, FormOpened }

        public ConditionType Type;
        public int Value;

        /// <summary>
        /// Met by an event that matches any of its conditions; an empty root is never met.
        /// </summary>
        [Serializable]
        public class Root
        {
            public List<WizardCondition> Any = new List<WizardCondition>();
        }
    }
}
