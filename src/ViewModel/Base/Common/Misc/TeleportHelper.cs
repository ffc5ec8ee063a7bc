using UnityEngine;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using System;
using Assets.Model.Base.Gameplay.Map.Commands;
using Assets.Model.Common.Localization;
using Assets.Model.Network.GameServer;

namespace Assets.ViewModel.Base.Common.Misc
{
    /// <summary>
    /// Класс предоставляет методы ля отображения информациии о технике "Телепорт"
    /// </summary>
    public static class TeleportHelper
    {
        /// <summary>
        /// Возвращает описание общей информации окна подтверждения телепортации
        /// </summary>
        /// <param name="isDirectedTeleportType">Тип телепорта: направленный или случайный</param>
        /// <returns></returns>
        public static string GetActionPopupCaption(bool isDirectedTeleportType)
        {
            return Localizer.Instance.Localize(isDirectedTeleportType
                ? "popups-teleportActionPopup-header-directedTeleport"
                : "popups-teleportActionPopup-header-randomTeleport");
        }

        /// <summary>
        /// Возвращает описание общей информации какждого встречного телепорта в окне подтверждения телепортации
        /// </summary>
        /// <param name="isDirectedTeleportType">Тип телепорта: направленный или случайный</param>
        /// <returns></returns>
        public static string GetGeneralTeleportInfo(bool isDirectedTeleportType)
        {
            return Localizer.Instance.Localize(isDirectedTeleportType
                ? "popups-teleportActionPopup-directedTeleport-generalInfo"
                : "popups-teleportActionPopup-randomTeleport-generalInfo");
        }

        /// <summary>
        /// Возвращает описание важной информации каждого встречного телепорта в окне подтверждения телепортации
        /// </summary>
        /// <param name="isDirectedTeleportType">Тип телепорта: направленный или случайный</param>
        /// <returns></returns>
        public static string GetImportantTeleportInfo(bool isDirectedTeleportType)
        {
            return Localizer.Instance.Localize(isDirectedTeleportType
                ? "popups-teleportActionPopup-directedTeleport-importantInfo"
                : "popups-teleportActionPopup-randomTeleport-importantInfo");
        }

        /// <summary>
        /// Проверка наличия хотя-бы одного телепорта в системе
        /// </summary>
        /// <param name="user">Пользователь</param>
        /// <param name="isRandom">True - для проверки случайного телепорта, false - для направленного телепорта</param>
        /// <returns>True - Телепорт есть в наличии. False - в системе телепорта нет.</returns>
        public static bool CheckTeleportItemExistance(Model.Gameplay.UserReadContext user, bool isRandom)
        {
            // Random and directed teleports are separate black market items, so each kind is
            // counted on its own.
            var id = isRandom ? BlackMarketItemId.TeleportationItemKmRandom : BlackMarketItemId.TeleportationItemKm;
            // Only a count above zero counts as owning the item; zero or a negative count is
            // treated as none.
            return user.BlackMarket.GetItemsCount((int)id) > 0;
        }

        /// <summary>
        /// Возвращает наименование сектора(или портала) с учетом типа сектора
        /// </summary>
        /// <param name="note"></param>
        /// <returns></returns>
        public static string GetSectorName(UserNote note)
        {
            if (note == null)
            {
                // A null note gives an empty name, so callers can bind the result without a null
                // check.
                return string.Empty;
            }
            // Both inactive states, locked and free, show the localized portal name in place of
            // the note's sector name.
            return note.MapStateId == Model.Base.Gameplay.Map.MapStateId.InactiveLocked
                   || note.MapStateId == Model.Base.Gameplay.Map.MapStateId.InactiveFree
                ? Localizer.Instance.Localize("popups-globalMapTeleport-portalName")
                : note.SectorName;
        }

