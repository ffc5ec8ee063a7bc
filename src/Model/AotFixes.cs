/*
 * Holds static fields typed with concrete generic dictionaries, events, handler collections and
 * responses. Init constructs each of them only inside an if on the public static False flag, which
 * defaults to false and is set nowhere here. AppModel's static constructor calls Init. The class
 * also offers two extension methods that count or test non-generic IEnumerable sequences by
 * walking their enumerator directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Model.Common.Events;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Ratings;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Common.SocialInteraction.Facebook;
using Assets.Model.Common;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Utils;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Model.Gameplay.Payments;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Network.GameServer.Managers;
using Assets.Model.Gameplay.Users.Notes;
using UserPrize = Assets.Model.Base.Gameplay.Common.UserPrize;

namespace Assets.Model
{
    public static class AotFixes
    {
        /// <summary>
        /// Defaults to false. While it stays false, Init constructs nothing and every field below
        /// stays null, so no caller should expect these fields to hold instances.
        /// </summary>
        public static bool False;

        public static Dictionary<long, AllianceNote> AllianceNotes;
        public static Dictionary<long, FacebookNote> FacebookNotes;

        public static EventNoExcept<GlobalEventGameCmdError> Event;

        public static EventNoExcept<GlobalEventGameLoadingProgress> GameLoadingProgress;

        public static EventHandlerCollection<EventNoExcept<GlobalEventGameCmdError>.Handler> Handlers;
        public static EventHandlerCollection<EventNoExcept<GlobalEventGameLoadingProgress>.Handler> GameLoadingProgressHandlers;

        public static EventNoExcept<GlobalEventAuthCmdError> EventAuth;

        public static EventHandlerCollection<EventNoExcept<GlobalEventAuthCmdError>.Handler> HandlersAuth;

        public static UserResponse<bool> UserResponseBool;
        public static UserResponse<long> UserResponseLong;
        public static GameResponse<int> GameResponse;

        public static Dictionary<long, GlobalMapSectorContext> MapSectorContexts;
        public static Dictionary<long, GlobalMapLocationContext> MapLocationContexts;
        public static Dictionary<long, GlobalMapRaidLocationContext> MapRaidsContexts;
        public static Dictionary<long, GlobalMapUnitContext> MapUnitsContexts;
        public static Dictionary<long, GlobalMapTowerLocationContext> MapTowerLocations;
        public static Dictionary<long, GlobalMapTowerLocationAreaContext> MapTowerAreaContexts;

        public static Dictionary<long, DateTime> AllianceMembershipData_RemovedMembers;
        public static Dictionary<long, long> LongLongDict;

        public static Dictionary<int, BlackMarketItem> BlackMarketStaticCache;

        /// <summary>
        /// Both the outer and inner keys are long; Init would create only the outer map, never the
        /// inner ones.
        /// </summary>
        public static Dictionary<long, Dictionary<long, AllianceUserTroopsStats>> TroopsStats;

        public static Dictionary<NotificationTypeId, DateTime> NotificationDictionary;

        public static Dictionary<RatingType, List<UserPrize>> RatingPrizes;

        /// <summary>
        /// Called from AppModel's static constructor. The body only names each generic type in a
        /// new expression, and with False at its default nothing is allocated. Setting False to
        /// true before this call would create fresh empty instances and overwrite whatever the
        /// fields already hold.
        /// </summary>
        public static void Init()
        {
            if (False)
            {
                GameLoadingProgress = new EventNoExcept<GlobalEventGameLoadingProgress>();
                GameLoadingProgressHandlers = new EventHandlerCollection<EventNoExcept<GlobalEventGameLoadingProgress>.Handler>();

                AllianceNotes = new Dictionary<long, AllianceNote>();
                FacebookNotes = new Dictionary<long, FacebookNote>();

                Event = new EventNoExcept<GlobalEventGameCmdError>();
                Handlers = new EventHandlerCollection<EventNoExcept<GlobalEventGameCmdError>.Handler>();
                EventAuth = new EventNoExcept<GlobalEventAuthCmdError>();
                HandlersAuth = new EventHandlerCollection<EventNoExcept<GlobalEventAuthCmdError>.Handler>();

                NotificationDictionary = new Dictionary<NotificationTypeId, DateTime>();

                RatingPrizes = new Dictionary<RatingType, List<UserPrize>>();

                UserResponseBool = new UserResponse<bool>();
                UserResponseLong = new UserResponse<long>();
                GameResponse = new GameResponse<int>();

                MapSectorContexts = new Dictionary<long, GlobalMapSectorContext>();
                MapLocationContexts = new Dictionary<long, GlobalMapLocationContext>();
                MapRaidsContexts = new Dictionary<long, GlobalMapRaidLocationContext>();
                MapUnitsContexts = new Dictionary<long, GlobalMapUnitContext>();
                MapLocationContexts = new Dictionary<long, GlobalMapLocationContext>();
                MapTowerLocations = new Dictionary<long, GlobalMapTowerLocationContext>();
                MapTowerAreaContexts = new Dictionary<long, GlobalMapTowerLocationAreaContext>();

                AllianceMembershipData_RemovedMembers = new Dictionary<long, DateTime>();
                LongLongDict = new Dictionary<long, long>();

                TroopsStats = new Dictionary<long, Dictionary<long, AllianceUserTroopsStats>>();

                BlackMarketStaticCache = new Dictionary<int, BlackMarketItem>();
            }
        }

        /// <summary>
        /// Counts by calling MoveNext until it returns false, so it walks the whole sequence on
        /// every call, even for collections that store a count. A three-element list takes three
        /// steps and returns 3; an empty one returns 0. Null input throws ArgumentNullException
        /// rather than returning 0.
        /// </summary>
        public static int AotCount(this IEnumerable collection)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");
            var count = 0;
            var enumerator = collection.GetEnumerator();

            while (enumerator.MoveNext())
            {
                count++;
            }
            return count;
        }

        /// <summary>
        /// Stops after the first MoveNext, so at most one element is pulled. It returns true for a
        /// sequence with at least one element and false for an empty one. Null throws, as in
        /// AotCount.
        /// </summary>
        public static bool AotAny(this IEnumerable collection)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");

            var enumerator = collection.GetEnumerator();

            if (enumerator.MoveNext())
            {
                return true;
            }
            return false;
        }
    }
}
