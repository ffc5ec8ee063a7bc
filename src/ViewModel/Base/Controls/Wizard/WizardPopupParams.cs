/*
 * A bag of options for one wizard popup: a callback, a text, an optional navigation arrow type and
 * a set of display and behaviour flags. Every field starts off, false or null, so a caller sets
 * only what a step needs. Nothing in this class reads the fields.
 */
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class WizardPopupParams
    {
        public System.Action WizardCallback = null;

        public bool LockUi = false;

        public bool ShowClickableBlocker = false;
        public bool ShowClickableBlocker2 = false;

        public bool EnableSelectionArea = false;

        public bool EnableClickableBlockerAfterContinue = false;
        public bool ShowAssistanAfterContinue = false;
        public bool ShowFullShadeAfterContinue = false;

        public bool ShadeUi = false;
        public bool ShowFullShade = false;
        
        public bool ShowNavigation = false;
        public bool ShowAssistant = false;
        
        public bool ShowCloseButton = false;
        public bool ShowNextButton = false;
        public bool ShowNextButton2 = false;
        public bool ShowSkipButton = false;

        public bool ResetShadeAfterClick = false;
        public bool ResetSelectionAreaAfterClick = false;

        public bool NeedPlaySound = false;

        public string Text = null;

        /// <summary>
        /// Nullable, so "no arrow" is kept apart from every value of ArrowType.
        /// </summary>
        public WizardPopupContext.ArrowType? NavArrowType = null;
    }
}
