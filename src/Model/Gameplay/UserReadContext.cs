/*
 * Gives callers a locked window onto one UserWrapper. The constructor takes the monitor on the
 * wrapper's SyncRoot: it either blocks or, with tryEnter, tries once. Dispose releases it, so
 * every read made between the two happens under the user's lock. Two thread-static fields track
 * how many contexts the thread holds and which one it opened first. They let the constructor
 * reject a nested context nobody asked for and let Current return the outer one. Every data
 * property goes through Wrapper, which throws after dispose or when the context never opened,
 * unless validation is switched off.
 */
using Assets.Model.Base.Gameplay.Inventory;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Gifts;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static.Data;
using System;
using System.Threading;
using Assets.Model.Gameplay.Alliances;
using Assets.Model.Gameplay.Artifacts;
using Assets.Model.Gameplay.Chat;
using Assets.Model.Gameplay.Gems;
using Assets.Model.Gameplay.Invitation;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Gameplay.Raids;
using Assets.Model.Gameplay.ResourcesConversion;
using Assets.Model.Gameplay.SectorScene;
using Assets.Model.Gameplay.Shop;
using Assets.Model.Gameplay.Shop.BlackMarket;
using Assets.Model.Gameplay.Skills;
using Assets.Model.Gameplay.Stats;
using Assets.Model.Gameplay.Technologies;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Vip;
using Assets.Model.Base.Gameplay.Bluelight;
using Assets.Model.Base.Gameplay.Character;
using Assets.Model.Base.Gameplay.SessionChest;
using Assets.Model.Base.Gameplay.Dragon;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Triggers;
using MapWrapperReadOnly = Assets.Model.Base.Gameplay.Map.MapWrapperReadOnly;
using MapPos = Assets.Model.Base.Gameplay.Map.MapPos;
using BuyingWrapper = Assets.Model.Base.Gameplay.Users.BuyingWrapper;
using ConstructionWrapperReadOnly = Assets.Model.Base.Gameplay.Users.ConstructionWrapperReadOnly;
using LoyalityProgramWrapperReadOnly = Assets.Model.Base.Gameplay.LoyalityProgram.LoyalityProgramWrapperReadOnly;
using TechnologyWrapperReadOnly = Assets.Model.Base.Gameplay.Technologies.TechnologyWrapperReadOnly;

namespace Assets.Model.Gameplay
{
    /// <summary>
    /// Read-time view of one user's state. While it is open it holds the user's lock, so the
    /// network threads that apply server replies wait until it is disposed.
    /// </summary>
    public class UserReadContext : IDisposable
    {
        /// <summary>
        /// Switches off the checks of how contexts are used (no nested context on one thread unless
        /// it is asked for, no use after dispose).
        /// </summary>
        public static bool DisableUserValidation;

        /// <summary>
        /// Number of contexts this thread holds open right now. ThreadStatic gives each thread its
        /// own count, starting at zero; the constructor raises it only after the lock is taken, and
        /// Dispose lowers it.
        /// </summary>
        [ThreadStatic]
        private static int _openedOnThread;

        /// <summary>
        /// The first context opened on this thread, while it is open.
        /// </summary>
        [ThreadStatic]
        private static UserReadContext _current;

