/*
 * Shows one global message as a news page with optional next, discuss and go-to buttons. State
 * carries the message and its position in the user's GlobalMessages list. Refresh copies the
 * message into the bound properties and works out which buttons are visible. It then marks the
 * message as read on the next frame, while OnNext opens the form again for the following position.
 * SetGotoButtonData and OnGoto both switch on the message's read action: the first decides whether
 * and how the go-to button is shown, the second carries the action out.
 */
using System;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.ScientificCenter;
using Assets.ViewModel.Forms.UnitShop;
using Assets.ViewModel.Forms.Questinfo;
using UnityEngine;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Questinfo;

namespace Assets.ViewModel.Forms.News
{
    public class NewsContext : FormContext<NewsContext.State>
    {
        public readonly StringProperty Text = new StringProperty();
        public readonly StringProperty ImageUrl = new StringProperty();
        public readonly BoolProperty ShowNext = new BoolProperty();
        public readonly BoolProperty ShowDiscuss = new BoolProperty();
        public readonly BoolProperty ShowGoto = new BoolProperty();
        public readonly StringProperty ButtonText = new StringProperty();
        public readonly StringProperty Date = new StringProperty();
        public readonly StringProperty NewsTitle = new StringProperty();

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-settings-newsTabName");
        }

        protected override void Refresh(UserReadContext user)
        {
            // Without a message nothing is set, so every property keeps the value it had before.
            if (CurrentState.Message == null)
                return;

            NewsTitle.Set(CurrentState.Message.Header ?? string.Empty);

            Text.Set(CurrentState.Message.Text ?? string.Empty);

            var discussAction = CurrentState.Message.Discussion;

            ImageUrl.Set(discussAction != null && discussAction.DiscussionLink != null ? discussAction.DiscussionLink : string.Empty);

            SetGotoButtonData();

            // Next shows only when a later message exists: with 3 global messages, Index 1 gives 3
            // > 2 and shows it, while Index 2 hides it.
            ShowNext.Set(user.Messages.GlobalMessages.Count > CurrentState.Index + 1);
            ShowDiscuss.Set(discussAction != null && CurrentState.Message.Discussion.Enabled);

            // The lambda reads CurrentState when it runs, so it marks whichever message is current
            // on the next frame; the edit scope is disposed right after that single change.
            AppViewModel.CallOnNextFrame(() =>
            {
                using(var edit = AppModel.EditUser())
                    edit.Messages.MarkGlobalMessageAsRead(CurrentState.Message.Id);
            });
        }

