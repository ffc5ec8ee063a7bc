/*
 * Backs a popup opened for a map position, whose state is a `MapPos`. If the user's alliance has
 * no city yet, clicking asks for confirmation and then sends `CreateAllianceCityCmd` for that
 * position, showing an alert on success. If the alliance already has a city, clicking opens the
 * alliance city teleport popup with the same position.
 */
using System;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Cities.Commands;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Gameplay.Map;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Popups
{
    public class GlobalMapAllianceCityPlacePopupContext : PopupContextRefreshable<MapPos>
    {
        public enum States
        {
            Build,
            Replace
        }

        /// <summary>
        /// True when the user's alliance has no city; this picks the build branch in `OnClick`.
        /// </summary>
        public readonly BoolProperty IsBuildMode = new BoolProperty();
        public readonly StringProperty Position = new StringProperty();

        public GlobalMapAllianceCityPlacePopupContext()
        {
        }

        protected override void Initialize(UserReadContext user)
        {
            IsBuildMode.Set(!user.Alliance.City.HasAllianceCity);
            // `CurrentState` is the map position the popup was opened for, shown as a coordinate
            // string.
            Position.Set(LocationsHelper.GetMapPosString(CurrentState));
        }

        public void OnClick()
        {
            if(IsBuildMode)
            {
                // This callback runs later, when the message box is answered; any answer other
                // than Yes does nothing.
                Action<DialogResult> callback =
                    result =>
                    {
                        if(result != DialogResult.Yes)
                        {
                            return;
                        }

                        // The build alert is shown only when the command succeeds.
                        new CreateAllianceCityCmd(CurrentState)
                            .IfOk(_ =>
                            {
                                AppViewModel.ErrorAlerts.Open(PopupType.AlertPopup, new AlertPopupContext.State
                                {
                                    Message = Localizer.Instance.Localize("popups-globalMapAllianceCityPlacePopupContext-buildAlert"),
                                    Buttons = DialogResult.Ok,
                                    IsCancellable = true,
                                    ButtonColor = ButtonColor.Red
                                });
                            })
                            .Execute();
                    };
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-globalMapAllianceCityPlacePopupContext-prebuildAlert"), DialogResult.Yes | DialogResult.No, true, callback);
            }
            else
            {
                AppViewModel.Popups.Open(PopupType.AllianceCityTeleportPopup, CurrentState);
            }

            // The popup closes at once in both branches, without waiting for the confirmation
            // answer.
            ClosePopup();
        }

        public override void ClosePopup()
        {
            Close(true);
        }
    }
}
