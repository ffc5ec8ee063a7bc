// A stand-in for the game's server: the shop area's methods (bank, black market, VIP, offers, hero, gems, dragon, virality and gifts).
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Character.Data;
using Assets.Model.Base.Gameplay.Dragon;
using Assets.Model.Base.Gameplay.Dragon.Commands;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Base.Gameplay.Tracking;
using Assets.Model.Base.Gameplay.Triggers.Commands;
using Assets.Model.Base.Gameplay.Triggers.Data;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Settings;
using Assets.Model.Gameplay.Achievements;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.Gems;
using Assets.Model.Gameplay.Gems.Commands;
using Assets.Model.Gameplay.Gems.Data;
using Assets.Model.Gameplay.Login;
using Assets.Model.Gameplay.Misc.FreeGifts;
using Assets.Model.Gameplay.Payments;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Stats;
using Assets.Model.Gameplay.Stats.Commands;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Vip;
using Assets.Model.Gameplay.Vip.Data;
using Void = Assets.Model.Network.GameServer.Void;

namespace GameServerStub
{
    public sealed partial class GameMethods
    {
        // The activator a VIP level gained by points starts, as the client's VipWrapper names it.
        private const int VipLevelActivatorId = 502;
        private const int GemSlotActivatorId = (int)BlackMarketItemId.SlotActivator;
        private const int CharacterChangeItemId = 902;

        private FeatureSettings _features;

        /// <summary>
        /// The feature switches the client reads from the same sign-in parameters.
        /// </summary>
        private FeatureSettings Features
        {
            get { return _features ?? (_features = new FeatureSettings(new SignInResultDto { SignInParameters = _data.SignInParameters ?? new List<string>() })); }
        }

