/*
 * Gathers one user's complete game state into a single JSON document made of separate section
 * objects. Update does a full refresh: it copies revision and normalization time, merges each
 * IUpdatable section through UpdatableUtils.Update with the shared UserEditContext and assigns the
 * rest directly. It queues events for map position, session chest, VIP, chat settings and
 * map-change position, then notifies workers and buying. UpdateOnPartialUserRefresh only moves the
 * revision, GetNormalizableList supplies the sections that take part in time normalization, and
 * CalcHash condenses most sections into one int.
 */
using UserInventoryData = Assets.Model.Base.Gameplay.Inventory.Data.UserInventoryData;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Artifacts;
using Assets.Model.Gameplay.Chat;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Gems.Data;
using Assets.Model.Gameplay.Invitation;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Messages;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Normalization;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.ResourcesConversion;
using Assets.Model.Gameplay.ResourcesConversion.Data;
using Assets.Model.Gameplay.SectorScene;
using Assets.Model.Gameplay.Shop.BlackMarket;
using Assets.Model.Gameplay.Skills;
using Assets.Model.Gameplay.Stats;
using Assets.Model.Gameplay.Technologies;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Vip;
using Assets.Model.Gameplay.Vip.Data;
using Assets.Serialization;
using System.Collections.Generic;
using System.Diagnostics;
using MapPos = Assets.Model.Base.Gameplay.Map.MapPos;
using MapStateId = Assets.Model.Base.Gameplay.Map.MapStateId;
using UserMapData = Assets.Model.Base.Gameplay.Map.UserMapData;
using Assets.Model.Base.Gameplay.Bluelight.Data;
using Assets.Model.Base.Gameplay.Character.Data;
using Assets.Model.Base.Gameplay.SessionChest.Data;
using Assets.Model.Base.Gameplay.Dragon;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Triggers.Data;
using Assets.Model.Base.Gameplay.Gifts;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using TechnologyCenter = Assets.Model.Base.Gameplay.Technologies.TechnologyCenter;

namespace Assets.Model.Gameplay.Users.Data
{
    public class UserGameData : IUpdatable<UserGameData>
    {
        /// <summary>
        /// Logger keyed by this class, which is found through reflection on the running method.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        #region Fields

        [Json("r")]
        public long Revision;


        [Json("t")]
        public System.DateTime NormalizationTime;

        [Json("map")]
        public MapPos MapPos;

        [Json("a")]
        public UserAccount Account;

        [Json("cd")]
        public UserCommonData CommonData;

        [Json("md")] 
        public UserMessageData MessageData;

        [Json("sd")]
        public Sector Sector;

        [Json("td")]
        public UserTroopsData TroopsData;

        [Json("hd")]
        public TechnologyCenter TechnologyCenter;

        [Json("dd")]
        public DrawingArchive DrawingArchive;

        [Json("wd")]
        public UserWorldData WorldData;

        [Json("ad")]
        public ConstructionData ConstructionData;

        [Json("ku")]
        public KnownUsersData KnownUsersData;

        [Json("pd")]
        public UserStatsData StatsData;

        [Json("sk")]
        public UserCitySkinData CitySkinsData;

        [Json("ad2")]
        public UserArtifactData ArtifactData;

        [Json("aa")] 
        public UserAllianceData AllianceData;
        
        [Json("qd")] 
        public UserQuestData QuestData;

        [Json("bm")]
        public UserBlackMarketData BlackMarketData;

        [Json("ra")]
        public UserRaidData RaidData;

        [Json("sa")] 
        public UserSkillData SkillData;

        [Json("bc")]
        public UserResourcesConversionData ResourcesConversionData;

        [Json("gm")]
        public UserGlobalMessageData GlobalMessagesData;

        [Json("ed")]
        public UserGemData GemData;

        [Json("vd")]
        public UserVipData VipData;

        [Json("lp")]
        public UserLoyalityProgramData LoyalityProgramData;

        [Json("id")]
        public UserInvitationData InvitationData;

        [Json("u")]
        public UnityNotificationData UnityNotificationData;

        [Json("s")]
        public UserGameSettings UserGameSettings;

