using System;
using Assets.Model;
using Assets.Model.Network.GameServer;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Static;
using Assets.Model.Common.Misc;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Controls {
  /// <summary>
  /// Shows whether the user is still under novice protection and counts down the time until the
  /// protection ends. The flag is read once at initialization. Normalization ticks are subscribed
  /// only for protected users, and each tick either updates the countdown or, once it has run out,
  /// clears the flag and unsubscribes.
  /// </summary>
  public class BeginnerUserControlContext : RefreshableContext {
    public readonly BoolProperty IsBeginnerUser = new BoolProperty();
    public readonly StringProperty TimeToDisableDome = new StringProperty();

    protected override void Initialize(Model.Gameplay.UserReadContext user) {
      var setNoviceProctection = user.Experience.IsUserUnderNoviceProtection();
      IsBeginnerUser.Set(setNoviceProctection);
    }

    protected override void Subscribe(Assets.Model.Gameplay.UserReadContext user) {
      if (IsBeginnerUser) {
        Subscriber.EnableOnNormalized(user);
      }
    }

    protected override void RefreshOnNormalized(Assets.Model.Gameplay.UserReadContext user) {
      if (IsBeginnerUser) {
        // Protection ends SkilledUserDays after registration, measured against the normalized game
        // time.
        var timeLeft = user.Experience.RegistratinTime.AddDays(StaticData.Current.SkilledUserDays) - user.Normalization.Time;
        if (timeLeft > TimeSpan.Zero) {
          // Seconds are dropped from the display: 2 d 3 h 14 m 50 s shows as 2 d 3 h 14 m.
          TimeToDisableDome.Set(DateFormatHelper.GetDateTimeString(
            new TimeSpan(timeLeft.Days, timeLeft.Hours, timeLeft.Minutes, 0), DateFormatModes.Full, false));
          return;
        } else {
          IsBeginnerUser.Set(false);
        }
      }
      // Reached once protection has expired or when the user was not protected, so no further
      // ticks update a countdown that is no longer shown.
      Subscriber.DisableOnNormalized();
    }

    public void OnClickCallback() {
      AppViewModel.Dialogs.OpenMessageBox(
        Localizer.Instance.Localize("controls-beginnerUserControl-description"),
        DialogResult.Ok, true);
    }
  }
}