        /// <summary>
        /// Kept even when null or when the lock was not taken, so Owner and Dispose can still read
        /// it without going through the checked Wrapper property.
        /// </summary>
        private readonly UserWrapper _wrapper;
        /// <summary>
        /// Set by the first Dispose, so later calls return at once and the monitor is exited no
        /// more than once.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// There are three outcomes. A null wrapper throws, unless tryEnter is set, in which case
        /// it returns unopened. An unrequested nested open throws. With tryEnter, a lock held by
        /// another thread returns unopened. Callers of the try form must check ContextOpened before
        /// reading anything.
        /// </summary>
        public UserReadContext(UserWrapper wrapper, bool allowNestedContext = false, bool tryEnter = false)
        {
            _wrapper = wrapper;
            if (wrapper == null)
            {
                if (tryEnter)
                    return;
                throw new InvalidOperationException("User is not initialized");
            }

            // Monitor is re-entrant, so a second context on the same thread would still get the
            // lock; this check is what rejects it. It runs before locking, so a rejected context
            // never holds the lock. It applies to tryEnter as well.
            if (_openedOnThread > 0 && !allowNestedContext && !DisableUserValidation)
                throw new InvalidOperationException("User context is already opened on this thread");

            if (tryEnter)
            {
                // TryEnter with no timeout returns at once. On failure the counters and
                // ContextOpened stay untouched, so Dispose of this context does nothing.
                if (!Monitor.TryEnter(wrapper.SyncRoot))
                    return;
            }
            else
            {
                Monitor.Enter(wrapper.SyncRoot);
            }

            // The count and flag change only once the lock is held, so Dispose exits the monitor
            // only for a context that really entered it.
            _openedOnThread++;
            ContextOpened = true;
            // Only the outermost context becomes Current. Example: A opens, then B opens nested;
            // the count becomes 2 and Current stays A. Disposing B brings the count to 1 and
            // leaves Current as A.
            if (_current == null)
                _current = this;
        }

        /// <summary>
        /// Null when this thread has no outer context. Because only the first context is recorded,
        /// disposing that one clears Current even while a nested context on the thread is still
        /// open.
        /// </summary>
        public static UserReadContext Current
        {
            get { return _current; }
        }

        /// <summary>
        /// False when a try-context found the user locked by another thread or not initialized.
        /// </summary>
        public bool ContextOpened { get; private set; }

        /// <summary>
        /// Every data property below reads through here, so each read carries the
        /// open-and-not-disposed check. With DisableUserValidation set, it returns the stored
        /// wrapper whatever the state, which may be null for a try-context that never opened.
        /// </summary>
        protected internal UserWrapper Wrapper
        {
            get
            {
                if (!DisableUserValidation && (_disposed || !ContextOpened))
                    throw new ObjectDisposedException("UserReadContext", "User context is used while it is not open");
                return _wrapper;
            }
        }

        /// <summary>
        /// The user this context was opened on, also once it is closed: a reference (UserRef) only
        /// compares it, as the contexts' event filters do with the context they subscribed under.
        /// </summary>
        internal UserWrapper Owner { get { return _wrapper; } }

        /// <summary>
        /// Id, Revision, MapPos and the raw data all reach the User through Wrapper. They throw on
        /// a closed context, just like the parts below.
        /// </summary>
        public long Id { get { return Wrapper.User.Id; } }

        public long Revision { get { return RawGameData.Revision; } }

        public MapPos MapPos { get { return RawGameData.MapPos; } }

        public UserGameData RawGameData { get { return Wrapper.User.GameData; } }

        public UserSocialData RawSocialData { get { return Wrapper.User.SocialData; } }

        public ConstructionData ConstructionData { get { return RawGameData.ConstructionData; } }

        public UserArtifactData ArtifactData { get { return RawGameData.ArtifactData; } }

        public ChatSettingsWrapper ChatSettings { get { return Wrapper.ChatSettings; } }

