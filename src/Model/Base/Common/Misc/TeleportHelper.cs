/*
 * Provides the localized texts, availability checks and command calls behind teleporting the
 * player's map position, either to a random spot or to the spot stored in a user note.
 * GetTeleportType picks Random or Directed from whether a map position is given, and most other
 * methods switch on that type or on TeleportInfoType to choose a localization key. The two
 * availability checks return true or show a message box or popup and return false, so callers can
 * stop on false. ChangeMapPosition runs a TeleportCmd and, from its IfOk callback, opens the same
 * TeleportationUnavailablePopup with a result info type, whose texts then come from the
 * GetTeleportItemPopup methods.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Map.Commands;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using System;
using System.Linq;

namespace Assets.Model.Base.Common.Misc
{
    public static class TeleportHelper
    {
        /// <summary>
        /// Получает тип телепорта по его состоянию
        /// </summary>
        public static TeleportType GetTeleportType(MapPos mapPos)
        {
            // A missing position is what marks a teleport as random; any non-null position makes
            // it directed.
            return mapPos == null
                ? TeleportType.Random
                : TeleportType.Directed;
        }

        /// <summary>
        /// Возвращает заголовок для экшн-попапа телепорта по типу телепортации
        /// </summary>
        public static string GetActionPopupCaption(TeleportType teleportType)
        {
            switch (teleportType)
            {
                case TeleportType.Random:
                    return Localizer.Instance.Localize("popups-teleportActionPopup-header-randomTeleport");
                case TeleportType.Directed:
                    return Localizer.Instance.Localize("popups-teleportActionPopup-header-directedTeleport");
                default:
                    // Unknown teleport types give an empty caption rather than an exception, so
                    // the popup shows a blank header.
                    return string.Empty;
            }
        }

        /// <summary>
        /// Возвращает основное информационное сообщение для экшн-попапа телепорта по типу телепортации
        /// </summary>
        public static string GetGeneralTeleportInfo(TeleportType teleportType)
        {
            switch (teleportType)
            {
                case TeleportType.Random:
                    return Localizer.Instance.Localize("popups-teleportActionPopup-randomTeleport-generalInfo");
                case TeleportType.Directed:
                    return Localizer.Instance.Localize("popups-teleportActionPopup-directedTeleport-generalInfo");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Возвращает важное информационное сообщение для экшн-попапа телепорта по типу телепортации
        /// </summary>
        public static string GetImportantTeleportInfo(TeleportType teleportType)
        {
            switch (teleportType)
            {
                case TeleportType.Random:
                    return Localizer.Instance.Localize("popups-teleportActionPopup-randomTeleport-importantInfo");
                case TeleportType.Directed:
                    return Localizer.Instance.Localize("popups-teleportActionPopup-directedTeleport-importantInfo");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Получает текст для отображения в попапе телепорта на глобальной карте
        /// </summary>
        public static string GetGlobalMapInfoText(MapStateId mapStateId, long sectorId)
        {            
            // Only InactiveLocked gets the unavailable message; every other state, including
            // InactiveFree, shows the numbered portal name with sectorId passed as the format
            // argument.
            return mapStateId == MapStateId.InactiveLocked
                ? Localizer.Instance.Localize("popups-globalMapTeleport-portalUnavailable-message")
                : string.Format(Localizer.Instance.Localize("popups-globalMapTeleport-portalNameWithNumber"), sectorId);
        }

        /// <summary>
        /// Проверяет наличие в инвентаре игрока телепорт айтема. isRandom - тип телепорта
        /// </summary>
        public static bool CheckTeleportItemExistance(UserReadContext user, bool isRandom)
        {
            // The flag chooses which black-market item to look for, so a random teleport never
            // counts a directed-teleport item and the reverse.
            var idToSearch = isRandom
                ? BlackMarketItemId.RandomTeleport
                : BlackMarketItemId.DirectedTeleport;

            // Only the presence of a bought item with the matching TypeId is tested; no quantity
            // or usage state is read, and user.BlackMarket must be non-null.
            return user.BlackMarket.BoughtItems.FirstOrDefault(bmi => bmi.TypeId == idToSearch) != null;
        }

        /// <summary>
        /// Возвращает имя сектора. Если состояние деактивировано - возвращает строку "Портал"
        /// </summary>
        public static string GetSectorName(UserNote note)
        {
            // A null note yields an empty name instead of throwing.
            if (note == null) return string.Empty;

            switch (note.MapStateId)
            {
                // Both inactive states replace the real sector name with the generic portal name,
                // so a deactivated sector's name is never shown here.
                case MapStateId.InactiveLocked:
                case MapStateId.InactiveFree:
                    return Localizer.Instance.Localize("popups-globalMapTeleport-portalName");

                default:
                    return note.SectorName;
            }
        }

        /// <summary>
        /// Возвращает текст инфо из попапа предмета или результата телепортации
        /// </summary>
        public static string GetTeleportItemPopupInfoText(TeleportInfoType type)
        {
            // The random and directed result types share one text, as do the two time-limit types;
            // ItemInfo has its own text.
            switch (type)
            {
                case TeleportInfoType.ItemInfo:
                    return Localizer.Instance.Localize("popups-teleportItemInfoPopup-information");

                case TeleportInfoType.RandomTeleportResultInfo:
                case TeleportInfoType.DirectTeleportResultInfo:
                    return Localizer.Instance.Localize("popups-teleportItemInfoPopup-teleportationInProgressInfo");

                case TeleportInfoType.RandomTeleportTimeLimit:
                case TeleportInfoType.DirectedTeleportTimeLimit:
                    return Localizer.Instance.Localize("popups-teleportItemInfoPopup-teleportationUnavailableMessage-timeLimit");

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Возвращает текст кнопки из попапа предмета или результата телепортации
        /// </summary>
        public static string GetTeleportItemPopupButtonText(TeleportInfoType type)
        {
            // Only ItemInfo gets a cancel button; every result and time-limit popup is closed with
            // OK.
            switch (type)
            {
                case TeleportInfoType.ItemInfo:
                    return Localizer.Instance.Localize("global-app_cancel");

                case TeleportInfoType.RandomTeleportResultInfo:
                case TeleportInfoType.DirectTeleportResultInfo:
                case TeleportInfoType.RandomTeleportTimeLimit:
                case TeleportInfoType.DirectedTeleportTimeLimit:
                    return Localizer.Instance.Localize("global-app_ok");

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Возвращает текст заголовка из попапа предмета или результата телепортации
        /// </summary>
        public static string GetTeleportItemPopupCaptionText(TeleportInfoType type)
        {
            // ItemInfo shares the unavailable caption with the time-limit types, while both result
            // types use the in-progress caption.
            switch (type)
            {
                case TeleportInfoType.ItemInfo:
                case TeleportInfoType.RandomTeleportTimeLimit:
                case TeleportInfoType.DirectedTeleportTimeLimit:
                    return Localizer.Instance.Localize("popups-teleportItemInfoPopup-caption-teleportationIsUnavailable");

                case TeleportInfoType.RandomTeleportResultInfo:
                case TeleportInfoType.DirectTeleportResultInfo:
                    return Localizer.Instance.Localize("popups-teleportItemInfoPopup-caption-teleportationInProgress");

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Проверяет доступность мгновенной телепортации для пользователя
        /// </summary>
        public static bool CheckTeleportationAvailability(UserReadContext user)
        {
            // Teleporting is allowed only while the player's map state is Active; any other state
            // opens a message box, so calling this has a visible side effect when it fails.
            if (user.Map.StateId == MapStateId.Active)
            {
                return true;
            }
            else
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("popups-teleportAction-newTeleportationUnavailable-currentSectorIsMoving"),
                    DialogResult.Ok, true);

                return false;
            }
        }

        /// <summary>
        /// Проверяет доступность мгновенной телепортации для пользователя в зависимости от типа телепортации
        /// </summary>
        public static bool CheckTeleportTimeLimitAvailability(UserReadContext user, TeleportType teleportType)
        {            
            // Starting at false means a teleport type matched by neither case falls through to the
            // time-limit popup.
            bool isAvailable = false;

            switch (teleportType)
            {
                case TeleportType.Directed: 
                    {
                        var timeSpan = user.Map.TimeToNextDirectTeleportation;

                        // No remaining time, or a remaining time at or below zero, counts as
                        // available: -5 s passes, 30 s does not.
                        isAvailable =
                            !timeSpan.HasValue ||
                            timeSpan.Value.TotalSeconds <= 0.0;

                        break;
                    }

                case TeleportType.Random: 
                    {
                        var timeSpan = user.Map.TimeToNextRandomleportation;

                        isAvailable =
                            !timeSpan.HasValue ||
                            timeSpan.Value.TotalSeconds <= 0.0;

                        break;
                    }
            }

            if (isAvailable)
            {
                return true;
            }

            // Every type other than Random is reported with the directed time-limit info.
            var infoType = teleportType == TeleportType.Random
                ? TeleportInfoType.RandomTeleportTimeLimit
                : TeleportInfoType.DirectedTeleportTimeLimit;

            var state = new TeleportationUnavailablePopupContext.State
            {
                InfoType = infoType
            };

            // The popup opens before false is returned, so the caller only has to stop and must
            // not show its own message.
            AppViewModel.Popups.Open(PopupType.TeleportationUnavailablePopup, state);
            return false;
        }

        /// <summary>
        /// Возвращает время до следующей телепортации в зависимости от типа телепортации
        /// </summary>
        public static TimeSpan? GetTimeToNextTeleportation(UserReadContext user, TeleportInfoType teleportInfoType)
        {
            // Only the two time-limit info types map to a cooldown; ItemInfo and both result types
            // give null.
            switch (teleportInfoType)
            {
                case TeleportInfoType.DirectedTeleportTimeLimit:
                    return user.Map.TimeToNextDirectTeleportation;

                case TeleportInfoType.RandomTeleportTimeLimit:
                    return user.Map.TimeToNextRandomleportation;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Выполняет телепортацию по указанной ноте и типу телепортации
        /// </summary>
        public static void ChangeMapPosition(UserNote targetNote, TeleportType teleportType)
        {
            switch (teleportType)
            {
                case TeleportType.Random:
                    // A random teleport takes no target, so targetNote is ignored here, and the
                    // result popup opens only from the IfOk callback.
                    new TeleportCmd(true).IfOk(cmd =>
                    {
                        AppViewModel.Popups.Open(PopupType.TeleportationUnavailablePopup,
                            new TeleportationUnavailablePopupContext.State
                            {
                                InfoType = TeleportInfoType.RandomTeleportResultInfo
                            });
                    })
                                         .Execute();
                    break;

                case TeleportType.Directed:
                    // Without a note or its map position a directed teleport does nothing at all:
                    // no command runs and no popup or message appears.
                    if (targetNote != null && targetNote.MapPos != null)
                    {
                        new TeleportCmd(targetNote.Id, targetNote.MapPos).IfOk(cmd =>
                        {
                            // The global map is refreshed before the result popup opens, and only
                            // for directed teleports.
                            AppViewModel.MainScene.Context.GlobalMap.RefreshMap();
                            AppViewModel.Popups.Open(PopupType.TeleportationUnavailablePopup,
                                new TeleportationUnavailablePopupContext.State
                                {
                                    InfoType = TeleportInfoType.DirectTeleportResultInfo
                                });
                        })
                                         .Execute();
                    }
                    break;
            }
        }

        /// <summary>
        /// Возвращает текст описания к телепорт-айтему в ВЧ-рынке
        /// </summary>
        public static string GetTeleportItemDescriptionText(TeleportType teleportType)
        {
            // The format string is read before the delay is chosen so that the empty check below
            // covers both a missing text and an unknown type.
            var formatString = Localizer.Instance.Localize("forms-blackMarket-items-teleports-allowedUsageFrequency");

            TimeSpan? delay = null;
            switch (teleportType)
            {
                case TeleportType.Directed:
                    // The delay setting is taken as a count of days, so a value of 7 becomes a
                    // seven-day TimeSpan.
                    delay = TimeSpan.FromDays(AppModel.Settings.Features.SectorTeleportation.RegularTeleportationDelayDays);
                    break;

                case TeleportType.Random:
                    delay = TimeSpan.FromDays(AppModel.Settings.Features.SectorTeleportation.RandomTeleportationDelayDays);
                    break;
            }

            // An empty localized format or a teleport type with no delay gives an empty
            // description.
            if(formatString == string.Empty || !delay.HasValue) 
            {
                return string.Empty;
            }

            // The delay is formatted in Full mode and passed as the single argument of the
            // localized format string.
            return string.Format(formatString, DateFormatHelper.GetDateTimeString(delay.Value,DateFormatModes.Full,false,false,true,false));
        }
    }
}