        partial void RegisterShop()
        {
            _signInParts.Add(result =>
            {
                result.UnityProducts = _data.Products ?? new List<IapProduct>();
                if (_data.Packs != null)
                    result.Quests.AddRange(_data.Packs);
                // The data holds the promotions' times from a base of its own: a new user's are
                // given now and keep their length.
                var triggers = result.User.GameData.TriggerData;
                if (result.IsNewUser && triggers != null)
                    foreach (var promotion in triggers.TriggerPromotions)
                    {
                        promotion.ValidTill = result.ServerTime + (promotion.ValidTill - promotion.GivenTime);
                        promotion.GivenTime = result.ServerTime;
                    }
            });

            // Black market
            UserCommand<BuyBlackMarketItemCmd.Input, BuyBlackMarketItemCmd.Output>("BlackMarket.BuyItem", (user, input) =>
            {
                var item = MarketItem(input.Id);
                if (item.Price == null)
                    throw new ServerFault(ErrorCode.BlackMarket_ItemCannotBeBought, "Not for sale");
                int count = input.Count ?? 1;
                var price = Resources.Scale(item.Price, count);
                Pay(user, price);
                var output = new BuyBlackMarketItemCmd.Output { Price = price, ActivateResult = new BuyBlackMarketItemCmd.ActivateResult() };
                for (var i = 0; i < count; i++)
                {
                    if (item.ResourcesData != null)
                        (user.CommonData.BoughtResourceKitIds ?? (user.CommonData.BoughtResourceKitIds = new List<int>())).Add(item.Id);
                    if (input.Activate)
                        output.ActivateResult.MininBoostActivationResult = new BuyBlackMarketItemCmd.MininBoostActivationResult { Until = ActivateItem(user, item) };
                    else
                        OwnedItems(user).Add(new UserBlackMarketItem(item.Id, true));
                }
                return output;
            });
            UserCommand<ActivateBlackMarketItemCmd.Input, ActivateBlackMarketItemCmd.Output>("BlackMarket.ActivateItem", (user, input) =>
            {
                int count = input.Count ?? 1;
                TakeItems(user, input.Id, count, ErrorCode.BlackMarket_CannotFindBoughtItem);
                var item = MarketItem(input.Id);
                var output = new ActivateBlackMarketItemCmd.Output();
                for (var i = 0; i < count; i++)
                    output.MininBoostActivationResult = new ActivateBlackMarketItemCmd.MininBoostActivationResult { Until = ActivateItem(user, item) };
                return output;
            });

            // VIP: the bought activator of the running state is prolonged when it ends.
            UserCommand<SetVipStateContinuationCmd.Input, Void>("EnableVipStateContinuation", (user, input) =>
            {
                var state = user.VipData == null ? null : user.VipData.ActiveState;
                if (state == null)
                    throw new ServerFault(ErrorCode.Vip_ThereIsNoActiveState, "There is no active state");
                var activator = MarketItem(state.ActivatorId);
                if (activator.Price == null)
                    throw new ServerFault(ErrorCode.Vip_CannotContinueBonusItem, "A bonus activator is not continued");
                state.Continue = input.Enabled;
                return null;
            });

            // Offers: the packs of the user's promotions, their reading, and the client's events.
            GameCommand<Void, GetTriggerPacksCmd.Output>("GetTriggerPacks", input =>
            {
                var promotions = _user.GameData.TriggerData == null ? null : _user.GameData.TriggerData.TriggerPromotions;
                var packIds = promotions == null ? new List<int>() : promotions.Select(p => p.TriggerPackId).ToList();
                return new GetTriggerPacksCmd.Output
                {
                    Packs = (_data.TriggerPacks ?? new List<TriggerPack>()).Where(p => packIds.Contains(p.TriggerPackId)).ToList()
                };
            });
            GameCommand<long, Void>("MarkTriggerPromotionRead", promotionId =>
            {
                var promotions = _user.GameData.TriggerData == null ? null : _user.GameData.TriggerData.TriggerPromotions;
                var promotion = promotions == null ? null : promotions.FirstOrDefault(p => p.PromotionId == promotionId);
                if (promotion == null)
                    throw new ServerFault(ErrorCode.Generic_ObjectNotFound, "No promotion " + promotionId);
                promotion.State = TriggerPromotionStateId.IsRead;
                _revision++;
                return null;
            });
            // Nothing here gives promotions for events: they are taken and dropped.
            GameCommand<SendTriggerEventsCmd.Input, Void>("NotifyAboutClientEvent", input => null);

            // Hero: the character change item is used up.
            UserCommand<int, Void>("SetRaceAndGender", (user, characterId) =>
            {
                var character = _data.Static.CharacterData == null ? null : _data.Static.CharacterData.Get(characterId);
                if (character == null)
                    throw new ServerFault(ErrorCode.Generic_InvalidObjectType, "No character " + characterId);
                if (character.Price != null)
                    Pay(user, character.Price);
                TakeItems(user, CharacterChangeItemId, 1, ErrorCode.Sector_NoItemToSelectCharacter);
                if (user.CharacterData == null)
                    user.CharacterData = new UserCharacterData();
                user.CharacterData.TypeId = characterId;
                return null;
            });

            RegisterGems();
            RegisterDragon();
            RegisterVirality();
        }

