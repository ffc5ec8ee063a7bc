/*
 * Binds one alliance's cached note to a card that shows its name, emblem, member count and
 * required level. It also chooses which of three mutually exclusive controls to show: send a
 * request, join the academy directly, or a request already sent. Set must run before the button
 * handlers, since they use the alliance id and note it stores. The join path keeps a waiting flag
 * so repeated clicks do not start a second join while one is pending.
 */
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Embassy.Emblem;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Controls {
  public class AllianceNoteContext : SimpleContext {
    private AllianceNote _allianceNote;
    /// <summary>
    /// Stays -1 until Set supplies an alliance.
    /// </summary>
    private long _allianceId = -1;
    private bool _waitJoinCommand;

    public readonly StringProperty Name = new StringProperty();
    public readonly StringProperty Logo = new StringProperty();
    public readonly StringProperty MembersCount = new StringProperty();
    public readonly StringProperty RequiredLevel = new StringProperty();
    public readonly BoolProperty ShowSendRequestButton = new BoolProperty();
    public readonly BoolProperty ShowJoinAllianceButton = new BoolProperty();
    public readonly BoolProperty ShowSuccessfulRequest = new BoolProperty();
    public readonly AllianceEmblemContext Emblem = new AllianceEmblemContext();

    public long AllianceId {
      get { return _allianceId; }
    }

    public AllianceNote Note {
      get { return _allianceNote; }
    }

    /// <summary>
    /// Resets the join wait flag for each new alliance. When the cache has no note for the id, the
    /// method returns after storing the null note and leaves every display property as the previous
    /// call set it.
    /// </summary>
    public void Set(UserReadContext user, long allianceId, bool isAcademy) {
      _allianceId = allianceId;
      _waitJoinCommand = false;

      var note = AppModel.AllianceNotes[allianceId];
      _allianceNote = note;
      if (_allianceNote == null) {
        return;
      }

      Name.Set(AllianceNameHelper.GetExtendedAllianceName(_allianceNote.Name, _allianceNote.ShortName));
      Logo.Set(_allianceNote.Logo);
      MembersCount.Set(Localizer.Instance.Localize("controls-allianceInfoControl-members", _allianceNote.MembersCount));

      int reqlvl;
      // Required level is raised to the game minimum: with a minimum of 5, a note asking for 3
      // shows 5, and a note with no value also shows 5.
      if (_allianceNote.RequiredMemberLevel.HasValue) {
        reqlvl = _allianceNote.RequiredMemberLevel.Value;
        if (reqlvl < StaticData.Current.AllianceData.MinimumMemberLevel) {
          reqlvl = StaticData.Current.AllianceData.MinimumMemberLevel;
        }
      } else {
        reqlvl = StaticData.Current.AllianceData.MinimumMemberLevel;
      }
      RequiredLevel.Set(string.Format("{0} {1}", Localizer.Instance.Localize("controls-allianceInfoControl-requiredLevel"), reqlvl));

      Emblem.Set((string)Logo, _allianceId, _allianceNote.Name);

      var isRequested = user.Alliance.UserAllainceRequests.Any(u => u.AllianceId == allianceId);
      var isAcademyEnabled = (_allianceNote.AcademyData.CurrentCapacity != 0);
      // A pending request from this user outranks everything; otherwise an academy with non-zero
      // capacity offers direct joining, and all other cases offer a request.
      if (isRequested) {
        ShowSendRequestButton.Set(false);
        ShowJoinAllianceButton.Set(false);
        ShowSuccessfulRequest.Set(true);
      } else if(isAcademyEnabled) {
        ShowSendRequestButton.Set(false);
        ShowJoinAllianceButton.Set(true);
        ShowSuccessfulRequest.Set(false);
      } else {
        ShowSendRequestButton.Set(true);
        ShowJoinAllianceButton.Set(false);
        ShowSuccessfulRequest.Set(false);
      }
    }

    public void OnNoteAddClick() {
    }

    public enum ButtonType {
      JoinAcademy,
      SendRequest
    }

    /// <summary>
    /// Takes the join button away, as a pending join does.
    /// </summary>
    public void LockJoinAllianceButton() {
      _waitJoinCommand = true;
      ShowJoinAllianceButton.Set(false);
    }

    public void LockSendRequestButton() {
      ShowSendRequestButton.Set(false);
    }

    public void OnSendRequest() {
      // Only on success does the card switch from the request button to the sent state; a failed
      // command leaves the button visible.
      new AddAllianceRequestCmd(_allianceId)
        .IfOk(cmd => {
          AppViewModel.Popups.Open(PopupType.AllianceRequestSentPopup, new AllianceRequestSentPopupContext.State {
            Message = Localizer.Instance.Localize("popups-embassyAlliances-allianceRequestSent")
          });
          ShowSendRequestButton.Set(false);
          ShowSuccessfulRequest.Set(true);
        })
        .Execute();
    }

    public void OnEnterImmediately() {
      // Ignores clicks while a join is pending. The flag is set when the command starts and
      // cleared only on error, so after a success it stays set until the next Set.
      if (_waitJoinCommand) {
        return;
      }

      new AllianceJoinAcademyCmd(_allianceNote)
        .IfStarting(cmd => _waitJoinCommand = true)
        .IfError(cmd => _waitJoinCommand = false)
        .Execute();
    }
  }
}