        /// <summary>
        /// Возвращает текст подсказка в окне выбора техники
        /// </summary>
        /// <returns></returns>
        public static string GetTeleportItemPopupInfoText(TeleportInfoType type)
        {
            // Types without a case here return an empty string.
            switch (type)
            {
                case TeleportInfoType.ItemInfo:
                    return Localizer.Instance.Localize("popups-teleportItemInfoPopup-information");
                case TeleportInfoType.AllianceCityTeleport:
                    return Localizer.Instance.Localize("popups-teleportItemInfoPopup-allianceCityTeleportInformation");
                case TeleportInfoType.DirectTeleportResultInfo:
                case TeleportInfoType.RandomTeleportResultInfo:
                    return Localizer.Instance.Localize("popups-teleportItemInfoPopup-teleportationInProgressInfo");
                case TeleportInfoType.RandomTeleportTimeLimit:
                case TeleportInfoType.DirectedTeleportTimeLimit:
                    return Localizer.Instance.Localize("popups-teleportItemInfoPopup-teleportationUnavailableMessage-timeLimit");
            }
            return string.Empty;
        }

        /// <summary>
        /// Возвращает заголовок в окне выбора телепортации
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetTeleportItemPopupCaptionText(TeleportInfoType type)
        {
            switch (type)
            {
                // Every case that is not a teleport result shares the "teleportation is
                // unavailable" caption, including the plain item info.
                case TeleportInfoType.ItemInfo:
                case TeleportInfoType.RandomTeleportTimeLimit:
                case TeleportInfoType.DirectedTeleportTimeLimit:
                case TeleportInfoType.AllianceCityTeleport:
                    return Localizer.Instance.Localize("popups-teleportItemInfoPopup-caption-teleportationIsUnavailable");
                case TeleportInfoType.DirectTeleportResultInfo:
                case TeleportInfoType.RandomTeleportResultInfo:
                    return Localizer.Instance.Localize("popups-teleportItemInfoPopup-caption-teleportationInProgress");
            }
            return string.Empty;
        }


        /// <summary>
        /// Возвращает текст в кнопке в окне результата выполнения телепорта
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetTeleportItemPopupButtonText(TeleportInfoType type)
        {
            // AllianceCityTeleport has no case here, so its popup gets an empty button text.
            switch (type)
            {
                case TeleportInfoType.ItemInfo:
                    return Localizer.Instance.Localize("global-app_cancel");
                case TeleportInfoType.DirectTeleportResultInfo:
                case TeleportInfoType.RandomTeleportResultInfo:
                case TeleportInfoType.RandomTeleportTimeLimit:
                case TeleportInfoType.DirectedTeleportTimeLimit:
                    return Localizer.Instance.Localize("global-app_ok");
            }
            return string.Empty;
        }

        /// <summary>
        /// Проверяем возможность использования телепорта
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static bool CheckTeleportationAvailability(Model.Gameplay.UserReadContext user)
        {
            // Teleporting is allowed only while the user's own place is Active (as TeleportCmd
            // checks); every other state shows a red message box and returns false.
            if (user.Map.StateId == Model.Base.Gameplay.Map.MapStateId.Active)
            {
                return true;
            }
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-teleportAction-newTeleportationUnavailable-currentSectorIsMoving"),
                DialogResult.Ok, true, callback: null, buttonColor: ButtonColor.Red);
            
            return false;

        }

        /// <summary>
        /// Проверим лимитное ли время телепртации до нового телепорта
        /// </summary>
        /// <param name="user"></param>
        /// <param name="isDirectedTeleportType"></param>
        /// <returns></returns>
        public static bool CheckTeleportTimeLimitAvailability(Model.Gameplay.UserReadContext user, bool isDirectedTeleportType)
        {
            // A null cooldown counts as expired, the same as zero or negative seconds, so a user
            // with no recorded teleport passes the check.
            var isTimeLimitExceeded = isDirectedTeleportType
                ? user.Map.TimeToNextDirectTeleportation == null || user.Map.TimeToNextDirectTeleportation.Value.TotalSeconds <= 0
                : user.Map.TimeToNextRandomleportation == null || user.Map.TimeToNextRandomleportation.Value.TotalSeconds <= 0;

            if (isTimeLimitExceeded)
            {
                return true;
            }

            // The popup type follows the teleport kind, so the unavailable popup can later pick
            // the matching cooldown through GetTimeToNextTeleportation.
            var dialogType = isDirectedTeleportType ? TeleportInfoType.DirectedTeleportTimeLimit : TeleportInfoType.RandomTeleportTimeLimit;

            // Returns false only after opening the time-limit popup, so callers should not show
            // their own message on a false result.
            AppViewModel.Popups.Open(
                PopupType.TeleportationUnavailablePopup,
                new TeleportationUnavailablePopupContext.State(dialogType, null));
            return false;
        }

