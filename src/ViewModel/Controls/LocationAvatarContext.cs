/*
 * Backs an avatar that shows either a raid location or a mine location note. Each successful Set
 * stores its own source and clears the other field, so at most one is held. A raid sets Level,
 * IsAttacking and a sprite name, while a note sets AvatarIndex from the mine kind and clears
 * IsAttacking. OnAvatarClick picks its dialog from the stored source: it either offers to jump to
 * the map position or says the location is closed.
 */
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Forms;
using Assets.ViewModel.Popups;
using Assets.Views.Controls.MainScene.Map;
using Assets.Views.NGUI.Controls.MainScene.Map;

namespace Assets.ViewModel.Controls
{
  public class LocationAvatarContext : SimpleContext
  {
    public readonly IntProperty Level = new IntProperty();
    public readonly IntProperty AvatarIndex = new IntProperty();
    public readonly StringProperty TextureName = new StringProperty();
    public readonly BoolProperty IsAttacking = new BoolProperty();

    private RaidLocation _raidLocation;
    private LocationNote _locationNote;

    public void Set(RaidLocation raidLocation)
    {
      if(raidLocation == null)
        return;
      _locationNote = null;
      _raidLocation = raidLocation;
      Level.Set(raidLocation.Level);
      IsAttacking.Set(raidLocation.KindId == RaidLocationKindId.Attacking);
      // The sprite name depends on the closed flag, the numeric type id, whether story info
      // exists, and the attacking flag. IsAttacking must therefore be set on the line above before
      // it is read here.
      TextureName.Set(GlobalMapUtils.GetRaidLocationSpriteName(raidLocation.Closed, (int) raidLocation.TypeId, raidLocation.StoryInfo != null, IsAttacking));
    }

    public void Set(LocationNote locationNote)
    {
      if(locationNote == null || locationNote.MineInfo == null)
        return;
      _locationNote = locationNote;
      _raidLocation = null;
      MineType mineType = StaticData.Current.MineData.GetMineType(locationNote.MineInfo.TypeId);
      // A mine type without a resource type stops here after the note is stored. AvatarIndex and
      // IsAttacking keep their previous values.
      if(!mineType.ResourceType.HasValue)
        return;
      AvatarIndex.Set((int) mineType.Kind);
      IsAttacking.Set(false);
    }

    public void OnAvatarClick()
    {
      // Branch order matters. A note wins only when it has a map position, and a raid location
      // counts only while open. Anything else shows the closed-location message, including a note
      // without a position or no source at all.
      if (_locationNote != null && _locationNote.MapPos != null)
        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-mineLocationAvatarPrefab-goToMapAlert"), DialogResult.Yes | DialogResult.No, true, result =>
        {
          if(result != DialogResult.Yes)
            return;
          // Only a Yes answer moves the map to the stored position and closes the open form.
          AppViewModel.MainScene.OpenMap(_locationNote.MapPos);
          AppViewModel.Forms.Close();
        });
      else if (_raidLocation != null && !_raidLocation.Closed)
        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-raidLocationAvatarPrefab-goToMapAlert"), DialogResult.Yes | DialogResult.No, true, result =>
        {
          if(result != DialogResult.Yes)
            return;
          AppViewModel.MainScene.OpenMap(_raidLocation.MapPos);
          AppViewModel.Forms.Close();
        });
      else
        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-reportItem-raidLocationIsClosedAlert"), DialogResult.Ok);
    }
  }
}
