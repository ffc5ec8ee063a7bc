/*
 * Converts a user note into the avatar index, level and alliance emblem that a portrait shows, and
 * lets a click on the portrait jump to that user's position on the global map after a yes/no
 * prompt. The avatar string becomes an index through a few fixed tokens or a number. SetMorgana
 * and SetLapidus fill the portrait with fixed values and no user note, which turns off the map
 * jump.
 */
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Forms.Embassy.Emblem;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Controls {
  public class AvatarContext : SimpleContext {
    private UserNote _userNote;

    public readonly IntProperty CurrentLevel = new IntProperty();
    public readonly IntProperty AvatarIndex = new IntProperty();
    public readonly AllianceEmblemContext AllianceEmblem = new AllianceEmblemContext();
    public readonly BoolProperty HasAnAlliance = new BoolProperty();
    /// <summary>
    /// Lets the owner turn off the map jump while keeping the portrait.
    /// </summary>
    public bool GoToSectorEnabled = true;

    #region Sets
    /// <summary>
    /// A null note is ignored, so the portrait keeps whatever it showed before.
    /// </summary>
    public void Set(UserNote userNote) {
      if (userNote == null) {
        return;
      }
      _userNote = userNote;

      string avatar = null;
      // A photo URL wins over the sector avatar; when both are missing the null maps to index 0.
      if (_userNote.PhotoUrl != null) {
        avatar = _userNote.PhotoUrl;
      } else if (null != _userNote.SectorAvatar) {
        avatar = _userNote.SectorAvatar;
      }
      // Must run before the alliance block because it resets HasAnAlliance to false.
      Set(avatar, userNote.Level);

      if (userNote.AllianceId != null) {
        HasAnAlliance.Set(true);

        AllianceNote alliance = AppModel.AllianceNotes[userNote.AllianceId.Value];
        // With no cached alliance note the flag stays true but the emblem keeps its old contents.
        if (alliance == null) {
          return;
        }
        var data = new AllianceEmblemData().Set(alliance.Logo, alliance.Id);
        AllianceEmblem.Set(data, alliance.Name);
      } else {
        HasAnAlliance.Set(false);
      }
    }

    public void SetMorgana() {
      AvatarIndex.Set(2);
      CurrentLevel.Set(0);
      HasAnAlliance.Set(false);
      _userNote = null;
    }

    public void SetLapidus() {
      AvatarIndex.Set(1);
      CurrentLevel.Set(124);
      HasAnAlliance.Set(false);
      _userNote = null;
    }

    /// <summary>
    /// Maps the avatar string to an index: null gives 0, the two bracketed tokens give 1 and 2, a
    /// numeric string such as "7" gives 7, and any other text gives 0.
    /// </summary>
    private void Set(string url, int level) {
      int avatarIndex;
      switch (url) {
        case null:
          avatarIndex = 0;
          break;
        case "[lapidus]":
          avatarIndex = 1;
          break;
        case "[morgana]":
          avatarIndex = 2;
          break;
        default:
          if (!int.TryParse(url, out avatarIndex)) {
            avatarIndex = 0;
          }
          break;
      }

      Set(avatarIndex, level);
    }

    private void Set(int avatarIndex, int level) {
      AvatarIndex.Set(avatarIndex);
      CurrentLevel.Set(level);
      HasAnAlliance.Set(false);
    }
    #endregion
      
    public void OnAvatarClick() {
      // The jump needs the feature enabled, an active app, a stored note and a known map position.
      if (!GoToSectorEnabled || !AppModel.IsActive || _userNote == null || _userNote.MapPos == null) {
        return;
      }

      // No jump to the current user's own sector or to a note with id 0.
      if (_userNote.Id == AppModel.UserId) {
        return;
      }

      if (_userNote.Id == 0) {
        return;
      }

      AppViewModel.Dialogs.OpenMessageBox(
        Localizer.Instance.Localize("controls-avatarPrefab-goToMapAlert"),
        DialogResult.Yes | DialogResult.No,
        true, result => {
          if (result != DialogResult.Yes) {
            return;
          }

          // Only a Yes answer opens the map, and the open forms are then closed so the map is
          // visible.
          AppViewModel.MainScene.OpenMap(_userNote.MapPos, GlobalMapContext.GlobalMapStates.Normal);
          AppViewModel.Forms.Close();
        });
    }
  }
}
