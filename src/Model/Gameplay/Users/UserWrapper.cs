/*
 * Bundles one signed-in User with one wrapper object per area of its data, all built in the
 * constructor from that same User. Several wrappers receive this UserWrapper, or sibling wrappers,
 * so they can reach the other parts. This makes the construction order matter, because any
 * property not yet assigned is still null when a wrapper gets it. Before any wrapper is built, the
 * constructor writes the friend list into the user's known-users data. SyncRoot is the single
 * object that UserReadContext locks, so every context on this user waits on the same lock.
 */
using Assets.Model.Base.Gameplay.Inventory;
using Assets.Model.Base.Gameplay.Gifts;
using System.Collections.Generic;
using Assets.Model.Gameplay.Alliances;
using Assets.Model.Gameplay.Chat;
using Assets.Model.Gameplay.Gems;
using Assets.Model.Gameplay.Invitation;
using Assets.Model.Gameplay.Locations;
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
using Assets.Model.Gameplay.Vip;
using Assets.Model.Base.Gameplay.Bluelight;
using Assets.Model.Base.Gameplay.Character;
using Assets.Model.Base.Gameplay.Dragon;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.SessionChest;
using Assets.Model.Base.Gameplay.Triggers;
using BuyingWrapper = Assets.Model.Base.Gameplay.Users.BuyingWrapper;
using ConstructionWrapper = Assets.Model.Base.Gameplay.Users.ConstructionWrapper;
using LoyalityProgramWrapper = Assets.Model.Base.Gameplay.LoyalityProgram.LoyalityProgramWrapper;
using TechnologyWrapper = Assets.Model.Base.Gameplay.Technologies.TechnologyWrapper;

namespace Assets.Model.Gameplay.Users
{
    /// <summary>
    /// The signed-in user's data with one wrapper of each part. The wrappers are made once, for the
    /// session, and reach each other through this object; contexts lock it while they are open.
    /// </summary>
    public class UserWrapper
    {
        /// <summary>
        /// Readonly, so the lock object can never change while contexts hold it. A replaced object
        /// would let two contexts lock different monitors.
        /// </summary>
        public readonly object SyncRoot = new object();

        /// <summary>
        /// The data every wrapper below is built on; it is set only in the constructor.
        /// </summary>
        public User User { get; private set; }

        /// <summary>
        /// Each part has a private setter and is assigned only in the constructor. Gifts and
        /// SessionChest are kept under their read-only types.
        /// </summary>
        public ResourceWrapper Resources { get; private set; }
        public MessageWrapper Messages { get; private set; }
        public KnownUserWrapper KnownUsers { get; private set; }
        public SectorWrapper Sector { get; private set; }
        public DrawingWrapper Drawings { get; private set; }
        public WorkerWrapper Workers { get; private set; }
        public StatsWrapper Stats { get; private set; }
        public GlobalEventsWrapper GlobalEvents { get; private set; }
        public QuestWrapper Quests { get; private set; }
        public TechnologyWrapper Technologies { get; private set; }
        public TroopsWrapper Troops { get; private set; }
        public UnitWrapper Units { get; private set; }
        public ShopWrapper Shop { get; private set; }
        public LocationWrapper Locations { get; private set; }
        public ConstructionWrapper Construction { get; private set; }
        public RaidWrapper Raid { get; private set; }
        public AllianceWrapper Alliance { get; private set; }
        public BlackMarketWrapper BlackMarket { get; private set; }
        public SkillWrapper Skills { get; private set; }
        public GameSettingsWrapper GameSettings { get; private set; }
        public NotificationsWrapper Notifications { get; private set; }
        public LoyalityProgramWrapper LoyalityProgram { get; private set; }
        public ResourcesConversionWrapper ResourcesConversion { get; private set; }
        public VipWrapper Vip { get; private set; }
        public InvitationWrapper Invitation { get; private set; }
        public GemWrapper Gem { get; private set; }
        public ExperienceWrapper Experience { get; private set; }
        public NormalizationWrapper Normalization { get; private set; }
        public BuyingWrapper Buying { get; private set; }
        public MapWrapper Map { get; private set; }
        public CharacterWrapper Character { get; private set; }
        public TriggerWrapper Triggers { get; private set; }
        public EffectWrapper Effect { get; private set; }
        public DragonWrapper Dragon { get; private set; }
        public BluelightWrapper Bluelight { get; private set; }
        public InventoryWrapper Inventory { get; private set; }
        public GiftsWrapperReadOnly Gifts { get; private set; }
        public ChatSettingsWrapper ChatSettings { get; private set; }
        public SessionChestWrapperReadOnly SessionChest { get; private set; }

