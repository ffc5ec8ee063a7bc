/*
 * A view model for a support form with two modes, chosen by State.ShowTicketsList: a list of
 * ticket categories, or a form for creating a ticket in State.TicketCategory. OnStateChanged first
 * clears the previous values. It then loads either the categories from the support service or the
 * create form: the category description, a subcategory drop-down, a server drop-down built from
 * the auth clusters, and the parameter fields of the selected subcategory. OnSend builds the
 * ticket text from those fields and the description. It matches the selected drop-down strings
 * back to subcategory and server ids, then sends the ticket with player metadata. OnEnabled and
 * OnDisabled add and remove the same two handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Build;
using Assets.Dependencies.Utility;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Common.Settings;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Tracking;

using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;

using KayakoRestApi.Core.Tickets.Extension;
using Assets.Model.Common.Localization;

namespace Assets.ViewModel.Base.Forms.Faq
{
    public class SupportTicketsManagerContext : FormContext<SupportTicketsManagerContext.State>
    {
        /// <summary>
        /// Passed in when the form is opened; in create mode TicketCategory is read without null
        /// checks, so it must be set there.
        /// </summary>
        public class State
        {
            public bool ShowTicketsList;
            public TicketCategory TicketCategory;
        }

        /// <summary>
        /// Copied from State.ShowTicketsList on every state change; the branch in OnStateChanged
        /// reads it as a bool.
        /// </summary>
        public readonly BoolProperty ShowTicketsList = new BoolProperty();
        /// <summary>
        /// The ticket subject; OnSend refuses to send while it is empty.
        /// </summary>
        public readonly StringProperty Theme = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly ContextList<SupportTicketTypeListItem> TicketCategories = new ContextList<SupportTicketTypeListItem>();
        /// <summary>
        /// The selected category's own description text, shown to the user but never added to the
        /// ticket.
        /// </summary>
        public readonly StringProperty TicketDescription = new StringProperty();
        /// <summary>
        /// True when either the server list or the subcategory list has entries, so an empty filter
        /// area stays hidden.
        /// </summary>
        public readonly BoolProperty ShowFilters = new BoolProperty();
        public readonly BoolProperty ShowAttach = new BoolProperty();

        public readonly DropDownContext ServerListContext = new DropDownContext();
        public readonly DropDownContext SubCategoriesList = new DropDownContext();
        /// <summary>
        /// The input fields of the selected subcategory; every one must be filled, and each becomes
        /// one line of the ticket text.
        /// </summary>
        public readonly Collection<SubCategoryStringItemList> SubCategoryStringItems = new Collection<SubCategoryStringItemList>();

        //---------------------------------------------------------------------

        protected override void OnEnabled()
        {
            TitleText.SetLocalizedValue("forms-support-createTicket");

            // Removed again in OnDisabled, so repeated enable and disable cycles do not stack
            // handlers.
            SubCategoriesList.OnItemSelected += DummyRefresh;

            AppViewModel.KayakoSupport.OnAttachmentUpdated.Subscribe(AttachmentRefresh);
        }

        protected override void OnDisabled()
        {
            SubCategoriesList.OnItemSelected -= DummyRefresh;

            // Disabling drops the category description and any chosen attachment, so the next
            // opening starts without them.
            TicketDescription.Set(null);
            AppViewModel.KayakoSupport.ClearAttachment();

            AppViewModel.KayakoSupport.OnAttachmentUpdated.Unsubscribe(AttachmentRefresh);
        }

        protected override void OnStateChanged()
        {
            // With no state nothing is cleared, and the previous contents stay on screen.
            if(CurrentState == null)
                return;

            // Runs before either branch so values from the other mode or the previous category do
            // not remain; TicketDescription and the server list are not reset here.
            ClearData();

            ShowTicketsList.Set(CurrentState.ShowTicketsList);

            if(ShowTicketsList)
            {
                ShowCategoriesOnStateChanged();
            }
            else
            {
                CreateTicketOnStateChanged();
            }
        }

        /// <summary>
        /// Runs on each subcategory selection and once at the end of create setup; it waits until
        /// the support service is initialised and then rebuilds the parameter fields for the
        /// current drop-down value.
        /// </summary>
        private void DummyRefresh()
        {
            if(!AppViewModel.KayakoSupport.IsInited)
                return;

            if(CurrentState.TicketCategory.SubCategories != null)
                SetStringItems();
        }

        private void AttachmentRefresh()
        {
            ShowAttach.Set(AppViewModel.KayakoSupport.HasAttachemt);
        }

        private void ShowCategoriesOnStateChanged()
        {
            TicketCategories.Set(AppViewModel.KayakoSupport.TicketCategories);
        }

        /// <summary>
        /// The subcategory list is filled before ShowFilters is computed, since both lists are
        /// checked; DummyRefresh then makes the parameter fields match the initial selection.
        /// </summary>
        private void CreateTicketOnStateChanged()
        {
            if(CurrentState.TicketCategory.Description != null) TicketDescription.Set(CurrentState.TicketCategory.Description.Text);

            if(CurrentState.TicketCategory.SubCategories != null)
                SetSubCategoriesList();

            GetServerList();

            ShowFilters.Set(ServerListContext.DropDownList.HasItems || SubCategoriesList.DropDownList.HasItems);

            DummyRefresh();
        }

        /// <summary>
        /// The ids are resolved before the text check; a subcategory or server that matches nothing
        /// is passed as null. On empty text the form stays open behind a red message box, so the
        /// user can fill in what is missing.
        /// </summary>
        public void OnSend()
        {
            var text = CreateTicketText();
            var subcategoryId = GetSubcategoryId();
            var serverId = GetServerId();

            if(!string.IsNullOrEmpty(text))
            {
                // The Theme property and its metadata go with the category id; after creating the
                // ticket, RemovePrevious is called before OpenPrevious.
                AppViewModel.KayakoSupport.CreateTicket(Theme, text, CurrentState.TicketCategory.Id, subcategoryId, serverId, GetMetadata());
                AppViewModel.Forms.RemovePrevious();
                AppViewModel.Forms.OpenPrevious();
            }
            else
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-supportTicketsManagerForm-cantCreateNewTicket"), DialogResult.Ok, true, null, null, null, false, Popups.ButtonColor.Red);
            }
        }

        public void OnAddScreenshot()
        {
            // The callback shows the permissions message; a chosen attachment reaches the form
            // through OnAttachmentUpdated and AttachmentRefresh.
            AppViewModel.KayakoSupport.ChooseAttachment(() =>
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-supportDialogForm-permissionsNotGranted"), DialogResult.Ok, true, null, null, null, false, Popups.ButtonColor.Red);
            });

        }

        public void OnAttachClick()
        {
            AppViewModel.KayakoSupport.ClearAttachment();
        }

        public void OnUrlClick()
        {
            // Requires the category to have a Description, whose Url is opened by Unity.
            UnityEngine.Application.OpenURL(CurrentState.TicketCategory.Description.Url);
        }

        private void ClearData()
        {
            // Theme and Description are emptied, so a new ticket never carries the last subject or
            // body.
            Description.Set(String.Empty);
            Theme.Set(String.Empty);
            ShowAttach.Set(false);

            TicketCategories.Clear();
            SubCategoryStringItems.Set(null);
            SubCategoriesList.DropDownList.Set(null);
        }

        /// <summary>
        /// Returns null if the subject or body is empty or any parameter field is empty. Otherwise
        /// it writes each parameter's GetInputText in order and then Description, each on its own
        /// line from AppendLine. For example, two filled fields give three lines, the description
        /// last.
        /// </summary>
        private string CreateTicketText()
        {
            if(string.IsNullOrEmpty(Description) || string.IsNullOrEmpty(Theme))
                return null;

            var sb = new StringBuilder();

            if(SubCategoryStringItems != null)
            {
                foreach(SubCategoryStringItemList ticketParameter in SubCategoryStringItems)
                {
                    if(String.IsNullOrEmpty(ticketParameter.Text.Value))
                        return null;

                    sb.AppendLine(ticketParameter.GetInputText());
                }
            }

            sb.AppendLine(Description);
            return sb.ToString();
        }

        /// <summary>
        /// Titles keep the subcategory order; later lookups match the selected title with Equals,
        /// so among duplicate titles the first subcategory always wins.
        /// </summary>
        private void SetSubCategoriesList()
        {
            var currentCategories = new string[CurrentState.TicketCategory.SubCategories.Count];
            for (int index = 0; index < CurrentState.TicketCategory.SubCategories.Count; index++)
            {
                currentCategories[index] = CurrentState.TicketCategory.SubCategories[index].Title;
            }
            SubCategoriesList.Set(currentCategories);
        }

        //---------------------------------------------------------------------

        private void GetServerList()
        {
            // Cluster names go into the server drop-down in order; when GetClusters returns null
            // the drop-down is left as it was.
            var servers = AppModel.Auth.GetClusters();
            if(servers == null) return;

            var serverNames = new string[servers.Count];
            for (int i = 0; i < servers.Count; i++)
                serverNames[i] = servers[i].Details.Name;

            ServerListContext.Set(serverNames);
        }

        private void SetStringItems()
        {

            // Finds the first subcategory whose title equals the selected value; with no match the
            // parameter collection is set to null and no fields are shown.
            var category = CurrentState.TicketCategory.SubCategories.FirstOrDefault(t => t.Title.Equals(SubCategoriesList.CurrValue.Value));
            var stringItems = category?.TicketParams;

            SubCategoryStringItems.Set(stringItems);
        }

        private int? GetSubcategoryId()
        {
            // A category without subcategories sends no subcategory id.
            if(CurrentState.TicketCategory.SubCategories == null)
                return null;

            var subCategory = CurrentState.TicketCategory.SubCategories
                    .FirstOrDefault(s => s.Title.Equals(SubCategoriesList.CurrValue.Value));

            return subCategory?.Id;
        }

        private int? GetServerId()
        {
            var servers = AppModel.Auth.GetClusters();
            if(servers == null || servers.Count <= 0)
                return null;

            // Matches the selected drop-down string against cluster names; with no match or no
            // clusters the ticket carries a null server id.
            var serverType = servers.FirstOrDefault(server => server.Details.Name.Equals(ServerListContext.CurrValue.Value));

            return serverType?.Id;
        }

        //---------------------------------------------------------------------

        private Dictionary<string, string> GetMetadata()
        {
            // Each key is added at most once, so Add cannot meet a duplicate key. Player fields
            // appear only while AppModel.IsActive, and auth fields only for a current auth user
            // with the matching credentials. Version and AppName are always present.
            var metadata = new Dictionary<string, string>();

            if(AppModel.IsActive)
            {
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    metadata.Add("PlayerId", user.Id.ToString());
                    metadata.Add("Name", user.Sector.Name);
                    metadata.Add("Level", user.Experience.Level.ToString());
                    // A missing map position is sent as the literal "undefined" rather than
                    // leaving the key out.
                    metadata.Add("Coordinates", user.MapPos == null ? "undefined" : user.MapPos.ToString());
                    metadata.Add("DepositsCount", user.Stats.Deposits.Count.ToString());
                }

                metadata.Add("SegmentId", AppModel.Settings.GameServer.Segments.CurrentId.ToString());
            }

            var authUser = AppModel.Auth.GetCurrent();
            if(authUser != null)
            {
                var serverId = AppModel.Auth.GetCurrentClusterId();
                if(serverId != null)
                    metadata.Add("ServerId", serverId.Value.ToString());

                if(authUser.Credentials != null)
                    metadata.Add("SocialId", authUser.Credentials.Id.ToString());

                if(authUser.GlobalCredentials != null)
                    metadata.Add("Email", authUser.GlobalCredentials.Email);
            }

            metadata.Add("Version", BuildSettings.ClientVersion);
            metadata.Add("AppName", BuildSettings.BundleIdentifier);

            return metadata;
        }

    }
}
