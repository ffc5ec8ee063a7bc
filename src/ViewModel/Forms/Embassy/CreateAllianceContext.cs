/*
 * Drives the create-alliance tab. It shows the required owner level and the gold price, tracks
 * whether the user's level is high enough, and lets the user build an emblem from color,
 * background and logo pickers. Initialize builds the picker collections and resets the emblem ids
 * to 1,1,1. Each picker click writes into the shared _emblemData, redraws Emblem and moves the
 * selection mark. OnCreateAllianceClick checks gold with MiniBankHelper, then checks the name and
 * abbreviation with ProfanityManager, and only then sends CreateAllianceCmd with the emblem
 * string.
 */
namespace Assets.ViewModel.Forms.Embassy
{
    #region Using Directives

    using System.Collections.Generic;
    using Assets.Model;
    using Assets.Model.Common.Localization;
    using Assets.Model.Common.Misc;
    using Assets.Model.Common.ProfanityFilter;
    using Assets.Model.Gameplay;
    using Assets.Model.Gameplay.Alliances.Commands;
    using Assets.Model.Gameplay.Common;
    using Assets.Model.Gameplay.Static;
    using Assets.ViewModel.Common.Contextes;
    using Assets.ViewModel.Common.Contextes.Core;
    using Assets.ViewModel.Forms.Embassy.Emblem;
    using Assets.ViewModel.Popups;
using Assets.ViewModel.Base;

    #endregion

    public class CreateAllianceContext : RefreshableContext
    {
        /// <summary>
        /// Shared emblem state. The select handlers edit it in place, and the create command reads
        /// it. Initialize replaces the starting ids 0,0,0 with 1,1,1.
        /// </summary>
        private readonly AllianceEmblemData _emblemData = new AllianceEmblemData().Set(0, 0, 0);
        private string _allianceName;

        public readonly AllianceEmblemContext Emblem = new AllianceEmblemContext();
        public readonly Collection<AllianceEmblemColorContext> Colors = new Collection<AllianceEmblemColorContext>();
        public readonly Collection<AllianceEmblemBackgroundContext> Backgrounds = new Collection<AllianceEmblemBackgroundContext>();
        public readonly Collection<AllianceEmblemLogoContext> Logos = new Collection<AllianceEmblemLogoContext>();

        public readonly StringProperty RequiredLevel = new StringProperty();
        public readonly LongProperty Cost = new LongProperty();
        public readonly BoolProperty IsEnoughLevel = new BoolProperty();

        public readonly StringProperty AllianceName = new StringProperty(string.Empty);
        public readonly StringProperty AllianceAbb = new StringProperty(string.Empty);