        private void RegisterGems()
        {
            UserCommand<ActivateGemCmd.Input, Void>("ActivateGem", (user, input) =>
            {
                var gems = GemData(user);
                var gem = gems.Gems.FirstOrDefault(g => g.Id == input.GemId);
                if (gem == null)
                    throw new ServerFault(ErrorCode.Gem_GemNotFound, "Gem is not found");
                if (gems.ActiveGems.Any(g => g.GemInfo.SlotId == input.SlotId || g.TypeId == gem.TypeId))
                    throw new ServerFault(ErrorCode.Gem_CannotSetGemIntoSlot, "Can not set gem to given slot");
                gem.GemInfo = new GemObjInfo { SlotId = input.SlotId };
                gems.Gems.Remove(gem);
                gems.ActiveGems.Add(gem);
                return null;
            });
            UserCommand<RemoveGemCmd.Input, Void>("RemoveGem", (user, input) =>
            {
                var item = MarketItem(input.ItemId);
                var gems = GemData(user);
                var gem = gems.ActiveGems.FirstOrDefault(g => g.Id == input.GemId);
                if (gem == null)
                    throw new ServerFault(ErrorCode.Gem_GemNotFound, "Gem is not found");
                if (item.GemRemovalData == null || gem.Level < item.GemRemovalData.GemLevelFrom || gem.Level > item.GemRemovalData.GemLevelTo)
                    throw new ServerFault(ErrorCode.Gem_InappropriateItemForSuchGem, "Can not remove such gem using such item");
                TakeItems(user, input.ItemId, 1, ErrorCode.Gem_ItemIsNotFound);
                gem.GemInfo.SlotId = -1;
                gems.ActiveGems.Remove(gem);
                gems.Gems.Add(gem);
                return null;
            });
            UserCommand<BreakGemCmd.Input, Void>("BreakGem", (user, input) =>
            {
                var gems = GemData(user);
                var gem = gems.ActiveGems.FirstOrDefault(g => g.Id == input.GemId);
                if (gem == null)
                    throw new ServerFault(ErrorCode.Gem_NoSuchActiveGem, "There is no such active gem");
                gems.ActiveGems.Remove(gem);
                if (Features.Unit.LowLevelGemsExtractEnabled && gem.Level <= 4)
                    gems.Gems.Add(gem);
                return null;
            });
            UserCommand<BuyGemSlotCmd.Input, bool>("BuyGemSlot", (user, input) =>
            {
                var gems = GemData(user);
                if (!gems.ActiveGemsCount.HasValue || gems.ActiveGemsCount.Value >= GemWrapperReadOnly.ActiveGemsCountLimit)
                    throw new ServerFault(ErrorCode.Gem_AllSlotsAreAlreadyActive, "All slots are already active");
                TakeItems(user, GemSlotActivatorId, 1, ErrorCode.Gem_UserDoesNotHaveItemForGemSlotActivation);
                gems.ActiveGemsCount++;
                if (gems.ActivatedSlots != null)
                    gems.ActivatedSlots.Add(input.SlotId);
                return true;
            });
        }

        private void RegisterDragon()
        {
            UserCommand<Void, DragonRefreshMonsterCmd.Output>("Dragon.RefreshMonster", (user, input) => RefreshMonster(Dragon(user)));
            UserCommand<ImproveAbilityCmd.Input, ImproveAbilityCmd.Output>("Dragon.ImproveAbility", (user, input) =>
            {
                var dragon = Dragon(user);
                var type = _data.Static.DragonAbilitiesData == null ? null : _data.Static.DragonAbilitiesData.GetAbilityType(input.AbilityTypeId);
                if (type == null)
                    throw new ServerFault(ErrorCode.Generic_InvalidObjectType, "Invalid ability type");
                if (dragon.Abilities.Any(a => a.ConstructionInfo.ConstructionStartTime != null))
                    throw new ServerFault(ErrorCode.DragonAbility_AbilityImprovementInProgress, "Ability improvement already in progress");
                var ability = dragon.Abilities.FirstOrDefault(a => a.TypeId == input.AbilityTypeId);
                int level = ability == null ? 0 : ability.ConstructionInfo.Level;
                if (level >= type.LevelInfos.Count)
                    throw new ServerFault(ErrorCode.DragonAbility_MaximumLevelReached, "Ability maximum level reached");
                var levelInfo = type.LevelInfos[level];
                SpendDragon(user, dragon, levelInfo.ImprovementPrice, 1);
                if (ability == null)
                {
                    ability = new Ability { TypeId = input.AbilityTypeId, ConstructionInfo = new ConstructionObjInfo() };
                    dragon.Abilities.Add(ability);
                }
                var now = Now();
                ability.ConstructionInfo.ConstructionStartTime = now;
                ability.ConstructionInfo.ConstructionFinishTime = now.AddSeconds(levelInfo.ImprovementSeconds);
                return new ImproveAbilityCmd.Output { Ability = ability };
            });
            UserCommand<CancelImproveAbilityCmd.Input, CancelImproveAbilityCmd.Output>("Dragon.CancelImproveAbility", (user, input) =>
            {
                var dragon = Dragon(user);
                var ability = dragon.Abilities.FirstOrDefault(a => a.TypeId == input.AbilityTypeId);
                if (ability == null || ability.ConstructionInfo.ConstructionStartTime == null)
                    throw new ServerFault(ErrorCode.DragonAbility_AbilityImprovementNotInProgress, "Ability improvement not in progress");
                var type = _data.Static.DragonAbilitiesData.GetAbilityType(input.AbilityTypeId);
                var price = type.LevelInfos[ability.ConstructionInfo.Level].ImprovementPrice;
                if (ability.ConstructionInfo.Level == 0)
                    dragon.Abilities.Remove(ability);
                else
                    ability.ConstructionInfo.ConstructionStartTime = ability.ConstructionInfo.ConstructionFinishTime = null;
                // The price is given back as the compensation the client adds.
                SpendDragon(user, dragon, price, -1);
                return new CancelImproveAbilityCmd.Output { Compensation = price };
            });
            UserCommand<SaveAbilitiesCmd.Input, Void>("Dragon.SaveAbilities", (user, input) =>
            {
                Dragon(user).SelectedAbilitiesLevelById = input.AbilitiesIds.ToDictionary(x => x, x => x);
                return null;
            });
            UserCommand<Void, Void>("Dragon.BuyHits", (user, input) =>
            {
                var dragon = Dragon(user);
                if (dragon.HitsCount > 0)
                    throw new ServerFault(ErrorCode.Dragon_CannotBuyHits, "The dragon still has hits");
                Pay(user, Resources.FromGoldMoney(Features.Dragon.HitsRefreshPrice));
                dragon.HitsCount = Features.Dragon.MaxHits;
                dragon.HitsRefreshTime = null;
                return null;
            });
            UserCommand<DragonRenameCmd.Input, Void>("RenameDragon", (user, input) =>
            {
                var dragon = Dragon(user);
                if (string.IsNullOrEmpty(input.Name))
                    throw new ServerFault(ErrorCode.Dragon_InvalidName, "Invalid dragon name");
                if (dragon.RenameCount > 0)
                    Pay(user, Resources.FromGoldMoney(Features.Dragon.RenamePrice));
                dragon.DragonName = input.Name;
                dragon.RenameCount++;
                return null;
            });
        }