        [Json("w")]
        public UserChatSettings UserChatSettings;

        /// <summary>
        /// Assigned directly in Update. It is left out of CalcHash, as are ChangingToMapPos,
        /// MapData, InvitationData, UnityNotificationData, GiftData and both boost lists, so
        /// changes to them leave the hash unchanged.
        /// </summary>
        [Json("ms")]
        public MapStateId MapStateId;

        [Json("cm")]
        public MapPos ChangingToMapPos;

        [Json("mp")]
        public UserMapData MapData;

        [Json("dr")]
        public UserDragonData DragonData;

        [Json("ch")]
        public UserCharacterData CharacterData;

        [Json("tr")]
        public UserTriggerData TriggerData;

        [Json("bl")]
        public UserBluelightData BluelightData;

        // The "sc" key is this build's choice (no copy holds it).
        [Json("sc")]
        public UserSessionChestData SessionChestData;

        [Json("ef")]
        public EffectData EffectData;

        [Json("iv")]
        public UserInventoryData InventoryData;

        // Keys chosen in the style of the sibling keys; no copy shows them.
        [Json("gf")]
        public UserGiftData GiftData;

        /// <summary>
        /// The caravan capacity and favorite-users boosts the user has bought.
        /// </summary>
        [Json("cbb")]
        public List<CaravansCapacityBoostType> CaravansCapacityBoosts;

        [Json("efb")]
        public List<ExtraFavoriteUsersBoostType> ExtraFavoritePlayersBoosts;

        #endregion

        /// <summary>
        /// Cache for GetNormalizableList; it stays null until the first call.
        /// </summary>
        private List<INormalizable> _normalizableList;
        /// <summary>
        /// Built once, on the first call, from the section objects the fields hold at that moment;
        /// later reassigning a field does not change the cached list. TroopsData must be non-null
        /// at that first call because TroopsFactory is read from it, while any other null section
        /// goes into the list as a null entry. The singleton normalizables follow the data sections
        /// in the order listed.
        /// </summary>
        public ICollection<INormalizable> GetNormalizableList()
        {
            return _normalizableList ?? (_normalizableList = new List<INormalizable>
            {
                Sector,
                TechnologyCenter,
                TroopsData.TroopsFactory,
                WorldData,
                ConstructionData,
                CommonData,
                ArtifactData,
                SkillNormalizable.Instance, 
                ResourcesConversionNormalizable.Instance,
                UserVipNormalizable.Instance,
                AbilityNormalizable.Instance,
            });
        }

        // Возвращает true, если игровые данные стали активными и их надо закачивать в UserEditContext
        public bool UpdateOnPartialUserRefresh(long revision, System.DateTime? normalizationTime)
        {
            // The revision is taken even when the method returns false.
            Revision = revision;
            // The result depends only on whether a normalization time is passed; NormalizationTime
            // itself is not changed here.
            if (normalizationTime.HasValue)
            {
                if (NormalizationTime > normalizationTime.Value)
                {
                }
                return true;
            }
            return false;
        }

        #region IUpdatable<UserGameData> Members