        private void SetGotoButtonData()
        {
            var action = CurrentState.Message.ActionOnRead;

            // No read action hides the go-to button and leaves ButtonText as it was.
            if(action == null)
            {
                ShowGoto.Set(false);
                return;
            }

            var localizer = Localizer.Instance;

            switch(action.Type)
            {
                case ClientActionType.OpenBuilding:
                    // The user is read only for this check: the button shows only if the user's
                    // sector has a building of the type in ArgInt, and the label then names that
                    // type.
                    using(var user = AppModel.ReadUserOrUseCurrent())
                        ShowGoto.Set(action.ArgInt != null && user.Sector.GetBuildingByType(action.ArgInt.Value) != null);
                    ButtonText.Set(ShowGoto ? action.ArgInt != null ? localizer.Localize("forms-news-goto", StaticData.GetObjectType(action.ArgInt.Value).Name) : string.Empty : string.Empty);
                    break;
                case ClientActionType.OpenUrl:
                    ShowGoto.Set(!string.IsNullOrEmpty(action.ArgStr));
                    ButtonText.SetLocalizedValue("forms-news-gotoUrl");
                    break;
                case ClientActionType.OpenMap:
                    ShowGoto.Set(true);
                    ButtonText.SetLocalizedValue("forms-news-gotoOnMap");
                    break;
                case ClientActionType.OpenQuest:
                    // Quest and gift actions never show the button here.
                    ShowGoto.Set(false);
                    break;
                case ClientActionType.OpenGift:
                    ShowGoto.Set(false);
                    break;
                case ClientActionType.OpenBank:
                    ShowGoto.Set(true);
                    ButtonText.SetLocalizedValue("forms-news-gotoBank");
                    break;
                case ClientActionType.OpenTechnologyTree:
                    ShowGoto.Set(true);
                    ButtonText.SetLocalizedValue("forms-news-gotoTechnology");
                    break;
                case ClientActionType.OpenUnitShop:
                    ShowGoto.Set(true);
                    ButtonText.SetLocalizedValue("forms-news-gotoUnitShop");
                    break;
                case ClientActionType.OpenBuildingShop:
                    ShowGoto.Set(true);
                    ButtonText.SetLocalizedValue("forms-news-gotoBuildingShop");
                    break;
                // Any action type without a case throws, here and in OnGoto, so a new
                // ClientActionType value needs a case in both switches.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void OnNext()
        {
            using (var user = AppModel.ReadUser())
            {
                // The Next button is only shown when this index exists in GlobalMessages; the new
                // state carries the index forward so the same check is repeated for the next page.
                var newMessage = user.Messages.GlobalMessages[CurrentState.Index + 1];
                AppViewModel.Forms.Open(FormType.NewsForm, new State { Message = newMessage, Index = CurrentState.Index + 1 });
            }
        }

        public void OnDiscuss()
        {
            // Opens a fixed community page in the system browser, whatever the message.
            Application.OpenURL("https://www.facebook.com/pages/Game-Community/0000000000000000");
        }

        public void OnGoto()
        {
            var action = CurrentState.Message.ActionOnRead;
            if(action == null)
                return;
            using (var user = AppModel.ReadUser())
            {
                switch(action.Type)
                {
                    case ClientActionType.OpenBuilding:
                        if(action.ArgInt == null)
                            return;
                        // For this one type id the black market form is opened first, and the
                        // building lookup below still runs afterwards.
                        if (action.ArgInt == 120)
                            AppViewModel.Forms.Open(FormType.BlackMarketForm, null);
                        var sceneObject = user.Sector.GetBuildingByType(action.ArgInt.Value);

                        // If the user has no building of that type, nothing more is opened.
                        if (sceneObject == null)
                            return;

                        AppViewModel.Forms.OpenBuilding(new UserRef<SceneObject>(user, sceneObject));

                        break;
                    case ClientActionType.OpenQuest:
                        if(action.ArgInt != null)
                        {
                            // The quest is looked up by ArgInt and then its state by the quest id;
                            // both are passed to the quest info form.
                            var quest = user.Quests[action.ArgInt.Value];
                            var questState = user.Quests.GetStateById(quest.Id);
                            AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(new UserRef<QuestState>(user, questState), quest));
                        }

                        break;
                    case ClientActionType.OpenUrl:
                        Application.OpenURL(action.ArgStr);
                        break;
                    case ClientActionType.OpenBank:
                        AppViewModel.Forms.Open(FormType.BankForm);
                        break;
                    case ClientActionType.OpenGift:
                        break;
                    case ClientActionType.OpenUnitShop:
                        // ArgInt2 becomes the tab to open and ArgInt the object type to scroll to;
                        // a missing argument stays null rather than turning into a default value.
                        AppViewModel.Forms.Open(FormType.UnitShopForm, new UnitShopContext.State{TabToOpen = action.ArgInt2 != null ? (UnitShopContext.Tab?)action.ArgInt2.Value : null , ScrollToSceneObjectTypeId = action.ArgInt != null ? (int?)action.ArgInt.Value : null});
                        break;
                    case ClientActionType.OpenBuildingShop:
                        break;
                    case ClientActionType.OpenMap:
                        // Open forms are closed before the map is shown.
                        AppViewModel.Forms.Close();
                        AppViewModel.MainScene.OpenMap();
                        break;
                    case ClientActionType.OpenTechnologyTree:
                        // Without an ArgInt the technology tree is not opened at all.
                        if (action.ArgInt != null)
                            AppViewModel.Forms.Open(FormType.ScientificCenterForm, new ScientificCenterContext.State { TabToOpen = ScientificCenterContext.Tab.TechTree, ScrollToSceneObjectTypeId = action.ArgInt.Value });
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public class State
        {
            public GlobalMessage Message;
            /// <summary>
            /// Position of Message in the user's GlobalMessages list; Refresh and OnNext step from
            /// it to the next entry.
            /// </summary>
            public int Index;
        }
    }
}
