/*
 * Wraps one portrait that can show a user, a raid location, a mine or a tower. Each Set overload
 * fills only the matching child context and sets AvatarType to tell the view which child to
 * display. Children that were not chosen keep their earlier data.
 */
using Assets.Model;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using AvatarTypes = Assets.ViewModel.Controls.AvatarExtendedContext.AvatarTypes;

namespace Assets.ViewModel.Controls {
  public class AvatarExtendedContext : SimpleContext {
    public enum AvatarTypes {
      UserAvatar,
      RaidLocation,
      MineLocation,
      TowerLocation,
    }

    public readonly IntProperty AvatarType = new IntProperty();

    public readonly AvatarContext UserAvatarContext = new AvatarContext();
    public readonly LocationAvatarContext RaidLocationAvatarContext = new LocationAvatarContext();
    public readonly LocationAvatarContext MineLocationAvatarContext = new LocationAvatarContext();
    public readonly TowerAvatarContext TowerAvatarContext = new TowerAvatarContext();

    public void Set(UserNote userNote) {
      UserAvatarContext.Set(userNote);
      AvatarType.Set((int)AvatarTypes.UserAvatar);
    }

    public void Set(LocationNote locationNote) {
      // A location note that is not a mine is always shown as a tower.
      if (locationNote.IsMine) {
        MineLocationAvatarContext.Set(locationNote);
        AvatarType.Set((int)AvatarTypes.MineLocation);
      } else {
        TowerAvatarContext.Set(locationNote);
        AvatarType.Set((int)AvatarTypes.TowerLocation);
      }
    }

    public void Set(RaidLocation raidLocation) {
      RaidLocationAvatarContext.Set(raidLocation);
      AvatarType.Set((int)AvatarTypes.RaidLocation);
    }

    public void SetMorgana() {
      UserAvatarContext.SetMorgana();
      AvatarType.Set((int)AvatarTypes.UserAvatar);
    }
  }
}