        protected override void Initialize(UserReadContext user)
        {
            // Fails early when the app is active but static data is missing, since every value set
            // below reads it.
            if (AppModel.IsActive && StaticData.Current == null)
            {
                throw new System.InvalidOperationException("Cannot init CreateAlliance tab without StaticData");
            }

            ILocalizator localizator = Localizer.Instance;
            string text = localizator.Localize("forms-embassy-createAlliance-level");
            // The localized text is used as a format string, with the minimum owner level as its
            // argument.
            RequiredLevel.Set(string.Format(text, StaticData.Current.AllianceData.MinimumOwnerLevel));
            Cost.Set(StaticData.Current.AllianceData.AllianceCreationGoldMoneyPrice);
            // Picker ids start at 1 and match the first item of each collection, which
            // FillEmblemGenerator marks as selected.
            _emblemData.Set(1, 1, 1);
            _allianceName = string.Empty;
            Emblem.Set(_emblemData, _allianceName);
            FillEmblemGenerator();
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Refresh runs again when experience changes, so IsEnoughLevel follows level-ups while
            // the tab is open.
            Subscriber.Enable(user.Experience.OnChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // For example, with a minimum of 10, level 10 gives true and level 9 gives false.
            IsEnoughLevel.Set(StaticData.Current.AllianceData.MinimumOwnerLevel <= user.Experience.Level);
        }

        private void FillEmblemGenerator()
        {
            var colors = new List<AllianceEmblemColorContext>();
            // Color ids run from 1 to the length of the emblem data's Colors table. Background ids
            // are fixed at 1 to 20 and logo ids at 1 to 92.
            for (int i = 1; i <= AllianceEmblemData.Colors.Length; i++)
            {
                var color = new AllianceEmblemColorContext().Set(i);
                color.OnClick.Subscribe(OnColorSelect);
                colors.Add(color);
            }
            Colors.Set(colors);

            var backgrounds = new List<AllianceEmblemBackgroundContext>();
            for (int i = 1; i <= 20; i++)
            {
                var bg = new AllianceEmblemBackgroundContext().Set(i);
                bg.OnClick.Subscribe(OnBackgroundSelect);
                backgrounds.Add(bg);
            }
            Backgrounds.Set(backgrounds);

            var logos = new List<AllianceEmblemLogoContext>();
            for (int i = 1; i <= 92; i++)
            {
                var l = new AllianceEmblemLogoContext().Set(i);
                l.OnClick.Subscribe(OnLogoSelect);
                logos.Add(l);
            }
            Logos.Set(logos);

            // Prevents indexing item 0 of an empty collection. Only the color count depends on
            // data, because backgrounds and logos always have 20 and 92 items.
            if (Colors.Count <= 0 || Logos.Count <= 0 || Backgrounds.Count <= 0)
            {
                return;
            }

            Backgrounds[0].IsSelected.Set(true);
            Colors[0].IsSelected.Set(true);
            Logos[0].IsSelected.Set(true);
        }

        public void OnCreateAllianceClick()
        {
            // Only the first amount is set, to the creation price, and all other amounts are zero.
            var resources = new Resources(Cost, 0, 0, 0, 0, 0);
            
            // Continues to the name checks only when CheckAndOpen returns true.
            bool ok = MiniBankHelper.CheckAndOpen(resources);
            if (ok)
            {
                IfEnough();
            }
        }

        private void IfEnough()
        {
            // The name is checked before the abbreviation. At most one alert is shown, and nothing
            // is sent if either check fails.
            if (!ProfanityManager.CheckAllianceName(AllianceName))
            {
                AppViewModel.Popups.Open(PopupType.AlertPopup,
                                         new AlertPopupContext.State
                                             {
                                                 Buttons = DialogResult.Ok,
                                                 IsCancellable = true,
                                                 Message =
                                                     Localizer.Instance.Localize("popups-createAlliance-wrongWords")
                                             });
                return;
            }

            if (!ProfanityManager.CheckAllianceShortName(AllianceAbb))
            {
                AppViewModel.Popups.Open(PopupType.AlertPopup,
                                         new AlertPopupContext.State
                                             {
                                                 Buttons = DialogResult.Ok,
                                                 IsCancellable = true,
                                                 Message =
                                                     Localizer.Instance.Localize(
                                                         "popups-createAlliance-wrongSymbolsInAbbreviation")
                                             });
                return;
            }

            // The emblem is sent as a string built from the current color, background and logo
            // ids.
            var cmd = new CreateAllianceCmd(AllianceName, AllianceAbb, _emblemData.AllianceEmblemString);
            cmd.Execute();
        }

        /// <summary>
        /// Each select handler stores the id, redraws the emblem, and then marks only the matching
        /// item as selected. Colors are matched by Index, while backgrounds and logos are matched
        /// by Id.
        /// </summary>
        public void OnColorSelect(int id)
        {
            _emblemData.ColorId = id;
            Emblem.Set(_emblemData, _allianceName);
            foreach (AllianceEmblemColorContext item in Colors)
            {
                item.IsSelected.Set(item.Index == id);
            }
        }

        public void OnBackgroundSelect(int id)
        {
            _emblemData.BackgroundId = id;
            Emblem.Set(_emblemData, _allianceName);
            foreach (AllianceEmblemBackgroundContext item in Backgrounds)
            {
                item.IsSelected.Set(item.Id == id);
            }
        }

        public void OnLogoSelect(int id)
        {
            _emblemData.LogoId = id;
            Emblem.Set(_emblemData, _allianceName);
            foreach (AllianceEmblemLogoContext item in Logos)
            {
                item.IsSelected.Set(item.Id == id);
            }
        }
    }
}
