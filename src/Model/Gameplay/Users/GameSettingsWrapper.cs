/*
 * Keeps the sound and music flags in the user's game settings in step with the locally stored
 * device settings. Reads let the user data win by overwriting a differing local value. Writes
 * change both copies, mark the settings dirty for GetIfDirty and enqueue OnChanged. ApplySettings
 * copies the local values back into the user data through these setters.
 */
using Assets.Model.Common;
using Assets.Model.Gameplay.Users.Data;

namespace Assets.Model.Gameplay.Users
{
  public class GameSettingsWrapper : GameSettingsWrapperReadOnly
  {
    public GameSettingsWrapper(User user)
      : base(user)
    {
    }

    public new bool SoundsEnabled
    {
      get 
      {
        // A mismatch is settled in favour of the user data, so reading this getter can write the
        // local setting.
        if (SettingsData.SoundsEnabled != (AppModel.Settings.SoundEnabledLocal == SettingState.Enabled))
        {
          AppModel.Settings.SoundEnabledLocal = SettingsData.SoundsEnabled ? SettingState.Enabled : SettingState.Disabled;
        }
        return SettingsData.SoundsEnabled; 
      }
      set
      {
        // Assigning the current value does nothing: no dirty flag and no event.
        if (SettingsData.SoundsEnabled == value)
        {
          return;
        }
        SettingsData.SoundsEnabled = value;
        SettingsDirty = true;
        AppModel.Settings.SoundEnabledLocal = value ? SettingState.Enabled : SettingState.Disabled;

        OnChanged.Enqueue();
      }
    }

    public new bool MusicEnabled
    {
      get
      {
        if (SettingsData.MusicEnabled != (AppModel.Settings.MusicEnabledLocal == SettingState.Enabled))
        {
          AppModel.Settings.MusicEnabledLocal = SettingsData.MusicEnabled ? SettingState.Enabled : SettingState.Disabled;
        }
        return SettingsData.MusicEnabled;
      }
      set
      {
        if (SettingsData.MusicEnabled == value)
        {
          return;
        }
        SettingsData.MusicEnabled = value;
        SettingsDirty = true;
        AppModel.Settings.MusicEnabledLocal = value ? SettingState.Enabled : SettingState.Disabled;
        
        OnChanged.Enqueue();
      }
    }

    public void ApplySettings()
    {
      // The assignments go through the setters above and run on the main thread, either now or
      // later.
      AppModel.MainThread.DispatchOrEnqueue(
        "GameSettingsWrapper.ApplySettings",
        () =>
        {
          // Any local state other than Disabled counts as enabled.
          SoundsEnabled = !(AppModel.Settings.SoundEnabledLocal == SettingState.Disabled);
          MusicEnabled = !(AppModel.Settings.MusicEnabledLocal == SettingState.Disabled);
        });
    }
  }
}
