/*
 * Read-only view of the user's game settings, with a dirty flag that the writer class sets.
 * GetIfDirty hands the settings out once for each batch of changes.
 */
using System.Reflection;
using Assets.Model.Common;
using Assets.Model.Common.Events;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Gameplay.Users.Data;

namespace Assets.Model.Gameplay.Users
{
  public abstract class GameSettingsWrapperReadOnly 
  {
    protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    protected bool SettingsDirty;
    protected UserGameSettings SettingsData;
    public UserEvent OnChanged = new UserEvent("GameSettingsWrapper.OnChanged");

    protected GameSettingsWrapperReadOnly(User user)
    {
      SettingsData = user.GameData.UserGameSettings.MustBeUpdatable();
    }

    /// <summary>
    /// Returns the settings and clears the flag, so a second call returns null until the next
    /// change.
    /// </summary>
    public UserGameSettings GetIfDirty()
    {
      if (!SettingsDirty)
      {
        return null;
      }

      SettingsDirty = false;
      return SettingsData;
    }

    public string LocaleName
    {
      get 
      {
        // When the user has no stored locale, the device locale's name is used.
        return SettingsData.LocaleName ?? AppModel.Settings.GetDeviceLocale().Name; 
      }
    }

    public bool SoundsEnabled
    {
      get { return SettingsData.SoundsEnabled; }
    }

    public bool MusicEnabled
    {
      get { return SettingsData.MusicEnabled; }
    }
  }
}
