/*
 * Opens a help popup on click from two bound localization keys. Bind resolves the main key from
 * Path and the extra key from ExtraPath, which RegisterPaths adds to the base paths. OnClick
 * localizes them and, by Type, opens the wizard popup with fixed UI flags or a simple popup
 * holding both texts.
 */
using Assets.Model.Common.Localization;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Base.Common.Misc;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel;
using Binding = Assets.Views.Common.Binding.Core.NguiBinding;

namespace Assets.Views.Base.Controls.Wizard.Helpers
{
    public class WizardFormHelper : Binding
    {
        /// <summary>
        /// Path of the extra text key, registered alongside the base Path.
        /// </summary>
        public BindingPath ExtraPath;

        public bool ShowGirl = true;

        public bool ShowExtraText;

        public ViewTypes Type;

        private Property<string> _key;
        private Property<string> _extraKey;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            RegisterPath(ref ExtraPath);
        }

        protected override void Bind()
        {
            _key = this.FindProperty<string>(Path);
            _extraKey = this.FindProperty<string>(ExtraPath);
        }

        protected override void Unbind()
        {
            _key = null;
            _extraKey = null;
        }

        protected void OnClick()
        {
            // Both properties are required even for Default, where the extra text may be empty.
            if (_key == null || _extraKey == null) return;

            switch (Type)
            {
                case ViewTypes.Default:
                    // An empty extra key gives empty text instead of being localized.
                    string extratText = !string.IsNullOrEmpty(_extraKey.Value) ? Localizer.Instance.Localize(_extraKey.Value) : string.Empty;
                    // The Default popup always locks the UI and shows the full shade, close button
                    // and big assistant; only the girl and extra text follow the fields.
                    SingletonBehavior<WizardManager>.Instance.Popup.Open(new WizardStepUIState
                                                                                                {
                                                                                                    Text = Localizer.Instance.Localize(_key.Value),
                                                                                                    LockUi = true,
                                                                                                    ShowFullShade = true,
                                                                                                    ShowCloseButton = true,
                                                                                                    ShowBigAssistant = true,                                                                                                    
                                                                                                    ShowExtraText = ShowExtraText,
                                                                                                    ShowGirl = ShowGirl,
                                                                                                    ExtraText = extratText
                                                                                                });
                    break;
                case ViewTypes.SimpleType:
                    // Main text, a blank line, then the extra text; for example "A" and "B" give
                    // "A \n\n B". The extra key is localized here even when empty.
                    AppViewModel.Popups.Open(PopupType.FormWizardHelperSimplePopup, string.Format("{0} \n\n {1}", Localizer.Instance.Localize(_key.Value), Localizer.Instance.Localize(_extraKey.Value)));
                    break;
            }
        }

        public enum ViewTypes { Default, SimpleType}
    }
}