        private void RegisterVirality()
        {
            // The gifts the stand-in holds for the user's Facebook requests.
            UserCommand<InitializeGiftsCmd.Input, InitializeGiftsCmd.Output>("InitializeGifts", (user, input) =>
            {
                var gifts = FreeGifts(user);
                foreach (var request in input.GiftRequests ?? new List<ClientGiftRequest>())
                {
                    var held = _data.FreeGifts == null ? null : _data.FreeGifts.FirstOrDefault(g => request.RequestId.StartsWith(g.SocialRequestId, StringComparison.Ordinal));
                    if (held != null && !gifts.Gifts.Any(g => g.SocialRequestId == request.RequestId))
                        gifts.Gifts.Add(new FreeGift { SocialRequestId = request.RequestId, FromSocialId = request.FromSocialId, Resources = held.Resources, DateCreated = request.CreatedTime });
                }
                return new InitializeGiftsCmd.Output { GiftInfo = gifts };
            });
            UserCommand<AcceptFreeGiftsCmd.Input, AcceptFreeGiftsCmd.Output>("AcceptFreeGifts", (user, input) =>
            {
                if (string.IsNullOrEmpty(input.UserAccessToken))
                    throw new ServerFault(ErrorCode.Generic_ObjectNotFound, "Client hasn't passed user access token.");
                var gifts = FreeGifts(user);
                var accepted = new List<string>();
                foreach (var requestId in input.RequestIds.Take(StatsWrapperReadOnly.MaxGiftsPerDayToAccept - gifts.AcceptedToday))
                {
                    var gift = gifts.Gifts.FirstOrDefault(g => g.SocialRequestId == requestId);
                    if (gift == null)
                        continue;
                    user.Account.Resources.Add(gift.Resources);
                    gifts.Gifts.Remove(gift);
                    gifts.AcceptedToday++;
                    accepted.Add(requestId);
                }
                return new AcceptFreeGiftsCmd.Output { Account = user.Account, RemovedRequestIds = accepted.ToArray(), RemoveOnClient = accepted.Count > 0 };
            });
            UserCommand<SendFreeGiftsCmd.Input, List<string>>("SendFreeGifts", (user, input) =>
            {
                var sent = FreeGifts(user).SentToSocialIdsToday;
                foreach (var receiver in input.Receivers.Where(r => !sent.Contains(r)))
                    sent.Add(receiver);
                return sent;
            });
            GameCommand<LogViralitySharingCmd.Input, Void>("LogAppLinkSent", input => null);
            // The virality building's rewards: a level of an invitation achievement is read once and
            // its prize lands in the user's account.
            UserCommand<ReadAchievementCmd.Input, Void>("ReadAchievement", (user, input) =>
            {
                var achievements = user.StatsData.Achievements;
                var achievement = achievements == null ? null : achievements.FirstOrDefault(a => a.TypeId == input.TypeId && a.Level == input.Level && a.IsPrizeAvailable);
                var type = _data.Static.AchievementData == null ? null : _data.Static.AchievementData.GetAchievementType(input.TypeId);
                if (achievement == null || type == null || input.Level < 1 || input.Level > type.LevelInfos.Count)
                    throw new ServerFault(ErrorCode.Generic_ObjectNotFound, "No prize for achievement " + input.TypeId + " level " + input.Level);
                var prize = type.LevelInfos[input.Level - 1];
                if (prize.Resources != null)
                    user.Account.Resources.Add(prize.Resources);
                user.Account.Resources.GoldMoney += prize.GoldMoneyPrize;
                achievement.IsPrizeAvailable = false;
                achievement.IsRead = true;
                return null;
            }, true);
        }