        /// <summary>
        /// Each part returns the matching property of UserWrapper through Wrapper. Raids reads the
        /// wrapper's Raid, and the rest share their names.
        /// </summary>
        public ResourceWrapperReadOnly Resources { get { return Wrapper.Resources; } }
        public MessageWrapperReadonly Messages { get { return Wrapper.Messages; } }
        public KnownUserWrapperReadOnly KnownUsers { get { return Wrapper.KnownUsers; } }
        public SectorWrapperReadOnly Sector { get { return Wrapper.Sector; } }
        public DrawingWrapperReadOnly Drawings { get { return Wrapper.Drawings; } }
        public WorkerWrapperReadOnly Workers { get { return Wrapper.Workers; } }
        public StatsWrapperReadOnly Stats { get { return Wrapper.Stats; } }
        public GlobalEventsWrapperReadOnly GlobalEvents { get { return Wrapper.GlobalEvents; } }
        public QuestWrapperReadOnly Quests { get { return Wrapper.Quests; } }
        public TechnologyWrapperReadOnly Technologies { get { return Wrapper.Technologies; } }
        public TroopsWrapperReadOnly Troops { get { return Wrapper.Troops; } }
        public UnitWrapperReadOnly Units { get { return Wrapper.Units; } }
        public ShopWrapperReadOnly Shop { get { return Wrapper.Shop; } }
        public LocationWrapperReadOnly Locations { get { return Wrapper.Locations; } }
        public ConstructionWrapperReadOnly Construction { get { return Wrapper.Construction; } }
        public RaidWrapperReadOnly Raids { get { return Wrapper.Raid; } }
        public AllianceWrapperReadOnly Alliance { get { return Wrapper.Alliance; } }
        public BlackMarketWrapperReadOnly BlackMarket { get { return Wrapper.BlackMarket; } }
        public SkillWrapperReadOnly Skills { get { return Wrapper.Skills; } }
        public GameSettingsWrapperReadOnly GameSettings { get { return Wrapper.GameSettings; } }
        public NotificationsWrapperReadOnly Notifications { get { return Wrapper.Notifications; } }
        public LoyalityProgramWrapperReadOnly LoyalityProgram { get { return Wrapper.LoyalityProgram; } }
        public ResourcesConversionWrapperReadOnly ResourcesConversion { get { return Wrapper.ResourcesConversion; } }
        public VipWrapperReadOnly Vip { get { return Wrapper.Vip; } }
        public InvitationWrapperReadOnly Invitation { get { return Wrapper.Invitation; } }
        public GemWrapperReadOnly Gem { get { return Wrapper.Gem; } }
        public ExperienceWrapperReadOnly Experience { get { return Wrapper.Experience; } }
        public NormalizationWrapperReadOnly Normalization { get { return Wrapper.Normalization; } }
        public BuyingWrapper Buying { get { return Wrapper.Buying; } }
        public MapWrapperReadOnly Map { get { return Wrapper.Map; } }
        public CharacterWrapperReadOnly Character { get { return Wrapper.Character; } }
        public TriggerWrapperReadOnly Triggers { get { return Wrapper.Triggers; } }
        public EffectWrapperReadonly Effect { get { return Wrapper.Effect; } }
        public DragonWrapperReadOnly Dragon { get { return Wrapper.Dragon; } }
        public BluelightWrapperReadOnly Bluelight { get { return Wrapper.Bluelight; } }
        public SessionChestWrapperReadOnly SessionChest { get { return Wrapper.SessionChest; } }
        public InventoryWrapperReadOnly Inventory { get { return Wrapper.Inventory; } }
        public GiftsWrapperReadOnly Gifts { get { return Wrapper.Gifts; } }

        /// <summary>
        /// A null boost list in the game data comes back as an empty sequence, so callers can
        /// enumerate it without a null check.
        /// </summary>
        public IEnumerable<CaravansCapacityBoostType> CaravansCapacityBoosts
        {
            get { return RawGameData.CaravansCapacityBoosts ?? Enumerable.Empty<CaravansCapacityBoostType>(); }
        }

        public IEnumerable<ExtraFavoriteUsersBoostType> ExtraFavoritePlayersBoosts
        {
            get { return RawGameData.ExtraFavoritePlayersBoosts ?? Enumerable.Empty<ExtraFavoriteUsersBoostType>(); }
        }

        /// <summary>
        /// Leaves the user's lock; a second call does nothing.
        /// </summary>
        public virtual void Dispose()
        {
            // A second Dispose, or a using block around a context that was already disposed, stops
            // here.
            if (_disposed)
                return;
            _disposed = true;

            // An unopened try-context holds no lock and was never counted, so there is nothing to
            // undo.
            if (ContextOpened)
            {
                if (_current == this)
                    _current = null;
                _openedOnThread--;
                // Uses _wrapper, because Wrapper would throw now that _disposed is set.
                // Monitor.Exit must run on the thread that entered, so a context has to be
                // disposed on the thread that opened it.
                Monitor.Exit(_wrapper.SyncRoot);
            }
        }
    }
}