        /// <summary>
        /// Brings this object in line with a complete copy. IUpdatable sections go through
        /// UpdatableUtils.Update with the context, which lets a section queue its own events, as
        /// UserAccount does for experience and level. Plain-data sections are simply replaced.
        /// </summary>
        public void Update(UserEditContext user, UserGameData other)
        {
            // Started before any work so the timing covers the whole refresh, including the worker
            // and buying hooks at the end.
            Stopwatch stopwatch = Stopwatch.StartNew();

            Revision = other.Revision;
            // NormalizationTime is taken as is, even if the incoming value is earlier than the
            // current one.
            NormalizationTime = other.NormalizationTime;
            // A null incoming position keeps the current one, and OnMapPosChanged is queued only
            // when the incoming position differs by MapPos.Equals.
            if (other.MapPos != null && !other.MapPos.Equals(MapPos))
            {
                MapPos = other.MapPos;
                user.Units.OnMapPosChanged.Enqueue();
            }

            // Each field is passed by ref, so the helper can assign the field itself as well as
            // change the object it holds.
            UpdatableUtils.Update(user, ref Account, other.Account);
            UpdatableUtils.Update(user, ref CommonData, other.CommonData);
            UpdatableUtils.Update(user, ref MessageData, other.MessageData);
            UpdatableUtils.Update(user, ref Sector, other.Sector);
            UpdatableUtils.Update(user, ref TroopsData, other.TroopsData);            
            UpdatableUtils.Update(user, ref TechnologyCenter, other.TechnologyCenter);
            UpdatableUtils.Update(user, ref DrawingArchive, other.DrawingArchive);
            UpdatableUtils.Update(user, ref WorldData, other.WorldData);
            UpdatableUtils.Update(user, ref ConstructionData, other.ConstructionData);
            UpdatableUtils.Update(user, ref KnownUsersData, other.KnownUsersData);
            UpdatableUtils.Update(user, ref StatsData, other.StatsData);
            UpdatableUtils.Update(user, ref CitySkinsData, other.CitySkinsData);
            UpdatableUtils.Update(user, ref ArtifactData, other.ArtifactData);
            UpdatableUtils.Update(user, ref AllianceData, other.AllianceData);
            UpdatableUtils.Update(user, ref QuestData, other.QuestData);
            UpdatableUtils.Update(user, ref BlackMarketData, other.BlackMarketData);
            UpdatableUtils.Update(user, ref RaidData, other.RaidData);
            UpdatableUtils.Update(user, ref SkillData, other.SkillData);
            UpdatableUtils.Update(user, ref ResourcesConversionData, other.ResourcesConversionData);
            UpdatableUtils.Update(user, ref GlobalMessagesData, other.GlobalMessagesData);
            UpdatableUtils.Update(user, ref GemData, other.GemData);
            UpdatableUtils.Update(user, ref LoyalityProgramData, other.LoyalityProgramData);
            UpdatableUtils.Update(user, ref InvitationData, other.InvitationData);
            UpdatableUtils.Update(user, ref UserGameSettings, other.UserGameSettings);
            UpdatableUtils.Update(user, ref DragonData, other.DragonData);
            UpdatableUtils.Update(user, ref CharacterData, other.CharacterData);
            UpdatableUtils.Update(user, ref TriggerData, other.TriggerData);
            UpdatableUtils.Update(user, ref BluelightData, other.BluelightData);
            // The helper's bool result decides whether ChestChanged is queued; no other section in
            // this method is gated on it.
            if (UpdatableUtils.Update(user, ref SessionChestData, other.SessionChestData))
                user.SessionChest.ChestChanged.Enqueue();
            UpdatableUtils.Update(user, ref EffectData, other.EffectData);
            UpdatableUtils.Update(user, ref InventoryData, other.InventoryData);
            // The static object.Equals counts two nulls as equal and a null on only one side as a
            // change, so moving to or from no position also queues OnChangingToMapPos.
            if (!Equals(ChangingToMapPos, other.ChangingToMapPos))
            {
                ChangingToMapPos = other.ChangingToMapPos;
                user.Map.OnChangingToMapPos.Enqueue();
            }
            // The fields from here on are replaced without merging. Apart from the VIP and chat
            // events queued below, no event reports these replacements.
            MapStateId = other.MapStateId;
            MapData = other.MapData;
            
            UnityNotificationData = other.UnityNotificationData;
            UserChatSettings = other.UserChatSettings;
            VipData = other.VipData;
            GiftData = other.GiftData;
            // Both boost lists are shared with other by reference, not copied.
            CaravansCapacityBoosts = other.CaravansCapacityBoosts;
            ExtraFavoritePlayersBoosts = other.ExtraFavoritePlayersBoosts;
            // Both VIP events and the chat settings event are queued on every full update, whether
            // or not the data changed.
            user.Vip.VipLevelChanged.Enqueue();
            user.Vip.VipActiveStateChanged.Enqueue();
            user.ChatSettings.ChatChanged.Enqueue();

            // Called after all fields are set, so these hooks see the refreshed data.
            user.Workers.UpdateOnFullUserRefresh();
            user.Buying.UpdateOnFullUserRefresh();

            var time = stopwatch.ElapsedMilliseconds;
            // Passing 100 ms only logs a warning; the update is complete either way.
            if (time > 100)
                Log.WarnFormat("FULL USER UPDATE (too slow): {0} ms", time);
        }