        /// <summary>
        /// The friend list comes with the sign-in result rather than in the game data.
        /// </summary>
        public UserWrapper(User user, List<long> friendIds)
        {
            User = user;
            // The friend list replaces FriendUserIds only when both the list and the known-users
            // data exist; otherwise the stored value stays. The caller's list object itself is
            // stored, so later changes to it show in the user data.
            if (friendIds != null && user.GameData.KnownUsersData != null)
            {
                user.GameData.KnownUsersData.FriendUserIds = friendIds;
            }

            // Built first and takes only the user, so it depends on no other part.
            Normalization = new NormalizationWrapper(user);
            Resources = new ResourceWrapper(user);
            Messages = new MessageWrapper(user);
            KnownUsers = new KnownUserWrapper(user);
            // Sector receives this while most of the properties below are still null. Anything it
            // reads from them at construction would see null.
            Sector = new SectorWrapper(user, this);
            Drawings = new DrawingWrapper(user);
            // Workers and Locations take the Sector instance directly, so Sector must be assigned
            // before either of them.
            Workers = new WorkerWrapper(user, Sector);
            Stats = new StatsWrapper(user);
            GlobalEvents = new GlobalEventsWrapper(user);
            // Quests, Technologies, Troops, Units, Shop, Alliance and the later wrappers that get
            // this can reach only the parts assigned above them while they are being built.
            Quests = new QuestWrapper(user, this);
            Technologies = new TechnologyWrapper(user, this);
            Troops = new TroopsWrapper(user, this);
            Units = new UnitWrapper(user, this);
            Shop = new ShopWrapper(user, this);
            Locations = new LocationWrapper(user, Sector);
            Construction = new ConstructionWrapper(user);
            Raid = new RaidWrapper(user);
            Alliance = new AllianceWrapper(user, this);
            BlackMarket = new BlackMarketWrapper(user, this);
            Skills = new SkillWrapper(user);
            GameSettings = new GameSettingsWrapper(user);
            Notifications = new NotificationsWrapper(user, this);
            LoyalityProgram = new LoyalityProgramWrapper(user, this);
            // Effect is built here, ahead of its first users: ResourcesConversion just below, then
            // Dragon.
            Effect = new EffectWrapper(user);
            // ResourcesConversion takes Resources, Notifications and Effect, and all three are
            // assigned above.
            ResourcesConversion = new ResourcesConversionWrapper(user, Resources, Notifications, Effect);
            Vip = new VipWrapper(user, this);
            Invitation = new InvitationWrapper(user);
            Gem = new GemWrapper(user);
            Experience = new ExperienceWrapper(user, this);
            // Buying reads the sector, technologies, shop and alliance as it is made.
            Buying = new BuyingWrapper(user, this);
            Map = new MapWrapper(user);
            Character = new CharacterWrapper(user);
            Triggers = new TriggerWrapper(user);
            // Dragon takes Effect, Resources and GlobalEvents, and all three are already set.
            Dragon = new DragonWrapper(user, Effect, Resources, GlobalEvents);
            Bluelight = new BluelightWrapper(user);
            // Inventory takes Technologies, assigned above, so it must stay after that line.
            Inventory = new InventoryWrapper(user, Technologies);
            Gifts = new GiftsWrapperReadOnly(user);
            ChatSettings = new ChatSettingsWrapper(user);
            SessionChest = new SessionChestWrapperReadOnly(user);
        }
    }
}
