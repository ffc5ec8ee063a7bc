/*
 * Holds the state of the main scene's bottom menu and its command methods. The state covers unread
 * dialog and report counts, the newest global and alliance chat lines, the support reply count and
 * the loyalty button flag. Initialize records alliance membership, picks the starting chat tab and
 * sets the loyalty button. Subscribe enables message, chat and support events, chooses the visible
 * chat tab again and marks the context dirty. Refresh raises OnEnableBottomMenu and recomputes
 * counts and chat lines. Most commands log and then open a form with a prepared state.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Chat.Data;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.ViewModel.Forms.Chat;
using Assets.ViewModel.Forms.CommandCenter;
using Assets.ViewModel.Forms.MailForm;
using Assets.ViewModel.Forms.Ratings;
using Assets.ViewModel.Forms.Settings;
using Assets.ViewModel.Popups;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;

using EmbassyTab = Assets.ViewModel.Forms.Embassy.EmbassyContext.Tab;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Ratings;

namespace Assets.ViewModel.Controls.MainScene
{
  public class BottomMenuContext : RefreshableContext
  {
    /// <summary>
    /// Building type ids matched against sector buildings to find the embassy and the command
    /// center.
    /// </summary>
    private const int EmbassyTypeId = 101;
    private const int CommandCenterTypeId = 110;

    /// <summary>
    /// How many of the newest messages are kept per chat room, and how many fake global messages
    /// RefreshFake builds.
    /// </summary>
    public int ChatItemsCount = 2;

    public event Action OnEnableBottomMenu;

    public readonly IntProperty UnreadDialogsCount = new IntProperty();
    public readonly IntProperty UnreadMilitaryReportsCount = new IntProperty();
    public readonly IntProperty UnreadSocialReportsCount = new IntProperty();
    public readonly IntProperty UnreadScientificReportsCount = new IntProperty();
    public readonly BoolProperty IsShowGlobalChat = new BoolProperty();
    public readonly Collection<ChatFormItemContext> GlobalChatMessages = new Collection<ChatFormItemContext>();
    public readonly Collection<ChatFormItemContext> AllianceChatMessages = new Collection<ChatFormItemContext>();
    public readonly IntProperty SupportReplaysCount = new IntProperty();
    public readonly BeginnerUserControlContext BeginnerUser = new BeginnerUserControlContext();

    private static readonly ILog Log =
      LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Alliance membership as last seen, compared in Subscribe to detect joining or leaving.
    /// </summary>
    private bool _inAlliance;

    public readonly BoolProperty ShowLoyaltyButton = new BoolProperty();

    protected override void Initialize(UserReadContext user)
    {
      _inAlliance = user.Alliance.UserInAlliance;
      AppViewModel.MainScene.CurrentChatTab = _inAlliance ? ChatTab.Alliance : ChatTab.Global;
      InitLoyaltyButton(user);
    }

    protected override void Subscribe(UserReadContext user)
    {
      Subscriber.Enable(user.Messages.OnMessagesChanged);
      Subscriber.Enable(AppModel.Chat.OnChatUpdated);
      Subscriber.Enable(AppViewModel.Support.OnReplayCountChange);
      // When membership changed, the global chat is shown exactly when the user is no longer in an
      // alliance. Otherwise the alliance chat stays only if the user is in one and that tab was
      // current.
      if (_inAlliance != user.Alliance.UserInAlliance)
      {
        _inAlliance = user.Alliance.UserInAlliance;
        IsShowGlobalChat.Set(!_inAlliance);
      }
      else
        IsShowGlobalChat.Set(!(user.Alliance.UserInAlliance && AppViewModel.MainScene.CurrentChatTab == ChatTab.Alliance));
      // CurrentChatTab is written back from the chosen visibility so the scene and this context
      // agree.
      AppViewModel.MainScene.CurrentChatTab = IsShowGlobalChat.Value ? ChatTab.Global : ChatTab.Alliance;
      if (_inAlliance && user.Alliance.IsLoading)
      {
        Subscriber.Enable(user.Alliance.OnChanged);
      }
      MarkAsDirty();
    }

    protected override void Refresh(UserReadContext user)
    {
      if (OnEnableBottomMenu != null)
        OnEnableBottomMenu();
      OnMessagesChanged(user);
      OnChatChanged(user);
      SupportReplaysCount.Set(AppViewModel.Support.SupportReplyCount);
    }

    protected override void RefreshFake()
    {
      CollectionUtils.Set(GlobalChatMessages, ChatItemsCount, () => ChatFormItemContext.CreateFake());
      UnreadDialogsCount.Set(3);
      UnreadMilitaryReportsCount.Set(5);
      UnreadSocialReportsCount.Set(0);
      UnreadScientificReportsCount.Set(7);
    }

    private void OnChatChanged(UserReadContext user)
    {
      var room = AppModel.Chat.RadioRoom;
      // Skip keeps only the newest ChatItemsCount messages. With 10 messages and a count of 2 it
      // skips 8, and with 1 message Math.Max clamps the skip to 0. A missing room passes null
      // instead of a sequence.
      CollectionUtils.Set(GlobalChatMessages, user, room == null
        ? null
        : room.Messages.Skip(Math.Max(0, room.Messages.Count - ChatItemsCount))
          .Select(message => new ChatFormItemContext.State {Message = message}));
      room = AppModel.Chat.AllianceRoom;
      CollectionUtils.Set(AllianceChatMessages, user, room == null
        ? null
        : room.Messages.Skip(Math.Max(0, room.Messages.Count - ChatItemsCount))
          .Select(message => new ChatFormItemContext.State {IsAllianceMessage = true, Message = message}));
    }

    private void OnMessagesChanged(UserReadContext user)
    {
      UnreadDialogsCount.Set(user.Messages.UnreadDialogsCount);
      UnreadMilitaryReportsCount.Set(user.Messages.GetUnreadAdviserReportsCount(AdviserTypeId.Military));
      // The social count asks for trade and diplomatic reports together by combining the two
      // adviser type values with a bitwise or.
      UnreadSocialReportsCount.Set(user.Messages.GetUnreadAdviserReportsCount(AdviserTypeId.Trade | AdviserTypeId.Diplomatic));
      UnreadScientificReportsCount.Set(user.Messages.GetUnreadAdviserReportsCount(AdviserTypeId.Scientific));
    }

    private void InitLoyaltyButton(UserReadContext user)
    {
      if (!user.LoyalityProgram.Enabled)
      {
        ShowLoyaltyButton.Set(false);
        return;
      }
      // Day 1 is skipped for a user registered on the current server UTC date. With a maximum of 7
      // days, only days 2 to 7 are then checked.
      var startDay = 1;
      if (user.Experience.RegistratinTime.Date == AppModel.ServerTime.UtcNow.Date)
        startDay = 2;
      // The button is shown when any checked day has a prize. The loop never sets it to false, so
      // with no prize day the property keeps its earlier value.
      for (var i = startDay; i <= StaticData.Current.LoyaltyProgramData.MaxLoyalityProgramDay; i++)
      {
        if (user.LoyalityProgram.DayWithPrize(i))
          ShowLoyaltyButton.Set(true);
      }
    }

    #region Commands

    public void OnGoToMapClick()
    {
      Log.Debug("OnGoToMapClick");
      AppViewModel.MainScene.OpenMap();
    }

    public void OnGoToSectorClick()
    {
      Log.Debug("OnGoToSectorClick");
      AppViewModel.MainScene.OpenSector();
    }

    public void OnShowRatingClick()
    {
      Log.Debug("OnShowRatingClick");
      AppViewModel.Forms.Open(FormType.RatingsForm, new RatingsContext.State());
    }

    public void OnShowBlackMarketClick()
    {
      Log.Debug("OnBlackMarketClick");
      // While the hospital wizard is active the market opens on its hospital tab; otherwise it
      // opens with a default state.
      AppViewModel.Forms.Open(FormType.BlackMarketForm, AppViewModel.MainScene.Context.Wizard.Utils.HospitalWizardActive
        ? new BlackMarketContext.State {TabToOpen = BlackMarketContext.Tab.Hospital}
        : new BlackMarketContext.State());
    }

    public void OnShowAllianceClick()
    {
      // Does nothing when the model is not active. The sector must contain an embassy building,
      // because First throws when none matches.
      if (!AppModel.IsActive)
        return;
      bool inAlliance;
      UserRef<SceneObject> allianceCenter;
      using (var user = AppModel.ReadUser())
      {
        var embassy = user.Sector.Buildings.First(o => o.TypeId == EmbassyTypeId);
        inAlliance = user.Alliance.UserInAlliance;
        allianceCenter = new UserRef<SceneObject>(user, embassy);
      }
      Log.Debug("OnShowAllianceClick");
      // Members open on alliance info, and non-members open on the alliance list at its
      // enter-alliance sub-tab. The form opens only after the using block that read the user has
      // ended.
      AppViewModel.Forms.Open(FormType.EmbassyForm, new Forms.Embassy.EmbassyContext.State(allianceCenter)
        {
          TabToOpen = (inAlliance ? EmbassyTab.AllianceInfo : EmbassyTab.Alliances),
          AlliancesTab = Forms.Embassy.AlliancesSubTabsContext.Tab.EnterToAlliance
        });
    }

    public void OnShowUnitShopClick()
    {
      Log.Debug("OnShowUnitShopClick");
      AppViewModel.Forms.Open(FormType.UnitShopForm);
    }

    public void OnShowCommandCenterClick()
    {
      Log.Debug("OnShowCommandCenterClick");
      UserRef<SceneObject> building;
      using (var user = AppModel.ReadUser())
      {
        // FirstOrDefault gives null when no command center exists, and that null is wrapped as it
        // is.
        var commandCenter = user.Sector.GetBuildingsByType(CommandCenterTypeId).FirstOrDefault();
        building = new UserRef<SceneObject>(user, commandCenter);
      }
      AppViewModel.Forms.Open(FormType.CommandCenter, new CommandCenterContext.State(building));
    }

    public void OnShowMailClick()
    {
      Log.Debug("OnShowMailClick");
      AppViewModel.Forms.Open(FormType.MailForm, new MailContext.State { Tab = MailContext.Tabs.MilitaryReports });
    }

    public void OnShowSettingsClick()
    {
      Log.Debug("OnShowSettingsClick");
      AppViewModel.Forms.Open(FormType.SettingsForm, new SettingsContext.State { TabToOpen = SettingsContext.Tab.Options });
    }

    public void OnShowChatClick()
    {
      Log.Debug("OnShowChatClick");
      AppViewModel.Forms.Open(FormType.ChatForm);
    }

    public void OnLoyaltyClick()
    {
      // The popup receives a callback that hides the loyalty button when invoked.
      AppViewModel.Popups.Open(PopupType.LoyaltyPopup, new LoyaltyPopupContext.State {Action = () => { ShowLoyaltyButton.Set(false); } } );
    }

    #endregion
  }
}