        /// <summary>
        /// Folds revision, normalization time, map position and most sections into one int as
        /// hash*397 ^ part, adding 0 for null sections. VipData and UserChatSettings contribute
        /// GetHashCode rather than CalcHash. Each step multiplies everything before it, so moving a
        /// line changes every resulting value.
        /// </summary>
        public int CalcHash()
        {
            int hash = Revision.GetHashCode();
            hash = hash*397 ^ NormalizationTime.GetHashCode();
            hash = hash*397 ^ (MapPos != null? MapPos.GetHashCode() : 0);
            hash = hash*397 ^ (Account != null? Account.CalcHash() : 0);
            hash = hash*397 ^ (CommonData != null? CommonData.CalcHash() : 0);
            hash = hash*397 ^ (MessageData != null? MessageData.CalcHash() : 0);
            hash = hash*397 ^ (Sector != null? Sector.CalcHash() : 0);
            hash = hash*397 ^ (TroopsData != null? TroopsData.CalcHash() : 0);
            hash = hash*397 ^ (TechnologyCenter != null? TechnologyCenter.CalcHash() : 0);
            hash = hash*397 ^ (DrawingArchive != null? DrawingArchive.CalcHash() : 0);
            hash = hash*397 ^ (WorldData != null? WorldData.CalcHash() : 0);
            hash = hash*397 ^ (ConstructionData != null? ConstructionData.CalcHash() : 0);
            hash = hash*397 ^ (KnownUsersData != null? KnownUsersData.CalcHash() : 0);
            hash = hash*397 ^ (StatsData != null? StatsData.CalcHash() : 0);
            hash = hash*397 ^ (CitySkinsData != null? CitySkinsData.CalcHash() : 0);
            hash = hash*397 ^ (ArtifactData != null? ArtifactData.CalcHash() : 0);
            hash = hash*397 ^ (AllianceData != null? AllianceData.CalcHash() : 0);
            hash = hash*397 ^ (QuestData != null? QuestData.CalcHash() : 0);
            hash = hash*397 ^ (BlackMarketData != null ? BlackMarketData.CalcHash() : 0);
            hash = hash*397 ^ (RaidData != null ? RaidData.CalcHash() : 0);
            hash = hash*397 ^ (SkillData != null ? SkillData.CalcHash() : 0);
            hash = hash * 397 ^ (ResourcesConversionData != null ? ResourcesConversionData.CalcHash() : 0);
            hash = hash * 397 ^ (GlobalMessagesData != null ? GlobalMessagesData.CalcHash() : 0);
            hash = hash * 397 ^ (GemData != null ? GemData.CalcHash() : 0);
            hash = hash * 397 ^ (VipData != null ? VipData.GetHashCode() : 0);
            hash = hash * 397 ^ (LoyalityProgramData != null ? LoyalityProgramData.CalcHash() : 0);
            hash = hash * 397 ^ (UserGameSettings != null ? UserGameSettings.CalcHash() : 0);
            hash = hash * 397 ^ (UserChatSettings != null ? UserChatSettings.GetHashCode() : 0);
            hash = hash * 397 ^ (DragonData != null ? DragonData.CalcHash() : 0);
            hash = hash * 397 ^ (CharacterData != null ? CharacterData.CalcHash() : 0);
            hash = hash * 397 ^ (TriggerData != null ? TriggerData.CalcHash() : 0);
            hash = hash * 397 ^ (BluelightData != null ? BluelightData.CalcHash() : 0);
            hash = hash * 397 ^ (SessionChestData != null ? SessionChestData.CalcHash() : 0);
            hash = hash * 397 ^ (EffectData != null ? EffectData.CalcHash() : 0);
            hash = hash * 397 ^ (InventoryData != null ? InventoryData.CalcHash() : 0);
            return hash;
        }

        #endregion
    }
}