        /// <summary>
        /// Возвращает время кулдауна телепортации
        /// </summary>
        /// <param name="user"></param>
        /// <param name="teleportInfoType"></param>
        /// <returns></returns>
        public static TimeSpan? GetTimeToNextTeleportation(Model.Gameplay.UserReadContext user, TeleportInfoType teleportInfoType )
        {
            // Only the two time-limit types carry a cooldown; the result and info types give null.
            switch (teleportInfoType)
            {
                case TeleportInfoType.DirectedTeleportTimeLimit:
                    return user.Map.TimeToNextDirectTeleportation;
                case TeleportInfoType.RandomTeleportTimeLimit:
                    return user.Map.TimeToNextRandomleportation;
            }
            return null;
        }

        /// <summary>
        /// Перемещение на карте
        /// </summary>
        /// <param name="targetNote">Целевой сектор</param>
        /// <param name="isDirectedTeleportType">True - направленный телепорт, false - случайный телепорт</param>
        public static void ChangeMapPosition(UserNote targetNote, bool isDirectedTeleportType)
        {

            if (isDirectedTeleportType)
            {
                // A directed teleport with a null note or a null map position sends no command and
                // shows no popup, so the call silently does nothing.
                if (targetNote != null && targetNote.MapPos != null)
                {
                    var cmd = new TeleportCmd(targetNote.Id, targetNote.MapPos);
                    // The map refresh and result popup run only on an OK result; on failure
                    // nothing is shown here.
                    cmd.IfOk(result =>
                    {
                        // The global map is refreshed before the result popup, and only for
                        // directed teleports; the random branch leaves the map as it is.
                        AppViewModel.MainScene.Context.GlobalMap.RefreshMap();
                        AppViewModel.Popups.Open(PopupType.TeleportationUnavailablePopup,
                            new TeleportationUnavailablePopupContext.State(TeleportInfoType.DirectTeleportResultInfo, null));
                    }).Execute();
                }
            }
            else
            {
                // The random teleport takes no target; the constructor is called with true alone.
                var cmd = new TeleportCmd(true);
                cmd.IfOk(result =>
                {
                    AppViewModel.Popups.Open(PopupType.TeleportationUnavailablePopup,
                        new TeleportationUnavailablePopupContext.State(TeleportInfoType.RandomTeleportResultInfo, null));
                }).Execute();
            }
        }

        /// <summary>
        /// Возвращает описание техники в панели телепорта
        /// </summary>
        /// <param name="isDirectedTeleportType"></param>
        /// <returns></returns>
        public static string GetTeleportItemDescriptionText(bool isDirectedTeleportType)
        {
            var text = Localizer.Instance.Localize("forms-blackMarket-items-teleports-allowedUsageFrequency");

            // The delay settings are in days; for example, a setting of 3 becomes a TimeSpan of 72
            // hours before it is formatted.
            var teleportCooldown = TimeSpan.FromDays(isDirectedTeleportType
                    ? Model.AppModel.Settings.Features.SectorTeleportation.RegularTeleportationDelayDays
                    : Model.AppModel.Settings.Features.SectorTeleportation.RandomTeleportationDelayDays);

            // An empty or missing localized template gives an empty description instead of
            // formatting an empty pattern.
            return !string.IsNullOrEmpty(text) ? string.Format(text, FormatHelper.GetDateTimeString(teleportCooldown, DateFormatModes.Full)) : string.Empty;
        }
    }
}
