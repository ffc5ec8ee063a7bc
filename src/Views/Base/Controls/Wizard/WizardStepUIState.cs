using System;

namespace Assets.Views.Base.Common.Misc
{
    /// <summary>
    /// What the tutorial popup shows for a step, the voice track played with it, and whether the
    /// tutorial may resume from the step.
    /// </summary>
    [Serializable]
    public class WizardStepUIState
    {
        public string Text;
        public string ExtraText;
        public bool LockUi;
        public bool ShowFullShade;
        public bool ShowCloseButton;
        public bool ShowBigAssistant;
        public bool ShowExtraText;
        public bool ShowGirl;
        public bool ResumePoint;
        public string SoundTrack;
    }
}
