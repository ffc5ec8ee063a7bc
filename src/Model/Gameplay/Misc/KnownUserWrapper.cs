/*
 * Tracks the player's contacts and derives lists of ids the player has met. The read-only base
 * answers queries over the friend, mate, enemy, clan enemy and favorite lists. It also gathers
 * user, alliance and location ids from drawings, messages, map units and invitations, treating a
 * negative user id as a location whose id is its negation. The derived class changes those lists:
 * each add moves an id to the front and trims the list to a static-data limit, and
 * MarkFavoriteUser stages every favorite it touches in AddingFavoriteUsers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Events;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Invitation;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Ratings;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Technologies;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;

using Assets.Model.Base.Gameplay.Quests.Completions;
namespace Assets.Model.Gameplay.Misc {
    public abstract class KnownUserWrapperReadOnly {
        public UserEvent OnContactsChanged = new UserEvent("KnownUsers.OnContactsChanged");
        public UserEvent OnFavoriteUsersChanged = new UserEvent("KnownUsers.OnFavoriteUsersChanged");

        protected readonly UserGameData GameData;
        protected readonly KnownUsersData KnownUsersData;
        protected readonly DrawingArchive DrawingArchive;
        protected readonly UserWorldData WorldData;
        protected readonly Assets.Model.Gameplay.Messages.UserMessageData MessageData;
        protected readonly UserAllianceData AllianceData;

        protected KnownUserWrapperReadOnly(User user) {
            GameData = user.GameData.MustBeUpdatable();
            KnownUsersData = user.GameData.KnownUsersData.MustBeUpdatable();
            DrawingArchive = user.GameData.DrawingArchive.MustBeUpdatable();
            WorldData = user.GameData.WorldData.MustBeUpdatable();
            MessageData = user.GameData.MessageData.MustBeUpdatable();
            AllianceData = user.GameData.AllianceData.MustBeUpdatable();
            AddingFavoriteUsers = new List<FavoriteUser>();
        }

        /// <summary>
        /// Holds the entries touched by MarkFavoriteUser, including ones just marked Removed that
        /// are no longer in FavoriteUsers.
        /// </summary>
        public List<FavoriteUser> AddingFavoriteUsers {
            get; private set;
        }

        /// <summary>
        /// Returns null when the favorites list has not been created or has no entry for the id;
        /// otherwise returns the first match.
        /// </summary>
        public FavoriteUser GetFavoriteUser(long userId) {
            if (KnownUsersData.FavoriteUsers == null) {
                return null;
            }
            return KnownUsersData.FavoriteUsers.FirstOrDefault(u => u.UserId == userId);
        }

        public int ExtraFavoriteUsersCount { get { return KnownUsersData.ExtraFavoriteUsersCount; } }

        public enum ContactsFilter {
            All,
            Friends,
            Enemies,
        }

        /// <summary>
        /// Builds a lazy union of the chosen lists, treating a null list as empty, so an id in two
        /// lists appears once. For example, friends {1,2} and mates {2,3} give 1, 2, 3 for Friends.
        /// All also adds enemy and clan enemy ids, and a value outside the enum returns null.
        /// </summary>
        public IEnumerable<long> FilterContacts(ContactsFilter filter) {
            switch (filter) {
            case ContactsFilter.All:
                var allIds = (KnownUsersData.FriendUserIds ?? Enumerable.Empty<long>()).Union(KnownUsersData.MateUserIds ?? Enumerable.Empty<long>());
                return (KnownUsersData.EnemyUserData != null ? allIds.Union(KnownUsersData.EnemyUserData.Select(d => d.UserId)) : allIds).Union(KnownUsersData.ClanEnemyUserIds ?? Enumerable.Empty<long>());
            case ContactsFilter.Enemies:
                return (KnownUsersData.EnemyUserData != null ? KnownUsersData.EnemyUserData.Select(d => d.UserId) : Enumerable.Empty<long>()).Union(KnownUsersData.ClanEnemyUserIds ?? Enumerable.Empty<long>());
            case ContactsFilter.Friends:
                return (KnownUsersData.FriendUserIds ?? Enumerable.Empty<long>()).Union(KnownUsersData.MateUserIds ?? Enumerable.Empty<long>());
            default:
                return null;
            }
        }

        public IEnumerable<long> FilterContacts(IEnumerable<long> source, ContactsFilter filter) {
            return source.Where(id => UserIdValidForFilter(id, filter));
        } 

        /// <summary>
        /// Enemies accepts enemy or clan enemy ids and Friends accepts friend or mate ids; All, or
        /// any other value, accepts every id.
        /// </summary>
        public bool UserIdValidForFilter(long userId, ContactsFilter filter) {
            switch (filter) {
                case ContactsFilter.Enemies: return IsEnemy(userId) || IsClanEnemy(userId);
                case ContactsFilter.Friends: return IsFriend(userId) || IsMate(userId);
                default: return true;
            }
        }

        /// <summary>
        /// Sorts by TypeId in enum order, then drops entries whose type is not in _enabledTypes.
        /// The sort is stable, so entries of one type keep their stored order.
        /// </summary>
        public IEnumerable<FavoriteUser> GetFavouriteUsers(ContactsFilter filter) {
            var all = (KnownUsersData.FavoriteUsers ?? Enumerable.Empty<FavoriteUser>()).Where(fu => UserIdValidForFilter(fu.UserId, filter)).ToList();
            var ordered = all.OrderBy(u => u.TypeId).ToList();
            var enabled = ordered.Where(u => IsTypeEnabled(u.TypeId)).ToList();
            return enabled;
        }

        /// <summary>
        /// Base limit from static data plus ExtraFavoriteUsersCount; for example, 20 + 5 gives 25.
        /// </summary>
        public int FavoriteUsersCurrentLimit {
            get {
                return ExtraFavoriteUsersCount + StaticData.Current.KnownUsersData.FavoriteUsersLimit;
            }
        }

        /// <summary>
        /// An id already among the enabled favorites passes even at the limit, so it can still be
        /// edited. With a limit of 25 and 25 entries, an existing id returns true and a new one
        /// returns false.
        /// </summary>
        public bool CanAddFavoriteUser(long userId) {
            var favoriteUsers = GetFavouriteUsers(ContactsFilter.All).ToList();
            if (favoriteUsers.Any(favoriteUser => favoriteUser.UserId == userId)) {
                return true;
            }
            return favoriteUsers.Count < FavoriteUsersCurrentLimit;
        }

        /// <summary>
        /// Collects ids from drawing clicks, contact lists, favorites, the black list, messages,
        /// map units and invitations into a set, so each id appears once; the set's order is not
        /// meaningful.
        /// </summary>
        public List<long> GetKnownUserIds() {
            var knownIds = new HashSet<long>();

            // Lists added through AddIds keep negative ids, while single ids from messages and
            // units go through AddUserId, which drops them.
            AddIds(knownIds, DrawingArchive.ClicksForUserIds);
            AddIds(knownIds, DrawingArchive.ClicksFromUserIds);
            AddIds(knownIds, KnownUsersData.FriendUserIds);
            AddIds(knownIds, KnownUsersData.MateUserIds);
            AddIds(knownIds, KnownUsersData.ClanEnemyUserIds);

            if (KnownUsersData.EnemyUserData != null) {
                AddIds(knownIds, KnownUsersData.EnemyUserData.Select(user => user.UserId));
            }
            if (KnownUsersData.FavoriteUsers != null) {
                AddIds(knownIds, KnownUsersData.FavoriteUsers.Select(user => user.UserId));
            }
            if (MessageData.BlackList != null) {
                AddIds(knownIds, MessageData.BlackList);
            }

            // Messages is iterated without a null check, so it must be non-null here.
            foreach (var message in MessageData.Messages) {
                if (message.Header.RefUserId != null) {
                    AddUserId(knownIds, message.Header.RefUserId.Value);
                }
                if (message.Body.UserIdFrom != null) {
                    AddUserId(knownIds, message.Body.UserIdFrom.Value);
                }
                if (message.Body.UserIdTo != null) {
                    AddUserId(knownIds, message.Body.UserIdTo.Value);
                }
                if (message.Body.BattleResult != null) {
                    AddUserId(knownIds, message.Body.BattleResult.SectorUserId);
                    AddUserId(knownIds, message.Body.BattleResult.AttackerUserId);
                    AddUserId(knownIds, message.Body.BattleResult.DefenderUserId);
                    if (message.Body.BattleResult.Supporters != null) {
                        foreach (var s in message.Body.BattleResult.Supporters) {
                            AddUserId(knownIds, s.UserId);
                        }
                    }
                }
                if (message.Body.RatingWinners != null) {
                    // Each rating top pairs a key with a collection of winners; every winner's
                    // EntityId is taken as a user id.
                    foreach (var item in message.Body.RatingWinners.Tops.SelectMany(pair => pair.Value)) {
                        AddUserId(knownIds, item.EntityId);
                    }
                }
                if (message.Body.ChangedUserId != null) {
                    // Only positive ids are added; zero is skipped here, although AddUserId would
                    // keep it.
                    if (message.Body.ChangedUserId != null && message.Body.ChangedUserId > 0) {
                        AddUserId(knownIds, message.Body.ChangedUserId.Value);
                    }
                }
            }
            
            foreach (var unit in WorldData.Units) {
                AddUserId(knownIds, unit.OwnerUserId);
                // The owner is always considered, but the target only when the unit is aimed at a
                // user.
                if (unit.TargetTypeId == MapObjectTypeId.User) {
                    AddUserId(knownIds, unit.TargetUserId);
                }
            }

            if (GameData.InvitationData != null) {
                AddIds(knownIds, GameData.InvitationData.AcceptedInvitations.Where(i => i.UserId != null).Select(i => i.UserId.Value));
                AddIds(knownIds, GameData.InvitationData.ReachedLevelInvitations.Where(i => i.UserId != null).Select(i => i.UserId.Value));
            }

            // The current player's own id is never returned.
            return knownIds.Where(i => i != AppModel.UserId).ToList();
        }

        /// <summary>
        /// A null source is ignored; ids are added as given, negative ones included.
        /// </summary>
        void AddIds(HashSet<long> ids, IEnumerable<long> added) {
            if (added == null) {
                return;
            }
            foreach (var id in added) {
                ids.Add(id);
            }
        }

        void AddUserId(HashSet<long> ids, long id) {
            if (id < 0) {
                // location
                return;
            }

            ids.Add(id);
        }

        /// <summary>
        /// Gathers the player's own alliance, its invitations and requests, and the alliance ids
        /// named in messages and battle results, then removes repeats. A null AllianceData yields
        /// an empty list, but Invitations, Requests and Messages are iterated without null checks.
        /// </summary>
        public List<long> GetKnownAllianceIds() {
            var knownIds = new List<long>();
            
            if (AllianceData == null) {
                return knownIds;
            }

            if (AllianceData.AllianceId != null) {
                knownIds.Add(AllianceData.AllianceId.Value);
            }

            foreach (var invitation in AllianceData.Invitations) {
                knownIds.Add(invitation.AllianceId);
            }

            foreach (var request in AllianceData.Requests) {
                knownIds.Add(request.AllianceId);
            }

            foreach (var message in MessageData.Messages) {
                if (message.Body.AllianceId != null) {
                    knownIds.Add(message.Body.AllianceId.Value);
                }
                if (message.Body.BattleResult != null) {
                    if (message.Body.BattleResult.DefenderAllianceId != null) {
                        knownIds.Add(message.Body.BattleResult.DefenderAllianceId.Value);
                    }
                    if (message.Body.BattleResult.AttackerAllianceId != null) {
                        knownIds.Add(message.Body.BattleResult.AttackerAllianceId.Value);
                    }
                }
            }

            knownIds = knownIds.Distinct().ToList();

            return knownIds;
        }

        /// <summary>
        /// Negative ids in message and unit fields stand for locations and are stored in positive
        /// form, so -42 yields 42. Unlike GetKnownUserIds, unit targets are read whatever their
        /// type, and battle supporters are not read.
        /// </summary>
        public List<long> GetKnownLocationIds() {
            var knownIds = new HashSet<long>();
            
            foreach (var message in MessageData.Messages) {
                if (message.Header.RefUserId != null) {
                    AddLocationId(knownIds, message.Header.RefUserId.Value);
                }
                if (message.Body.UserIdFrom != null) {
                    AddLocationId(knownIds, message.Body.UserIdFrom.Value);
                }
                if (message.Body.UserIdTo != null) {
                    AddLocationId(knownIds, message.Body.UserIdTo.Value);
                }
                if (message.Body.BattleResult != null) {
                    AddLocationId(knownIds, message.Body.BattleResult.SectorUserId);
                    AddLocationId(knownIds, message.Body.BattleResult.AttackerUserId);
                    AddLocationId(knownIds, message.Body.BattleResult.DefenderUserId);
                }
            }

            foreach (var unit in WorldData.Units) {
                AddLocationId(knownIds, unit.OwnerUserId);
                AddLocationId(knownIds, unit.TargetUserId);
            }
            
            return knownIds.ToList();
        }

        /// <summary>
        /// Zero and positive ids are ignored.
        /// </summary>
        static void AddLocationId(HashSet<long> ids, long id) {
            if (id < 0) {
                ids.Add(-id);
            }
        }

        /// <summary>
        /// Each membership test returns false while its list has not been created.
        /// </summary>
        public bool IsFriend(long userId) {
            return KnownUsersData.FriendUserIds != null && KnownUsersData.FriendUserIds.Contains(userId);
        }

        public bool IsMate(long userId) {
            return KnownUsersData.MateUserIds != null && KnownUsersData.MateUserIds.Contains(userId);
        }

        public bool IsEnemy(long userId) {
            return KnownUsersData.EnemyUserData != null && KnownUsersData.EnemyUserData.Exists(d => d.UserId == userId);
        }

        public bool IsClanEnemy(long userId) {
            return KnownUsersData.ClanEnemyUserIds != null && KnownUsersData.ClanEnemyUserIds.Contains(userId);
        }

        /// <summary>
        /// These are the favorite types GetFavouriteUsers shows. Entries of other types, such as
        /// Removed, are hidden and do not count toward CanAddFavoriteUser.
        /// </summary>
        readonly FavoriteUserTypeId[] _enabledTypes = {
            FavoriteUserTypeId.Robbery,
            FavoriteUserTypeId.Intelligence,
            FavoriteUserTypeId.Revenge,
            FavoriteUserTypeId.Cooperation,
            FavoriteUserTypeId.Info
        };

        public bool IsTypeEnabled(FavoriteUserTypeId typeId) {
            for (var i = 0; i < _enabledTypes.Length; i++) {
                if (typeId == _enabledTypes[i]) {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Adds the changing operations; contact list changes enqueue OnContactsChanged, and
    /// MarkFavoriteUser enqueues OnFavoriteUsersChanged.
    /// </summary>
    public class KnownUserWrapper : KnownUserWrapperReadOnly {
        public KnownUserWrapper(User user) : base(user) {
        }

        public void UpdateOnUnitSent(UserEditContext user, Unit unit) {
            // The other party is the target when the player owns the unit and the owner otherwise;
            // for example, player 10 sending to user 25 gives 25.
            var recipientId = user.Id == unit.OwnerUserId ? unit.TargetUserId : unit.OwnerUserId;

            // A negative id is a location, and raid location targets are not contacts, so neither
            // changes any list.
            if (recipientId < 0 || unit.TargetTypeId == MapObjectTypeId.RaidLocation) {
                return;
            }

            // For troops moving toward a user, a reinforcement makes that party a mate, and any
            // other order makes them an enemy and a clan enemy, unless the party is the player.
            if (!unit.TargetIsLocation && unit.TroopsPayload != null && unit.StateMovingForward != null) {
                if (unit.TroopsPayload.Order == TroopsOrderId.Reinforcement) {
                    AddMate(recipientId);
                } else if (user.Id != recipientId) {
                    AddEnemy(recipientId);
                    AddClanEnemy(recipientId);
                }
            }

            if (unit.TradingPayload != null && unit.TradingOfferPayload == null && unit.StateMovingForward != null) {
                AddMate(recipientId);
            }
        }

        /// <summary>
        /// Hides the base read-only property with a settable one over the same stored value, so
        /// setting it changes FavoriteUsersCurrentLimit.
        /// </summary>
        public new int ExtraFavoriteUsersCount {
            get { return KnownUsersData.ExtraFavoriteUsersCount; }
            set { KnownUsersData.ExtraFavoriteUsersCount = value; }
        }

        /// <summary>
        /// Removed takes an existing entry out of FavoriteUsers after staging it, and changes no
        /// list for an unknown id. Other types update an existing entry's type and comment, or
        /// create a new entry and the list if needed.
        /// </summary>
        public void MarkFavoriteUser(UserEditContext user, long userId, FavoriteUserTypeId typeId, string comment) {
            var favoriteUser = GetFavoriteUser(userId);

            if (typeId == FavoriteUserTypeId.Removed) {
                if (favoriteUser != null) {
                    favoriteUser.TypeId = FavoriteUserTypeId.Removed;
                    AddFavoriteUser(favoriteUser);
                    KnownUsersData.FavoriteUsers.Remove(favoriteUser);
                    OnFavoriteUsersChanged.Enqueue();
                }
            } else {
                if (favoriteUser != null) {
                    favoriteUser.TypeId = typeId;
                    favoriteUser.Comment = comment;
                    AddFavoriteUser(favoriteUser);
                    OnFavoriteUsersChanged.Enqueue();
                } else {
                    var item = new FavoriteUser { UserId = userId, TypeId = typeId, Comment = comment };
                    // The item is staged before it joins FavoriteUsers, so AddFavoriteUser finds
                    // no earlier entry and simply appends it.
                    AddFavoriteUser(item);
                    (KnownUsersData.FavoriteUsers ?? (KnownUsersData.FavoriteUsers = new List<FavoriteUser>())).Add(item);
                    OnFavoriteUsersChanged.Enqueue();
                }
            }
            // The quest check runs on every call, even a Removed mark for an id that was not a
            // favorite.
            QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.AddKnownUser, 0);
        }

        /// <summary>
        /// Replaces the friend list, for example with the social network friends who play.
        /// </summary>
        public void SetFriendUserIds(IEnumerable<long> userIds) {
            // ToList takes a copy, so later changes to the source do not reach the stored list;
            // mates and enemies are left as they are.
            KnownUsersData.FriendUserIds = userIds.ToList();
            OnContactsChanged.Enqueue();
        }

        /// <summary>
        /// Removes the id from mates and enemies, puts it first among mates, then drops the oldest
        /// ids beyond MatesLimit. With a limit of 3 and mates [5,6,7], AddMate(6) gives [6,5,7],
        /// and AddMate(8) then gives [8,6,5].
        /// </summary>
        public void AddMate(long userId) {
            InitIfNeed();
            RemoveUser(userId);
            KnownUsersData.MateUserIds.Insert(0, userId);
            Shrink(KnownUsersData.MateUserIds, StaticData.Current.KnownUsersData.MatesLimit);
            OnContactsChanged.Enqueue();
        }

        public void AddEnemy(long userId) {
            InitIfNeed();
            RemoveUser(userId);
            // Enemy records carry the server's UTC time of this edit; the earlier RemoveUser call
            // means the id ends up among enemies and not among mates.
            KnownUsersData.EnemyUserData.Insert(0, new KnownUser { UserId = userId, EditTime = AppModel.ServerTime.UtcNow });
            Shrink(KnownUsersData.EnemyUserData, StaticData.Current.KnownUsersData.EnemiesLimit);
            OnContactsChanged.Enqueue();
        }

        public void AddClanEnemy(long userId) {
            InitIfNeed();
            // Clan enemies form a separate list that RemoveUser does not touch; RemoveClanEnemy
            // also enqueues OnContactsChanged, so this method enqueues it twice.
            RemoveClanEnemy(userId);
            KnownUsersData.ClanEnemyUserIds.Insert(0, userId);
            Shrink(KnownUsersData.ClanEnemyUserIds, StaticData.Current.KnownUsersData.ClanEnemiesLimit);
            OnContactsChanged.Enqueue();
        }

        public void RemoveClanEnemy(long userId) {
            InitIfNeed();
            KnownUsersData.ClanEnemyUserIds.Remove(userId);
            OnContactsChanged.Enqueue();
        }
        
        /// <summary>
        /// An entry already in FavoriteUsers is removed from the staging list before the new one is
        /// appended, so an edited favorite moves to the end instead of appearing twice.
        /// </summary>
        public void AddFavoriteUser(FavoriteUser user) {
            var favoriteUser = GetFavoriteUser(user.UserId);

            if (favoriteUser != null) {
                AddingFavoriteUsers.Remove(favoriteUser);
            }

            AddingFavoriteUsers.Add(user);
        }

        /// <summary>
        /// Creates any missing contact list so the Insert and Remove calls that follow never meet
        /// null; FavoriteUsers is created in MarkFavoriteUser instead.
        /// </summary>
        void InitIfNeed() {
            if (KnownUsersData.EnemyUserData == null) {
                KnownUsersData.EnemyUserData = new List<KnownUser>();
            }
            if (KnownUsersData.ClanEnemyUserIds == null) {
                KnownUsersData.ClanEnemyUserIds = new List<long>();
            }
            if (KnownUsersData.MateUserIds == null) {
                KnownUsersData.MateUserIds = new List<long>();
            }
            if (KnownUsersData.FriendUserIds == null) {
                KnownUsersData.FriendUserIds = new List<long>();
            }
        }

        /// <summary>
        /// Both lists are used without null checks, so InitIfNeed must run first.
        /// </summary>
        void RemoveUser(long userId) {
            KnownUsersData.MateUserIds.Remove(userId);
            KnownUsersData.EnemyUserData.RemoveAll(x => x.UserId == userId) ;
        }

        /// <summary>
        /// Keeps the first limit items and cuts the rest, which are the oldest because new ids are
        /// inserted at index 0; a limit of 0 empties the list.
        /// </summary>
        static void Shrink<T>(List<T> userIds, int limit) {
            if (userIds.Count > limit) {
                userIds.RemoveRange(limit, userIds.Count-limit);
            }
        }
    }
}
