/*
 * Drives the virality form. It has a top-level tabbed view model for building info, virality info,
 * invited friends and gifts. Inside the gifts tab, the user either sends free resource gifts to
 * Facebook friends, or claims received gifts and sends gifts back. ViralityContext and
 * ViralityGiftsTabContext switch child contexts through their TabIndex property and keep only the
 * active one enabled. The gifts tab is gated behind Facebook login and the user_friends
 * permission. The two gift lists share ViralityGiftsBase, and their subclasses fill item
 * collections that always end with one extra entry built with a null gift, so selection counts
 * compare against Items.Count - 1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Model.Common.Localization;
using Assets.Model.Common.SocialInteraction.Facebook;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Stats.Commands;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base.Forms.BuildingInfo;

namespace Assets.ViewModel.Forms.Virality {
    /// <summary>
    /// Values are cast to and from ViralityContext.TabIndex, so their order fixes the int for each
    /// tab (BuildingInfo = 0 up to Gifts = 3).
    /// </summary>
    public enum Tab {
        BuildingInfo,
        ViralityInfo,
        InvitedFriends,
        Gifts,
    }

    /// <summary>
    /// Hosts the four tabs. One child context at a time is tracked in _currentTab, and it is null
    /// while the gifts tab is refused.
    /// </summary>
    public class ViralityContext : FormContext<ViralityContext.State> {
        private IContext _currentTab;
        /// <summary>
        /// Tab chosen most recently by TabIndexOnChange; Refresh restores it when the form wasn't
        /// force-opened on a specific tab.
        /// </summary>
        private Tab _lastTab;

        /// <summary>
        /// Passed in when opening; TabToOpen is honoured only once, while ForceOpened is true.
        /// </summary>
        public class State {
            public Tab TabToOpen;
            public UserRef<SceneObject> ObjectRef;
            public bool ForceOpened;
        }

        /// <summary>
        /// Count of received free gifts for the gifts tab badge; 0 when not logged in to Facebook
        /// or when no gift data exists.
        /// </summary>
        public readonly IntProperty IncomeTabTitle = new IntProperty();

        public readonly ViralityInfoTabContext ViralityInfoTab = new ViralityInfoTabContext();
        public readonly InvitedFriendsTabContext InvitedFriendsTab = new InvitedFriendsTabContext();
        public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext();
        public readonly ViralityGiftsTabContext GiftsTab = new ViralityGiftsTabContext();

        public readonly IntProperty TabIndex = new IntProperty();

        protected override void Initialize(UserReadContext user) {
            // The title comes from the scene object's type name only when a state with a non-null
            // object reference exists; otherwise TitleText is left unchanged.
            if (CurrentState != null && !CurrentState.ObjectRef.IsNull) {
                TitleText.Set(CurrentState.ObjectRef.Get(user).Type.Name);
            }
        }

        protected override void Subscribe(UserReadContext user) {
            // Keeps the gift badge current whenever free gifts change, not only on refresh.
            user.Stats.OnFreeGiftsChanged.Subscribe(SetGiftsCount);
        }

        protected override void OnEnabled() {
            // The handler is attached only while enabled, so tab index changes made while disabled
            // aren't acted on.
            TabIndex.OnChange += TabIndexOnChange;
        }

        protected override void OnDisabled() {
            TabIndex.OnChange -= TabIndexOnChange;
        }

        /// <summary>
        /// Only the active tab is enabled together with the form; the other tab contexts stay
        /// disabled.
        /// </summary>
        protected override void EnableChildren() {
            if (_currentTab != null) {
                _currentTab.Enable();
            }
        }

        protected override void DisableChildren() {
            if (_currentTab != null) {
                _currentTab.Disable();
            }
        }

        protected override void Refresh(UserReadContext user) {
            if (CurrentState == null) {
                return;
            }

            SetGiftsCount(user);

            // A forced open selects the requested tab once and clears the flag, so later refreshes
            // fall back to _lastTab. For example, opened with TabToOpen = Gifts, after the user
            // switches to InvitedFriends a refresh keeps InvitedFriends.
            if (CurrentState.ForceOpened) {
                TabIndex.Set((int)CurrentState.TabToOpen);
                CurrentState.ForceOpened = false;
            } else {
                TabIndex.Set((int)_lastTab);
            }
        }

        private void SetGiftsCount(UserReadContext user) {
            // Shows 0 unless gift data exists and the Facebook session is logged in.
            IncomeTabTitle.Set(user.Stats.FreeGifts != null && Model.AppModel.Social.Facebook.IsLoggedIn ? user.Stats.FreeGifts.Gifts.Count : 0);
        }

        private void TabIndexOnChange() {
            var tab = (Tab)TabIndex.Value;
            // Stored before the switch, so even a refused gifts tab is recorded here until the
            // dialog callback moves the index to ViralityInfo.
            _lastTab = tab;
            // The previous tab is disabled before the new one is picked, so two tab contexts are
            // never enabled together.
            if (_currentTab != null) {
                _currentTab.Disable();
            }

            switch (tab) {
                case Tab.BuildingInfo:
                    // The building tab receives the object reference and the form's TitleText to
                    // work with.
                    BuildingInfo.Set(CurrentState.ObjectRef, TitleText);
                    _currentTab = BuildingInfo;
                    break;
                case Tab.ViralityInfo:
                    _currentTab = ViralityInfoTab;
                    break;
                case Tab.InvitedFriends:
                    _currentTab = InvitedFriendsTab;
                    break;
                case Tab.Gifts:
                    // ProcessGiftTab sets _currentTab itself, either to GiftsTab or to null when
                    // login or permission is missing.
                    ProcessGiftTab();
                    break;
                default:
                    // Any index outside the four enum values throws.
                    throw new InvalidOperationException("Tab doesn't exists");
            }

            // Null after a refused gifts tab, so nothing is enabled until the dialog callback
            // changes the index.
            if (_currentTab != null) {
                _currentTab.Enable();
            }
        }

        /// <summary>
        /// Gates the gifts tab. When not logged in, it shows a message. When user_friends is
        /// missing, it offers to request it. Only when both checks pass does GiftsTab become
        /// current.
        /// </summary>
        private void ProcessGiftTab() {
            if (!Model.AppModel.Social.Facebook.IsLoggedIn) {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("common-facebook-notLoggedIn"),
                    DialogResult.Ok,
                    true,
                    (result) => {
                        // Closing the message returns the user to the virality info tab.
                        TabIndex.Set((int)Tab.ViralityInfo);
                    });

                _currentTab = null;
                return;
            }

            if (!Model.AppModel.Social.Facebook.HasPermission("user_friends")) {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("common-facebook-notEnoughPermissions"),
                    DialogResult.Yes | DialogResult.No,
                    false,
                    (result) => {
                        // The tab is switched back before the answer is checked, so both Yes and
                        // No leave the form on ViralityInfo.
                        TabIndex.Set((int)Tab.ViralityInfo);
                        if (result != DialogResult.Yes) {
                            return;
                        }

                        Model.AppModel.Social.Facebook.RequestAdditionalPermissions("user_friends", (success, message) => {
                            if (success && Model.AppModel.Social.Facebook.HasPermission("user_friends")) {
                                // Once the permission is actually granted, friends are reloaded
                                // and the whole form is closed.
                                Model.AppModel.Social.Facebook.UpdateFriends();
                                AppViewModel.Forms.Close();
                            } else {
                                // A denied or failed request only shows a notice; the form stays
                                // on ViralityInfo.
                                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("common-facebook-permissionNotGranted"), DialogResult.Ok, true);
                            }
                        });
                    });

                _currentTab = null;
                return;
            }

            _currentTab = GiftsTab;
        }
    }

    /// <summary>
    /// Shared selection state for the two gift lists. Subclasses fill Items with real entries
    /// followed by one trailing entry. So Items.Count - 1 is the number of real entries, and
    /// HasItems means at least one real entry exists.
    /// </summary>
    public class ViralityGiftsBase : RefreshableContext {
        public readonly BoolProperty HasItems = new BoolProperty();
        public readonly BoolProperty HasSelectedItems = new BoolProperty();
        public readonly BoolProperty AllSelected = new BoolProperty(true);
        public readonly Collection<FreeFBGiftItem> Items = new Collection<FreeFBGiftItem>();

        protected override void EnableChildren() {
            // The Items collection is enabled and disabled together with this context.
            IContext items = Items;
            if (items != null) {
                items.Enable();
            }
        }

        protected override void DisableChildren() {
            IContext items = Items;
            if (items != null) {
                items.Disable();
            }
        }

        protected override void Subscribe(UserReadContext user) {
            // Registers both the gift and the recipient change events with the Subscriber.
            Subscriber.Enable(user.Stats.OnFreeGiftsChanged);
            Subscriber.Enable(user.Stats.OnFreeGiftRecipientsChanged);
        }

        protected override void Refresh(UserReadContext user) {
            OnRefreshed(user);
        }

        /// <summary>
        /// Hook for subclasses to rebuild Items on refresh; the base does nothing.
        /// </summary>
        protected virtual void OnRefreshed(UserReadContext user) {
        }

        /// <summary>
        /// Recomputes HasSelectedItems and AllSelected from the item selections. AllSelected
        /// becomes true when the selected count equals Items.Count - 1, and false when nothing or
        /// fewer are selected. For example, with 3 real entries plus the trailing one (Count 4), 2
        /// selected gives false and 3 gives true. With all 4 selected, neither branch runs and
        /// AllSelected keeps its value.
        /// </summary>
        public void CheckSelection() {
            var selectedItemsCount = Items.Count(g => g.Selected);
            HasSelectedItems.Set(selectedItemsCount > 0);

            if (!HasSelectedItems || (HasSelectedItems.Value && selectedItemsCount < Items.Count - 1)) {
                // Writes only when the value actually differs.
                if (AllSelected.Value) {
                    AllSelected.Set(false);
                }
            }

            if (HasSelectedItems && selectedItemsCount == Items.Count - 1) {
                if (!AllSelected.Value) {
                    AllSelected.Set(true);
                }
            }
        }

        /// <summary>
        /// Toggles AllSelected and applies it to every item, the trailing entry included, then lets
        /// CheckSelection reconcile both flags.
        /// </summary>
        public void SelectAll() {
            AllSelected.Set(!AllSelected.Value);
            foreach (var item in Items) {
                item.SetItemSelection(AllSelected.Value);
            }

            CheckSelection();
        }
    }

    /// <summary>
    /// Lists friends who may still get a gift today and sends free gifts to the selected ones.
    /// </summary>
    public class ViralityGiftsForFriendsContext : ViralityGiftsBase {
        public readonly StringProperty Info = new StringProperty();

        protected override void OnRefreshed(UserReadContext user) {
            Info.Set(Localizer.Instance.Localize("forms-viralityForm-fbGiftsInfo"));
            Items.Set(GetItems(user));
            // Uses Count > 1 because the trailing entry is always present.
            HasItems.Set(Items.Count > 1);

            CheckSelection();
        }

        /// <summary>
        /// Sends at once when publish_actions is granted. Otherwise it asks, requests the
        /// permission on Yes, and sends only if the grant succeeds; answering No does nothing.
        /// </summary>
        public void SendGifts() {
            if (Model.AppModel.Social.Facebook.HasPermission("publish_actions")) {
                ExecuteSend();
            } else {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("common-facebook-notEnoughPermissions"), DialogResult.Yes | DialogResult.No, false,
                                       result => {
                    if (result == DialogResult.Yes) {
                        Model.AppModel.Social.Facebook.RequestAdditionalPermissions("publish_actions", (success, message) => {
                            if (success && Model.AppModel.Social.Facebook.HasPermission("publish_actions")) {
                                ExecuteSend();
                            } else {
                                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("common-facebook-permissionNotGranted"), DialogResult.Ok, true);
                            }
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Lazy iterator. Friends already gifted today (listed in SentToSocialIdsToday) are
        /// skipped, all friends qualify when there is no gift data, and entries without a social id
        /// are dropped. A trailing entry built with Set(user, null, true) always ends the sequence,
        /// even when the friends list is null.
        /// </summary>
        private IEnumerable<FreeFBGiftItem> GetItems(UserReadContext user) {
            if (Model.AppModel.Social.Facebook.Friends != null) {
                foreach (var facebookFriend in
                    Model.AppModel.Social.Facebook.Friends.Where(f => user.Stats.FreeGifts == null || !user.Stats.FreeGifts.SentToSocialIdsToday.Contains(f.SocialId))) {
                    if (string.IsNullOrEmpty(facebookFriend.SocialId)) {
                        continue;
                    }

                    var item = new FreeFBGiftItem().Set(facebookFriend.SocialId, facebookFriend.Name);
                    // Each entry reports its selection changes back, so HasSelectedItems and
                    // AllSelected stay in sync.
                    item.SelectionChanged += CheckSelection;

                    yield return item;
                }
            }

            yield return new FreeFBGiftItem().Set(user, null, true);
        }

        /// <summary>
        /// Sends to the selected entries that have a FacebookId. When the request returns, each
        /// recipient id is looked up in Notes and turned into a social id, and unknown or empty
        /// ones are skipped. SendFreeGiftsCmd runs only if at least one social id remains, using
        /// the request id formatted in invariant culture, and a confirmation appears when it
        /// succeeds.
        /// </summary>
        private void ExecuteSend() {
            var selectedFacebookIds = Items.Where(f => f.Selected && f.FacebookId != null).Select(f => f.FacebookId).ToArray();
            Model.AppModel.Social.Facebook.SendResourcesGift(selectedFacebookIds, (success, result, message) => {
                // Failure, a missing result or a cancelled dialog ends the flow without any server
                // command.
                if (!success || result == null || result.IsCancelled) {
                    return;
                }

                var socialIds = new List<string>();
                foreach (var id in result.Recipients) {
                    var recipient = Model.AppModel.Social.Facebook.Notes[id];
                    if (recipient != null && !string.IsNullOrEmpty(recipient.SocialId)) {
                        socialIds.Add(recipient.SocialId);
                    }
                }

                if (socialIds.Count > 0) {
                    new SendFreeGiftsCmd(socialIds, false, result.RequestId.ToString(CultureInfo.InvariantCulture))
                        .IfOk(_ => {
                            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-viralityForm-giftsSentMessage"), DialogResult.Ok, true);
                        })
                        .Execute();
                }
            });
        }
    }

    /// <summary>
    /// Container for the gifts area, switching between received gifts (GivenGifts) and gifts for
    /// friends. Inside this class the nested Tab enum shadows the outer Tab.
    /// </summary>
    public class ViralityGiftsTabContext : RefreshableContext {
        private IContext _currentTab;

        public readonly ViralityGivenGiftsTabContext GivenGiftsTab = new ViralityGivenGiftsTabContext();
        public readonly ViralityGiftsForFriendsContext GiftsTab = new ViralityGiftsForFriendsContext();

        /// <summary>
        /// True only while this context is enabled.
        /// </summary>
        public readonly BoolProperty ShowTab = new BoolProperty();
        public readonly IntProperty TabIndex = new IntProperty();
        public readonly StringProperty IncomeTabTitle = new StringProperty();

        protected override void OnEnabled() {
            ShowTab.Set(true);
            TabIndex.OnChange += TabIndexOnChange;
        }

        protected override void OnDisabled() {
            TabIndex.OnChange -= TabIndexOnChange;
            ShowTab.Set(false);
        }

        protected override void EnableChildren() {
            if (_currentTab != null) {
                _currentTab.Enable();
            }
        }

        protected override void DisableChildren() {
            if (_currentTab != null) {
                _currentTab.Disable();
            }
        }

        protected override void Subscribe(UserReadContext user) {
            Subscriber.Enable(user.Stats.OnFreeGiftsChanged);
        }

        /// <summary>
        /// Builds the received-gifts tab title. With 3 gifts it is the localized title plus " (3)";
        /// with none, nothing is appended.
        /// </summary>
        protected override void Refresh(UserReadContext user) {
            var giftsCountText = string.Empty;
            var hasIncomeGifts = user.Stats.FreeGifts != null && user.Stats.FreeGifts.Gifts != null && user.Stats.FreeGifts.Gifts.Count > 0;
            if (hasIncomeGifts) {
                giftsCountText = string.Format(" ({0})", user.Stats.FreeGifts.Gifts.Count);
            }

            IncomeTabTitle.Set(Localizer.Instance.Localize("forms-viralityForm-incomeGifts") + giftsCountText);

            // With received gifts, the current tab is re-activated as it is; without them, the
            // view is forced to GiftsForFriends.
            if (hasIncomeGifts) {
                TabIndexOnChange();
            } else {
                if (TabIndex.Value != (int)Tab.GiftsForFriends) {
                    TabIndex.Set((int)Tab.GiftsForFriends);
                } else {
                    // When the index already equals GiftsForFriends, the handler is called
                    // directly so that tab is still re-enabled.
                    TabIndexOnChange();
                }
            }
        }

        /// <summary>
        /// Values map to TabIndex: GivenGifts = 0, GiftsForFriends = 1.
        /// </summary>
        public enum Tab {
            GivenGifts,
            GiftsForFriends,
        }

        private void TabIndexOnChange() {
            // Works like ViralityContext.TabIndexOnChange, but without a permission gate or a
            // remembered tab.
            var tab = (Tab)TabIndex.Value;
            if (_currentTab != null) {
                _currentTab.Disable();
            }

            switch (tab) {
                case Tab.GivenGifts:
                    _currentTab = GivenGiftsTab;
                    break;
                case Tab.GiftsForFriends:
                    _currentTab = GiftsTab;
                    break;
                default:
                    throw new InvalidOperationException("Tab doesn't exists");
            }

            if (_currentTab != null) {
                _currentTab.Enable();
            }
        }

        public void OnSendInvites() {
            Model.AppModel.Social.Facebook.SendInvites();
        }
    }

    /// <summary>
    /// Received-gifts list. It claims the selected gifts, capped by the daily available count, and
    /// then sends gifts back to the selected FacebookIds.
    /// </summary>
    public class ViralityGivenGiftsTabContext : ViralityGiftsBase {
        /// <summary>
        /// Daily claim limit read on refresh; ExecuteClaimAndSend accepts at most this many
        /// requests.
        /// </summary>
        private int _availableGifts;

        public readonly StringProperty Info = new StringProperty();
        public readonly StringProperty GiftsLeft = new StringProperty();

        protected override void OnRefreshed(UserReadContext user) {
            Items.Set(GetItems(user));
            HasItems.Set(Items.Count > 1);

            // With no real gifts, the generic info text is shown and neither _availableGifts nor
            // the selection flags are refreshed.
            if (!HasItems) {
                Info.Set(Localizer.Instance.Localize("forms-viralityForm-fbGiftsInfo"));
                return;
            }

            // Stored for ExecuteClaimAndSend as well as shown in the info text.
            _availableGifts = user.Stats.GetAvailableGiftsQuantity();
            Info.Set(HasItems ? string.Format(Localizer.Instance.Localize("forms-viralityForm-dailyGiftsAmount"), _availableGifts) : Localizer.Instance.Localize("forms-viralityForm-fbGiftsInfo"));
            CheckSelection();
        }

        /// <summary>
        /// Gifts are sorted by Money + Titanite + Uranium, largest first, and GoldMoney isn't
        /// counted. For example, totals of 50 and 120 list the 120 gift first. The trailing entry
        /// follows, even without gift data.
        /// </summary>
        private IEnumerable<FreeFBGiftItem> GetItems(UserReadContext user) {
            if (user.Stats.FreeGifts != null) {
                var gifts = user.Stats.FreeGifts.Gifts.ToList();
                gifts.Sort((a, b) => {
                    return (b.Resources.Money + b.Resources.Titanite + b.Resources.Uranium).CompareTo(
                        a.Resources.Money + a.Resources.Titanite + a.Resources.Uranium);
                });

                foreach (var gift in gifts) {
                    var item = new FreeFBGiftItem().Set(user, gift, false);
                    item.SelectionChanged += CheckSelection;

                    yield return item;
                }
            }

            yield return new FreeFBGiftItem().Set(user, null, true);
        }

        /// <summary>
        /// Warns first if the selected gifts would overflow storage. Choosing Ok, or having no
        /// risk, leads to the permission check; No cancels.
        /// </summary>
        public void ClaimAndSend() {
            if (!CanGetGiftsWithoutLosses()) {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-viralityForm-possibleResourcesLossMessage"),
                    DialogResult.Ok | DialogResult.No, true, (result) => {
                        if (result == DialogResult.Ok) {
                            CheckPermissions();
                        }
                    });
            } else {
                CheckPermissions();
            }
        }

        /// <summary>
        /// Same publish_actions flow as the friends list's SendGifts, ending in
        /// ExecuteClaimAndSend.
        /// </summary>
        private void CheckPermissions() {
            if (Model.AppModel.Social.Facebook.HasPermission("publish_actions")) {
                ExecuteClaimAndSend();
            } else {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("common-facebook-notEnoughPermissions"), DialogResult.Yes | DialogResult.No, false,
                                       result => {
                    if (result == DialogResult.Yes) {
                        Model.AppModel.Social.Facebook.RequestAdditionalPermissions("publish_actions", (success, message) => {
                            if (success && Model.AppModel.Social.Facebook.HasPermission("publish_actions")) {
                                ExecuteClaimAndSend();
                            } else {
                                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("common-facebook-permissionNotGranted"), DialogResult.Ok, true);
                            }
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Request ids are taken in list order, so the largest gifts come first, and cut to
        /// _availableGifts. With 5 selected and 3 available, only the first 3 are accepted, but
        /// gifts still go to all 5 selected FacebookIds. Sending runs only after AcceptFreeGiftsCmd
        /// succeeds, or directly when there is nothing to accept, as with a limit of 0.
        /// </summary>
        public void ExecuteClaimAndSend() {
            var collectRequestIds = Items.Where(g => g.Selected && g.FacebookId != null).Select(g => g.SocialRequestId).ToList();
            var selectedFacebookIds = Items.Where(f => f.Selected && f.FacebookId != null).Select(f => f.FacebookId).ToArray();
            var requestsIdLimit = collectRequestIds.Take(_availableGifts).ToList();
            if (requestsIdLimit.Count != 0) {
                new AcceptFreeGiftsCmd(requestsIdLimit)
                    .IfOk(success => {
                        CallSendFreeGiftsCmd(selectedFacebookIds);
                    })
                    .Execute();
            } else {
                CallSendFreeGiftsCmd(selectedFacebookIds);
            }
        }

        /// <summary>
        /// Sums the selected gifts' GoldMoney, Money, Uranium and Titanite, with the other two
        /// components set to 0. It then checks that the free space (limit minus current raw
        /// resources) isn't below Zero after subtracting them. For example, 100 free money and 150
        /// money selected gives -50, so the result is false.
        /// </summary>
        private bool CanGetGiftsWithoutLosses() {
            var selectedGifts = Resources.Zero;
            Resources available;

            // The read user is disposed right after the limit and current amounts are read.
            using (var user = Model.AppModel.ReadUser()) {
                available = user.Resources.ResourcesLimit.Substract(user.Resources.Raw);
            }

            foreach (var selectedItem in Items.Where(i => i.Selected)) {
                selectedGifts.Add(new Resources(
                    selectedItem.GiftResources.GoldMoney,
                    selectedItem.GiftResources.Money,
                    selectedItem.GiftResources.Uranium,
                    selectedItem.GiftResources.Titanite, 0, 0));
            }

            var result = available.Substract(selectedGifts);
            return result.GreaterOrEquals(Resources.Zero);
        }

        /// <summary>
        /// Same recipient-to-social-id mapping as ExecuteSend, but SendFreeGiftsCmd runs without a
        /// confirmation message.
        /// </summary>
        private void CallSendFreeGiftsCmd(string[] ids) {
            Model.AppModel.Social.Facebook.SendResourcesGift(ids, (success, result, message) => {
                if (!success || result == null || result.IsCancelled) {
                    return;
                }

                var socialIds = new List<string>();
                foreach (var id in result.Recipients) {
                    var recipient = Model.AppModel.Social.Facebook.Notes[id];
                    if (recipient != null && !string.IsNullOrEmpty(recipient.SocialId)) {
                        socialIds.Add(recipient.SocialId);
                    }
                }

                if (socialIds.Count > 0) {
                    new SendFreeGiftsCmd(socialIds,
                                         false,
                                         result.RequestId.ToString(CultureInfo.InvariantCulture))
                        .Execute();
                }
            });
        }
    }
}