        /// <summary>
        /// What the client's BlackMarketWrapper.ActivateItem does to the user, on the stand-in's copy;
        /// a resource boost's end time is the stand-in's answer (null for other items).
        /// </summary>
        private DateTime? ActivateItem(UserGameData user, BlackMarketItem item)
        {
            var now = DateTime.UtcNow;
            var vip = user.VipData ?? (user.VipData = new UserVipData());
            if (item.VipPointsData != null)
            {
                int oldLevel = vip.VipLevel;
                vip.VipPoints += item.VipPointsData.Points;
                var levels = _data.Static.VipData.VipLevels;
                while (levels.Any(l => l.Level == vip.VipLevel + 1 && l.PointsToGet <= vip.VipPoints))
                    vip.VipLevel++;
                int activations = vip.VipLevel - oldLevel;
                if (activations > 0 && vip.ActiveState == null)
                {
                    vip.ActiveState = NewVipState(MarketItem(VipLevelActivatorId), now);
                    activations--;
                }
                for (var i = 0; i < activations; i++)
                    OwnedItems(user).Add(new UserBlackMarketItem(VipLevelActivatorId, true));
            }
            else if (item.VipActivatorData != null)
            {
                // As the client: an activator is refused below the first VIP level.
                if (vip.VipLevel == 0)
                    return null;
                if (vip.ActiveState != null)
                    vip.ActiveState.EndTime = vip.ActiveState.EndTime.AddSeconds(item.VipActivatorData.DurationSeconds);
                else
                    vip.ActiveState = NewVipState(item, now);
            }
            else if (item.ResourcesData != null)
            {
                user.Account.Resources.Add(item.ResourcesData.Resources);
            }
            else if (item.ResourcesBoostData != null)
            {
                var until = now.AddSeconds(item.ResourcesBoostData.DurationSeconds);
                var resources = item.ResourcesBoostData.Resources;
                var typeId = resources.Titanite > 0 ? BoostTypeId.ResourcesTitanite : resources.Uranium > 0 ? BoostTypeId.ResourcesUranium : BoostTypeId.ResourcesMoney;
                var boosts = user.ConstructionData.ResourceMiningBoosts ?? (user.ConstructionData.ResourceMiningBoosts = new List<ResourceMiningBoost>());
                boosts.RemoveAll(b => b.TypeId == typeId);
                boosts.Add(new ResourceMiningBoost { TypeId = typeId, BoostPercentage = (int)resources.GetAny(), Until = until, BlackMarketItemId = item.Id });
                return until;
            }
            else
            {
                throw new ServerFault(ErrorCode.BlackMarket_CannotActivateBoughtItem, "Item " + item.Id + " is not used here");
            }
            return null;
        }

        private static VipState NewVipState(BlackMarketItem activator, DateTime now)
        {
            return new VipState { StartTime = now, EndTime = now.AddSeconds(activator.VipActivatorData.DurationSeconds), ActivatorId = activator.Id };
        }

        private static UserGemData GemData(UserGameData user)
        {
            var gems = user.GemData ?? (user.GemData = new UserGemData());
            if (gems.Gems == null)
                gems.Gems = new List<SceneObject>();
            if (gems.ActiveGems == null)
                gems.ActiveGems = new List<SceneObject>();
            return gems;
        }

