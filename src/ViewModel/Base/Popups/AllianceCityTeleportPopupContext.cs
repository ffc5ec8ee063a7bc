/*
 * Confirms moving the alliance city to the map position given as state. Refresh shows the current
 * and target positions and the city avatar, and closes the popup if the alliance no longer has a
 * city. OnMove checks city permissions, then the teleport cooldown, then whether black-market item
 * 13000 is held. Only when all three pass does it call UseTeleport, which sends TeleportCityCmd.
 * Without the item, the unavailable popup opens with UseTeleport as its callback, so that path can
 * still finish the move.
 */
using System;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Cities.Commands;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Gameplay.Map;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Popups
{
    public class AllianceCityTeleportPopupContext : PopupContextRefreshable<MapPos>
    {
        public readonly MapPosProperty NewMapPos = new MapPosProperty();
        public readonly MapPosProperty CurrentMapPos = new MapPosProperty();

        public readonly IntProperty AvatarIndex = new IntProperty();

        public AllianceCityTeleportPopupContext()
        {
        }

        protected override void Refresh(UserReadContext user)
        {
            if (!user.Alliance.City.HasAllianceCity)
            {
                ClosePopup();
                return;
            }
            // The avatar index is the city state that static data maps to the current city level.
            AvatarIndex.Set(StaticData.Current.AllianceCityData.GetCityStateByLevel(user.Alliance.City.Level));
            CurrentMapPos.Set(user.Alliance.City.MapPos);
            // The target is the position the popup was opened with.
            NewMapPos.Set(CurrentState);
        }

        public void OnMove()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // Without permissions, an alert is shown and the popup closes with nothing sent.
                if (!user.Alliance.City.HasCityPermissions())
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-allianceCityTeleportPopupContext-permissionsAlert"), DialogResult.Ok, true);
                    ClosePopup();
                    return;
                }
                var lastTeleportationTime = user.Alliance.City.LastTeleportationTime;
                if (lastTeleportationTime != null)
                {
                    // Example: with a 24-hour period and the last teleport 10 hours ago, 10 < 24,
                    // so the move is refused; the alert shows the whole period, not the time left.
                    var timeSpanAfterLastOrder = AppModel.ServerTime.UtcNow - user.Alliance.City.LastTeleportationTime.Value;
                    if (timeSpanAfterLastOrder.TotalHours < StaticData.Current.AllianceCityData.AllianceCityTeleportationPeriodHours)
                    {
                        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("blackMarketItems-allianceCityTeleport-teleportationAlert", FormatHelper.GetDateTimeString(
                            TimeSpan.FromHours(StaticData.Current.AllianceCityData.AllianceCityTeleportationPeriodHours),
                            DateFormatModes.Full, false, false, true, false)), DialogResult.Ok, true);
                        return;
                    }
                }

                if (!user.BlackMarket.HasItems(13000))
                {
                    // The unavailable popup receives UseTeleport, so its own flow can finish the
                    // move after this popup has closed.
                    AppViewModel.Popups.Open(PopupType.TeleportationUnavailablePopup,
                        new TeleportationUnavailablePopupContext.State(UseTeleport));
                    ClosePopup();
                    return;
                }
            }
            UseTeleport();
        }

        private void UseTeleport()
        {
            // The popup closes before the command is sent. The confirmation popup opens only if
            // the command succeeds, while city places are hidden right away whatever the result.
            ClosePopup();
            var moveCityCmd = new TeleportCityCmd(NewMapPos.GetPos());
            moveCityCmd.IfOk(cmd => AppViewModel.Popups.Open(PopupType.AllianceCityTeleportationAlertPopup, null)).Execute();
            AppViewModel.MainScene.HideAllianceCityPlaces();
        }

        public override void ClosePopup()
        {
            Close(true);
        }
    }
}
