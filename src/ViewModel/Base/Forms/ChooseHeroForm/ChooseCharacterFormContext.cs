/*
 * View model for a form where the user picks a character and applies the choice by using a
 * black-market item. Refresh reads that item's price, the owned count and the user's current
 * character, then builds one selectable entry per static character. Each entry calls back into
 * SetCharacterInfo when chosen, which fills the detail properties and records the pending
 * selection. OnUseItem sends the selection as a SetRaceAndGenderCmd. OnBuyAndUseItem first buys
 * one item with the price cached by Refresh, then runs the same use path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.AbTests;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms.UserInfo;
using Assets.ViewModel.Forms.UserInfo;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using AppModel = Assets.Model.AppModel;

namespace Assets.ViewModel.Base.Forms.ChooseHeroForm
{
    public class ChooseCharacterFormContext : FormContext
    {
        #region Fields

        public readonly Collection<SelectCharacterItemContext> Characters = new Collection<SelectCharacterItemContext>();
        public readonly CharacterContext Character = new CharacterContext();
        public readonly BoolProperty ShowInfo = new BoolProperty();
        public readonly BoolProperty ShowUseButton = new BoolProperty();
        public readonly IntProperty RaceIndex = new IntProperty();
        public readonly IntProperty HeroIndex = new IntProperty();
        public readonly IntProperty Quantity = new IntProperty();
        public readonly StringProperty RaceTitle = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly StringProperty ItemTitle = new StringProperty();
        public readonly StringProperty Price = new StringProperty();
        /// <summary>
        /// Assigned only in Refresh and read by OnBuyAndUseItem, so a purchase depends on Refresh
        /// having run.
        /// </summary>
        private Assets.Model.Gameplay.Common.Resources _price;
        /// <summary>
        /// Character shown in the details and sent by OnUseItem; it changes on every
        /// SetCharacterInfo call, even for an id with no static data.
        /// </summary>
        private int _selectedCharacter;
        /// <summary>
        /// The user's character as of the last Refresh, used to detect picking the same character
        /// again.
        /// </summary>
        private int _currentCharacter;

        #endregion

        #region Override

        protected override void Initialize(UserReadContext user)
        {
            TitleText.Set(Localizer.Instance.Localize("forms-chooseHero-chooseYourHeroTitle"));
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Character.OnCharacterChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // The same id is used again in OnBuyAndUseItem, so both places must stay in step.
            var itemId = 902;
            var item = Assets.Model.Gameplay.Static.StaticData.Current.BlackMarketData.GetType(itemId);
            if (item == null)
                return;

            _price = user.Shop.GetBlackMarketItemPrice(item);
            _currentCharacter = user.Character.CharacterTypeId;
            ItemTitle.Set(item.Name);
            Price.Set(_price.GoldMoney);

            var count = user.BlackMarket.GetItemsCount(itemId);
            // The use button appears only when at least one item is owned; with zero, the view has
            // to fall back to the buy path.
            ShowUseButton.Set(count > 0);
            Quantity.Set(count);
            Characters.Set(GetCharacters(user));
            // Resets the details and the pending selection to the current character, discarding
            // any earlier pick.
            SetCharacterInfo(_currentCharacter);
            ShowInfo.Set(false);
        }

        #endregion

        private IEnumerable<SelectCharacterItemContext> GetCharacters(UserReadContext user)
        {
            foreach (var v in Assets.Model.Gameplay.Static.StaticData.Current.CharacterData.Characters)
            {
                var item = new SelectCharacterItemContext();
                // Passes SetCharacterInfo as the click callback, so selecting an entry updates
                // this form's details.
                item.Set(v, SetCharacterInfo, _currentCharacter);
                yield return item;
            }
        }

        private void SetCharacterInfo(int id)
        {
            // The clicked entry marks itself selected in OnSelect, so only the others are cleared
            // here, keeping a single selection.
            foreach (var item in Characters.Where(x => x.Id != id))
                item.Selected.Set(false);

            _selectedCharacter = id;
            var characterInfo = Assets.Model.Gameplay.Static.StaticData.Current.CharacterData.Characters.FirstOrDefault(c => c.Id == id);
            // An unknown id still clears the other entries and updates _selectedCharacter, but the
            // detail labels keep the previous character's text.
            if (characterInfo == null)
                return;

            Name.Set(characterInfo.Name);
            RaceIndex.Set((int)characterInfo.CharacterRace);
            HeroIndex.Set(id);
            Character.Set(id, false);
            // A race outside these three cases leaves RaceTitle unchanged from the last character.
            switch (characterInfo.CharacterRace)
            {
                case Race.Human:
                    RaceTitle.Set(Localizer.Instance.Localize("forms-common-troopsGroupIdInfantry"));
                    break;
                case Race.Orc:
                    RaceTitle.Set(Localizer.Instance.Localize("forms-common-troopsOrderIdArmoured"));
                    break;
                case Race.Elf:
                    RaceTitle.Set(Localizer.Instance.Localize("forms-common-troopsOrderIdArtillery"));
                    break;
            }
            Description.Set(characterInfo.Description);
        }

        public void OnShowInfo()
        {
            ShowInfo.Set(true);
        }

        public void OnCloseInfo()
        {
            ShowInfo.Set(false);
        }

        public void OnUseItem()
        {
            bool complete;
            using (var user = AppModel.ReadUser())
            {
                var quest = user.Quests.GetStateByPrototype(AppModel.AbTest.IsUserInGroup(AbTestGroupId.ElvesUnityWizard)
                                                                ? 200112
                                                                : 216000);
                // True only when the quest state exists and is not yet completed; a missing state
                // gives false.
                complete = quest != null && quest.StateId != Model.Gameplay.Quests.Data.QuestStateId.Completed;
            }

            // Example: current 3, selected 3, and the quest is already completed, so complete is
            // false and the alert is shown without sending a command. If the quest were still
            // open, the same character would be sent anyway.
            if (_selectedCharacter == _currentCharacter && !complete)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-chooseHero-sameCharacterSelectedAlert"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
                MarkAsDirty();
                return;
            }
            var cmd = new Model.Base.Gameplay.Character.Commands.SetRaceAndGenderCmd(_selectedCharacter);
            cmd.BlockUi().Execute();
        }

        public void GoToCharacterInventory()
        {
            AppViewModel.Forms.Open(FormType.CurrentUserInfoForm, new UserInfoContext.State(UserInfoContext.Tab.Inventory));
        }

        public void OnBuyAndUseItem()
        {
            var itemId = 902;
            var cmd = new Model.Gameplay.Shop.BlackMarket.Commands.BuyBlackMarketItemCmd(itemId, false, 1);
            // Buys one item without sending the command yet; IfOk makes OnUseItem run only after
            // the purchase succeeds.
            var callback = new Action(cmd.IfOk(cmd1 => OnUseItem()).Execute);
            // ValidatePurchase gets the price and runs the callback when it accepts the purchase.
            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params { Price = _price, OnOkCallback = callback });
        }
    }
}