        private static UserDragonData Dragon(UserGameData user)
        {
            if (user.DragonData == null)
                throw new ServerFault(ErrorCode.Dragon_Disabled, "The user has no dragon");
            if (user.DragonData.Abilities == null)
                user.DragonData.Abilities = new List<Ability>();
            return user.DragonData;
        }

        /// <summary>
        /// Takes (sign 1) or gives back (sign -1) an ability's price from the dragon and the account.
        /// </summary>
        private static void SpendDragon(UserGameData user, UserDragonData dragon, AbilityImprovementPrice price, int sign)
        {
            var own = dragon.Resources ?? (dragon.Resources = new DragonResources());
            var wanted = price.DragonResources ?? new DragonResources();
            if (sign > 0 && (dragon.DragonPoints < price.DragonPoints || own.Jade < wanted.Jade || own.Ruby < wanted.Ruby || own.Opal < wanted.Opal
                             || price.Resources != null && !user.Account.Resources.CanSubstract(price.Resources)))
                throw new ServerFault(ErrorCode.DragonAbility_NotEnoughAbilityPoints, "Not enough dragon points to improve Ability");
            dragon.DragonPoints -= sign * price.DragonPoints;
            own.Jade -= sign * wanted.Jade;
            own.Ruby -= sign * wanted.Ruby;
            own.Opal -= sign * wanted.Opal;
            if (price.Resources != null)
            {
                if (sign > 0)
                    user.Account.Resources.Substract(price.Resources);
                else
                    user.Account.Resources.Add(price.Resources);
            }
        }

        /// <summary>
        /// The client asks once the monster's hits are spent (or the hits' refresh time has come):
        /// the stand-in's copy spends them as the client did, then, as DragonRefreshMonsterCmd does,
        /// gives hits back when their time has come and brings the next monster while fights are
        /// left today.
        /// </summary>
        private DragonRefreshMonsterCmd.Output RefreshMonster(UserDragonData dragon)
        {
            var settings = Features.Dragon;
            var now = DateTime.UtcNow;
            foreach (var hit in (dragon.MonsterHitsList ?? new List<Hit>()).Where(h => !h.Used))
            {
                if (dragon.HitsCount <= 0)
                    break;
                hit.Used = true;
                dragon.HitsCount--;
                dragon.DragonPoints += hit.Points;
            }
            if (dragon.HitsCount <= 0 && dragon.HitsRefreshTime == null)
                dragon.HitsRefreshTime = now.AddHours(settings.HitsRefreshTimeInHours);
            if (dragon.HitsCount <= 0 && dragon.HitsRefreshTime <= now)
            {
                dragon.HitsCount = settings.MaxHits;
                dragon.HitsRefreshTime = null;
            }
            if (dragon.LastRefreshTime != null && dragon.LastRefreshTime.Value.Date != now.Date)
                dragon.TodayFightsCount = 0;
            var hits = dragon.MonsterHitsList ?? new List<Hit>();
            if (hits.All(h => h.Used) && dragon.TodayFightsCount < settings.MaxFightsPerDay)
            {
                dragon.DragonPoints += dragon.MonsterMaxHealth * settings.MonsterLastHitPowerCoef;
                dragon.MonsterMaxHealth = settings.MonsterMaxHealth;
                dragon.LastRefreshTime = now;
                dragon.TodayFightsCount++;
                dragon.MonsterId++;
                dragon.MonsterHitsList = (settings.FirstFightHitListTemplate ?? new List<Hit>())
                    .Select(h => new Hit { Damage = h.Damage, Points = h.Points }).ToList();
            }
            return new DragonRefreshMonsterCmd.Output { Hits = dragon.MonsterHitsList, HitsRefreshTime = dragon.HitsRefreshTime, MonsterId = dragon.MonsterId };
        }

        private static FreeGiftsInfo FreeGifts(UserGameData user)
        {
            var gifts = user.StatsData.FreeGifts ?? (user.StatsData.FreeGifts = new FreeGiftsInfo());
            if (gifts.Gifts == null)
                gifts.Gifts = new List<FreeGift>();
            if (gifts.SentToSocialIdsToday == null)
                gifts.SentToSocialIdsToday = new List<string>();
            return gifts;
        }
    }
}
