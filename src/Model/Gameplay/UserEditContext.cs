/*
 * Wraps a UserWrapper with the user's editable sub-wrappers (resources, units, troops, shop and
 * the rest), each property reading from the wrapper on every access with no caching. The first
 * context created on a thread becomes Current for that thread until it is disposed, so code that
 * is not passed a context can reach the active one. Two full-refresh methods pass this context
 * into the user and alliance update routines.
 */
using Assets.Model.Base.Gameplay.Inventory;
using System;
using Assets.Model.Gameplay.Alliances;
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
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Vip;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Base.Gameplay.Bluelight;
using Assets.Model.Base.Gameplay.Character;
using Assets.Model.Base.Gameplay.Dragon;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Triggers;
using MapWrapper = Assets.Model.Base.Gameplay.Map.MapWrapper;
using ConstructionWrapper = Assets.Model.Base.Gameplay.Users.ConstructionWrapper;
using LoyalityProgramWrapper = Assets.Model.Base.Gameplay.LoyalityProgram.LoyalityProgramWrapper;
using TechnologyWrapper = Assets.Model.Base.Gameplay.Technologies.TechnologyWrapper;

namespace Assets.Model.Gameplay
{
    public sealed class UserEditContext : UserReadContext
    {
        /// <summary>
        /// ThreadStatic gives each thread its own slot, starting null, so contexts on different
        /// threads never see each other as Current.
        /// </summary>
        [ThreadStatic]
        private static UserEditContext _current;

        public UserEditContext(UserWrapper wrapper, bool allowNestedContext = false, bool tryEnter = false)
            : base(wrapper, allowNestedContext, tryEnter)
        {
            // Only the first context on a thread is recorded; a nested context created while one
            // is active does not replace it.
            if (_current == null) _current = this;
        }

        public ResourceWrapper Resources
        {
            get { return Wrapper.Resources; }
        }

        public MessageWrapper Messages
        {
            get { return Wrapper.Messages; }
        }

        public KnownUserWrapper KnownUsers
        {
            get { return Wrapper.KnownUsers; }
        }

        public SectorWrapper Sector
        {
            get { return Wrapper.Sector; }
        }

        public DrawingWrapper Drawings
        {
            get { return Wrapper.Drawings; }
        }

        public WorkerWrapper Workers
        {
            get { return Wrapper.Workers; }
        }

        public StatsWrapper Stats
        {
            get { return Wrapper.Stats; }
        }

        public GlobalEventsWrapper GlobalEvents
        {
            get { return Wrapper.GlobalEvents; }
        }

        public QuestWrapper Quests
        {
            get { return Wrapper.Quests; }
        }

        public TechnologyWrapper Technologies
        {
            get { return Wrapper.Technologies; }
        }

        public TroopsWrapper Troops
        {
            get { return Wrapper.Troops; }
        }

        public UnitWrapper Units
        {
            get { return Wrapper.Units; }
        }

        public ShopWrapper Shop
        {
            get { return Wrapper.Shop; }
        }

        public LocationWrapper Locations
        {
            get { return Wrapper.Locations; }
        }

        public ConstructionWrapper Construction
        {
            get { return Wrapper.Construction; }
        }

        /// <summary>
        /// Exposed as Raids but read from the wrapper's Raid member.
        /// </summary>
        public RaidWrapper Raids
        {
            get { return Wrapper.Raid; }
        }

        public AllianceWrapper Alliance
        {
            get { return Wrapper.Alliance; }
        }
        public BlackMarketWrapper BlackMarket
        {
            get { return Wrapper.BlackMarket; }
        }

        public SkillWrapper Skills
        {
            get { return Wrapper.Skills; }
        }

        public GameSettingsWrapper GameSettings
        {
            get { return Wrapper.GameSettings; }
        }

        public NotificationsWrapper Notifications
        {
            get { return Wrapper.Notifications; }
        }

        public LoyalityProgramWrapper LoyalityProgram
        {
            get { return Wrapper.LoyalityProgram; }
        }

        public ResourcesConversionWrapper ResourcesConversion
        {
            get { return Wrapper.ResourcesConversion; }
        }

        public VipWrapper Vip
        {
            get { return Wrapper.Vip; }
        }

        public InvitationWrapper Invitation
        {
            get { return Wrapper.Invitation; }
        }

        public GemWrapper Gem { get { return Wrapper.Gem; } }

        public ExperienceWrapper Experience
        {
            get { return Wrapper.Experience; }
        }

        public NormalizationWrapper Normalization
        {
            get { return Wrapper.Normalization; }
        }

        public MapWrapper Map { get { return Wrapper.Map; } }

        public CharacterWrapper Character { get { return Wrapper.Character; } }

        public TriggerWrapper Triggers { get { return Wrapper.Triggers; } }

        public EffectWrapper Effect { get { return Wrapper.Effect; } }

        public DragonWrapper Dragon { get { return Wrapper.Dragon; } }

        public BluelightWrapper Bluelight { get { return Wrapper.Bluelight; } }

        public InventoryWrapper Inventory { get { return Wrapper.Inventory; } }

        /// <summary>
        /// Null on a thread with no live edit context, and after the outermost one is disposed,
        /// even if a nested one is still alive.
        /// </summary>
        public static UserEditContext Current
        {
            get { return _current; }
        }

        public override void Dispose()
        {
            // Only the instance that set Current clears it, so disposing a nested context leaves
            // the outer one in place.
            if (_current == this)
            {
                _current = null;
            }
            base.Dispose();
        }

        public void UpdateOnFullUserRefresh(UserGameData userGameData)
        {
            // Passes this context so the game data update runs with edit access to the same user.
            Wrapper.User.GameData.Update(this, userGameData);
        }

        public void UpdateOnFullAllianceRefresh(AllianceResponseDto dto)
        {
            // The alliance's own game data is updated before the known alliances list is refreshed
            // from the same response.
            Alliance.Update(this, dto.AllianceGameData);
            Alliance.KnownAlliances.UpdateOnFullAllianceRefresh(this, dto);
        }
    }
}
