// A stand-in for the game's server: the city's commands (buildings, workers, boosts, troops, hospital, research, skills, conversion) and the resource clickers' collect.
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.ResourcesConversion;
using Assets.Model.Gameplay.ResourcesConversion.Data;
using Assets.Model.Gameplay.SectorScene;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Skills;
using Assets.Model.Gameplay.Skills.Commands;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Users.Data;
using Void = Assets.Model.Network.GameServer.Void;

namespace GameServerStub
{
    /// <summary>
    /// Before each request and sign-in the copy finishes what is due at its time, as the client's
    /// normalization does: a building's or technology's next level, a repair, a skill's level, a
    /// troop order's units, a conversion's output. The copy's normalization time stays where it
    /// was: a client that loads the user normalizes from there, and with no experience for
    /// constructions in the data (ld), a restart or full refresh shows what the running client
    /// shows.
    /// </summary>
    public sealed partial class GameMethods
    {
        partial void RegisterCity()
        {
            _signInParts.Add(result =>
            {
                FinishDue(result.User.GameData);
                result.ResurrectionPrices = _data.ResurrectionPrices;
            });

            UserCommand<BuyCmd.Input, BuyCmd.Output>("Buy", Buy);
            UserCommand<CancelBuyCmd.Input, CancelBuyCmd.Output>("CancelBuy", CancelBuy);
            UserCommand<RepairBuildingCmd.Input, RepairBuildingCmd.Output>("RepairBuilding", RepairBuilding);
            UserCommand<Void, BuyConstructionWorkerCmd.Output>("BuyConstructionWorker", (user, input) =>
            {
                var price = _data.Static.ConstructionData.GetWorkerNextPrice(user.ConstructionData.ConstructionWorkersCount);
                Pay(user, price);
                user.ConstructionData.ConstructionWorkersCount++;
                return new BuyConstructionWorkerCmd.Output { Price = price };
            });
            UserCommand<BuyBoostCmd.Input, BuyBoostCmd.Output>("BuyBoost", BuyBoost);
            UserCommand<ResurrectionCmd.Input, ResurrectionCmd.Output>("BuyResurrection", (user, input) =>
                Resurrect(user, input, user.TroopsData.TroopsLosses, true));
            UserCommand<ResurrectionCmd.Input, ResurrectionCmd.Output>("BuyFreeResurrection", (user, input) =>
                Resurrect(user, input, user.TroopsData.FreeTroopsLosses, false));
            UserCommand<ImproveSkillCmd.Input, ImproveSkillCmd.Output>("ImproveSkill", ImproveSkill);
            UserCommand<DiscardPointsCmd.Input, DiscardPointsCmd.Output>("DiscardPoints", DiscardPoints);
            UserCommand<StartResourceConversionJobCmd.Input, StartResourceConversionJobCmd.Output>("StartConversionJob", StartConversionJob);
        }

        /// <summary>
        /// A request's resource clicks: what the client took from a building's own store goes to the
        /// user, once a click (ids only grow).
        /// </summary>
        private void CollectClicked(UserGameData user, List<ClickedBuildingInfo> clicks)
        {
            var sector = user.Sector;
            foreach (var click in clicks.Where(c => c.ClickId > sector.LastResourceBuildingClickId))
            {
                var building = sector.SectorScene.SceneObjects.Find(o => o.Id == click.BuildingId);
                if (building == null || building.BuildingInfo == null)
                    continue;
                var store = building.BuildingInfo.LocalStorage ?? (building.BuildingInfo.LocalStorage = new Resources());
                store.Substract(click.CollectedResources);
                user.Account.Resources.Add(click.CollectedResources);
                building.BuildingInfo.LastTimeCollected = Now();
                sector.LastResourceBuildingClickId = click.ClickId.Value;
            }
        }

        /// <summary>
        /// To the millisecond, as the wire carries times, so that the copy holds what the client
        /// was told.
        /// </summary>
        private static DateTime Now()
        {
            var now = DateTime.UtcNow;
            return new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
        }

        private SceneObjectType ObjectType(int typeId)
        {
            var type = _data.Static.SceneObjectTypes.Find(t => t.Id == typeId);
            if (type == null)
                throw new ServerFault(ErrorCode.Generic_ObjectTypeNotFound, "No object type " + typeId);
            return type;
        }

        private void FinishDue(UserGameData user)
        {
            var now = Now();
            foreach (var so in user.Sector.SectorScene.SceneObjects.Concat(user.TechnologyCenter.ReasearchedTechnologies))
                FinishIfDue(so, now);
            if (user.SkillData != null && user.SkillData.Skills != null)
                foreach (var skill in user.SkillData.Skills)
                    FinishIfDue(skill.ConstructionInfo, now);
            if (user.DragonData != null && user.DragonData.Abilities != null)
                foreach (var ability in user.DragonData.Abilities)
                    FinishIfDue(ability.ConstructionInfo, now);

            foreach (var order in user.TroopsData.TroopsFactory.Orders.Where(o => o.ConstructionInfo.ConstructionFinishTime <= now).ToList())
            {
                var unitSeconds = UnitSeconds(order);
                var finish = order.ConstructionInfo.ConstructionFinishTime.Value;
                long built = 0;
                for (; built < order.PendingCount && finish <= now; finish = finish.AddSeconds(unitSeconds))
                    built++;
                order.ConstructionInfo.ConstructionStartTime = finish.AddSeconds(-unitSeconds);
                order.ConstructionInfo.ConstructionFinishTime = finish;
                Trained(user, order, built, order.ConstructionInfo.ConstructionStartTime.Value);
            }

            var conversion = user.ResourcesConversionData;
            if (conversion != null && conversion.CurrentJob != null && conversion.CurrentJob.ConversionFinishTime <= now)
            {
                user.Account.Resources.Add(conversion.CurrentJob.OutResources);
                conversion.CurrentJob = null;
            }
            ArriveHome(user);
        }

        /// <summary>
        /// Units of an order trained join the troops; a finished order leaves the queue, and its
        /// group's next order starts at the time given.
        /// </summary>
        private void Trained(UserGameData user, TroopsOrder order, long count, DateTime next)
        {
            var troops = user.TroopsData.Troops.CountByType;
            troops[order.TypeId] = (troops.TryGetValue(order.TypeId, out var had) ? had : 0) + count;
            order.PendingCount -= count;
            if (order.PendingCount > 0)
                return;
            user.TroopsData.TroopsFactory.Orders.Remove(order);
            var following = GroupOrders(user, ObjectType(order.TypeId).TroopsInfo.GroupId).FirstOrDefault();
            if (following != null)
            {
                following.ConstructionInfo.ConstructionStartTime = next;
                following.ConstructionInfo.ConstructionFinishTime = next.AddSeconds(UnitSeconds(following));
            }
        }

        private List<TroopsOrder> GroupOrders(UserGameData user, TroopsGroupId group)
        {
            return user.TroopsData.TroopsFactory.Orders.Where(o => ObjectType(o.TypeId).TroopsInfo.GroupId == group).ToList();
        }

        private double UnitSeconds(TroopsOrder order)
        {
            return ObjectType(order.TypeId).SaleableInfo.GetLevelInfo(1).ConstructionSeconds;
        }

        /// <summary>
        /// A construction whose finish time has passed is finished: a repair mends the building, any
        /// other raises the level.
        /// </summary>
        private static void FinishIfDue(SceneObject so, DateTime now)
        {
            FinishIfDue(so.ConstructionInfo, now, so.BuildingInfo);
        }

        private static void FinishIfDue(ConstructionObjInfo info, DateTime now, BuildingObjInfo building = null)
        {
            if (info == null || info.ConstructionFinishTime == null || info.ConstructionFinishTime > now)
                return;
            if (building != null && building.Broken && info.Level > 0)
                building.Broken = false;
            else
                info.Level++;
            info.ConstructionStartTime = null;
            info.ConstructionFinishTime = null;
        }

        private SceneObject Building(UserGameData user, long id)
        {
            var so = user.Sector.SectorScene.SceneObjects.Find(o => o.Id == id);
            if (so == null)
                throw new ServerFault(ErrorCode.Generic_ObjectNotFound, "No object " + id);
            return so;
        }

        private static long NextId(IEnumerable<long> ids)
        {
            return Math.Max(0, ids.DefaultIfEmpty(0).Max()) + 1;
        }

        /// <summary>
        /// A building (new in a slot, or the next level of one the user holds), a technology's next
        /// level, or a troop order: the level's price from the static data, its construction time
        /// from now.
        /// </summary>
        private BuyCmd.Output Buy(UserGameData user, BuyCmd.Input input)
        {
            var request = input.SceneObject;
            var type = ObjectType(request.TypeId);
            var now = Now();

            if (request.TroopsInfo != null)
                return BuyTroops(user, type, request.TroopsInfo.Count, now);

            SceneObject so;
            if (request.TechnologyInfo != null)
            {
                var technologies = user.TechnologyCenter.ReasearchedTechnologies;
                so = technologies.Find(t => t.TypeId == type.Id);
                if (so == null)
                {
                    so = request;
                    so.Id = NextId(technologies.Select(t => t.Id));
                    so.ConstructionInfo = new ConstructionObjInfo();
                    technologies.Add(so);
                }
            }
            else if (request.Id < 0)
            {
                var objects = user.Sector.SectorScene.SceneObjects;
                if (request.GraphicsInfo == null || objects.Any(o => o.GraphicsInfo != null && o.GraphicsInfo.SlotId == request.GraphicsInfo.SlotId))
                    throw new ServerFault(ErrorCode.Sector_OnlyOneBuildingCanBePlacedOnSlot, "The slot is taken");
                so = request;
                so.Id = NextId(objects.Select(o => o.Id));
                so.ConstructionInfo = new ConstructionObjInfo();
                objects.Add(so);
            }
            else
            {
                so = Building(user, request.Id);
            }

            if (so.ConstructionInfo.ConstructionFinishTime != null)
                throw new ServerFault(ErrorCode.Shop_ObjectOfSameGroupInProgress, "Already under construction");
            var level = type.SaleableInfo == null ? null : type.SaleableInfo.GetLevelInfo(so.ConstructionInfo.Level + 1);
            if (level == null)
                throw new ServerFault(ErrorCode.Shop_MaximumLevelReached, "No next level");

            var price = level.Price.Clone();
            Pay(user, price);
            so.ConstructionInfo.ConstructionStartTime = now;
            so.ConstructionInfo.ConstructionFinishTime = now.AddSeconds(level.ConstructionSeconds);
            return new BuyCmd.Output
            {
                Id = so.Id,
                Price = price,
                ConstructionBlockPrice = level.ConstructionBlockPrice,
                Time = so.ConstructionInfo.ConstructionStartTime,
                FinishTime = so.ConstructionInfo.ConstructionFinishTime
            };
        }

        /// <summary>
        /// An order joins its group's queue; the first of a group starts now, one unit at a time.
        /// </summary>
        private BuyCmd.Output BuyTroops(UserGameData user, SceneObjectType type, long count, DateTime now)
        {
            var level = type.SaleableInfo.GetLevelInfo(1);
            var price = Resources.Scale(level.Price, count);
            Pay(user, price);

            var orders = user.TroopsData.TroopsFactory.Orders;
            var order = new TroopsOrder(NextId(orders.Select(o => o.Id)), type.Id, count);
            bool first = !orders.Any(o => ObjectType(o.TypeId).TroopsInfo.GroupId == type.TroopsInfo.GroupId);
            if (first)
            {
                order.ConstructionInfo.ConstructionStartTime = now;
                order.ConstructionInfo.ConstructionFinishTime = now.AddSeconds(level.ConstructionSeconds);
            }
            orders.Add(order);
            return new BuyCmd.Output { Id = order.Id, Price = price, FinishTime = order.ConstructionInfo.ConstructionFinishTime };
        }

        /// <summary>
        /// Stops a construction and gives back the price of the level it was building; a building
        /// that was new leaves the sector.
        /// </summary>
        private CancelBuyCmd.Output CancelBuy(UserGameData user, CancelBuyCmd.Input input)
        {
            var type = ObjectType(input.TypeId);
            SceneObject so;
            if (type.TechnologyInfo != null)
            {
                so = user.TechnologyCenter.ReasearchedTechnologies.Find(t => t.Id == input.ObjectId);
            }
            else
            {
                so = Building(user, input.ObjectId);
            }

            if (so == null || so.ConstructionInfo.ConstructionFinishTime == null)
                throw new ServerFault(ErrorCode.Cancel_ObjectNotFoundOrNotConstructing, "Not constructing");

            so.ConstructionInfo.ConstructionStartTime = null;
            so.ConstructionInfo.ConstructionFinishTime = null;
            var level = type.SaleableInfo.GetLevelInfo(so.ConstructionInfo.Level + 1);
            if (so.ConstructionInfo.Level == 0)
            {
                user.Sector.SectorScene.SceneObjects.Remove(so);
                user.TechnologyCenter.ReasearchedTechnologies.Remove(so);
            }
            var compensation = level.Price.Clone();
            user.Account.Resources.Add(compensation);
            return new CancelBuyCmd.Output { Compensation = compensation, ConstructionBlocks = level.ConstructionBlockPrice };
        }

        private RepairBuildingCmd.Output RepairBuilding(UserGameData user, RepairBuildingCmd.Input input)
        {
            var so = Building(user, input.BuildingId);
            var type = ObjectType(so.TypeId);
            if (!type.BuildingInfo.CanBeBroken || !so.BuildingInfo.Broken || so.ConstructionInfo.ConstructionFinishTime != null)
                throw new ServerFault(ErrorCode.Sector_BuildingIsNotBroken, "Building is not broken");

            var now = Now();
            so.ConstructionInfo.ConstructionStartTime = now;
            so.ConstructionInfo.ConstructionFinishTime = now.AddSeconds(type.BuildingInfo.GetLevelInfo(so.ConstructionInfo.Level).RepairSeconds ?? 0);
            return new RepairBuildingCmd.Output
            {
                ConstructionStartTime = now,
                ConstructionFinishTime = so.ConstructionInfo.ConstructionFinishTime.Value
            };
        }

        /// <summary>
        /// A building's, technology's, skill's or dragon ability's construction, a troops order or
        /// a troops group's whole queue: an owned item moves it earlier by its seconds, the price
        /// the client offers (when the user can pay it) finishes it now.
        /// </summary>
        private BuyBoostCmd.Output BuyBoost(UserGameData user, BuyBoostCmd.Input input)
        {
            if (input.ObjectId == null)
                throw new ServerFault(ErrorCode.Boost_ObjectIdNotSet, "No object to boost");

            long id = input.ObjectId.Value;
            List<TroopsOrder> orders = null;
            ConstructionObjInfo info;
            switch (input.TypeId)
            {
                case BoostTypeId.InstantBuilding:
                    info = Building(user, id).ConstructionInfo;
                    break;
                case BoostTypeId.InstantTechnology:
                    info = user.TechnologyCenter.ReasearchedTechnologies.Find(t => t.TypeId == id)?.ConstructionInfo;
                    break;
                case BoostTypeId.InstantSkill:
                    info = user.SkillData.Skills.Find(s => s.TypeId == id)?.ConstructionInfo;
                    break;
                case BoostTypeId.InstantDragonAbility:
                    info = Dragon(user).Abilities.Find(a => a.TypeId == id)?.ConstructionInfo;
                    break;
                case BoostTypeId.InstantTroopsOrder:
                case BoostTypeId.InstantTroopsQueue:
                    orders = input.TypeId == BoostTypeId.InstantTroopsQueue
                        ? GroupOrders(user, (TroopsGroupId)id)
                        : user.TroopsData.TroopsFactory.Orders.Where(o => o.Id == id).ToList();
                    info = orders.Count == 0 ? null : orders[0].ConstructionInfo;
                    break;
                default:
                    throw new ServerFault(ErrorCode.Boost_BoostNotFound, "No boost " + input.TypeId + " here");
            }
            if (info == null || info.ConstructionFinishTime == null)
                throw new ServerFault(ErrorCode.Boost_ObjectNotFoundOrNotConstructing, "Not constructing");

            var now = Now();
            var price = new Resources();
            // The item's seconds; none (a price) finishes now
            double? seconds = null;
            if (input.BlackMarketItemId != null)
            {
                var item = _data.Static.BlackMarketData.GetType(input.BlackMarketItemId.Value);
                if (item == null || item.BoostData == null)
                    throw new ServerFault(ErrorCode.Boost_BoostNotFound, "No boost item " + input.BlackMarketItemId);
                SpendItem(user, (BlackMarketItemId)item.Id, false);
                seconds = item.BoostData.TimeSeconds;
            }
            else
            {
                price = input.Price ?? price;
                Pay(user, price);
            }

            if (orders != null)
            {
                // The queue's orders in turn, while the item's seconds outlast each
                foreach (var order in orders)
                {
                    seconds = BoostOrder(user, order, seconds, now);
                    if (seconds == 0)
                        break;
                }
            }
            else if (seconds != null && info.ConstructionFinishTime.Value.AddSeconds(-seconds.Value) > now)
            {
                info.ConstructionStartTime = info.ConstructionStartTime.Value.AddSeconds(-seconds.Value);
                info.ConstructionFinishTime = info.ConstructionFinishTime.Value.AddSeconds(-seconds.Value);
            }
            else
            {
                info.ConstructionFinishTime = now;
            }
            return new BuyBoostCmd.Output { Price = price };
        }

        /// <summary>
        /// A troops order's boost, as the program's normalization spends it: a price trains all its
        /// units now; an item's seconds finish the current unit and each whole unit after it that
        /// they outlast, and the rest moves the next unit earlier. Gives the seconds left once the
        /// order is done (none for a price), 0 while it still trains.
        /// </summary>
        private double? BoostOrder(UserGameData user, TroopsOrder order, double? seconds, DateTime now)
        {
            var info = order.ConstructionInfo;
            long built = order.PendingCount;
            if (seconds != null)
            {
                var unit = UnitSeconds(order);
                var left = seconds.Value - (info.ConstructionFinishTime.Value - now).TotalSeconds;
                if (left < 0)
                {
                    info.ConstructionStartTime = info.ConstructionStartTime.Value.AddSeconds(-seconds.Value);
                    info.ConstructionFinishTime = info.ConstructionFinishTime.Value.AddSeconds(-seconds.Value);
                    return 0;
                }
                for (built = 1; left > unit && built < order.PendingCount; built++)
                    left -= unit;
                seconds = left;
                if (built < order.PendingCount)
                {
                    info.ConstructionStartTime = now.AddSeconds(-left);
                    info.ConstructionFinishTime = now.AddSeconds(unit - left);
                    seconds = 0;
                }
            }
            Trained(user, order, built, now);
            return seconds;
        }

        /// <summary>
        /// Lost troops come back from the newest losses first; the paid way costs the price each
        /// type has in the sign-in's resurrection prices.
        /// </summary>
        private ResurrectionCmd.Output Resurrect(UserGameData user, ResurrectionCmd.Input input, List<TroopsLosses> losses, bool paid)
        {
            var price = new Resources();
            foreach (var pair in input.Troops.CountByType)
            {
                long held = losses == null ? 0 : losses.Sum(l => l.Losses.CountByType.TryGetValue(pair.Key, out var n) ? n : 0);
                if (pair.Value <= 0 || held < pair.Value)
                    throw new ServerFault(ErrorCode.Resurrection_WrongTroopsPassed, "Not so many losses of " + pair.Key);
                if (paid)
                    price.GoldMoney += _data.ResurrectionPrices[(TroopsTypeId)pair.Key] * pair.Value;
            }
            price.GoldMoney = Math.Round(price.GoldMoney);
            Pay(user, price);

            var troops = user.TroopsData.Troops.CountByType;
            foreach (var pair in input.Troops.CountByType)
            {
                long left = pair.Value;
                for (int i = losses.Count - 1; i >= 0 && left > 0; i--)
                {
                    var counts = losses[i].Losses.CountByType;
                    if (!counts.TryGetValue(pair.Key, out var count))
                        continue;
                    long taken = Math.Min(count, left);
                    if (taken == count)
                        counts.Remove(pair.Key);
                    else
                        counts[pair.Key] = count - taken;
                    left -= taken;
                }
                troops[pair.Key] = (troops.TryGetValue(pair.Key, out var had) ? had : 0) + pair.Value;
            }
            return new ResurrectionCmd.Output { Price = price, Troops = input.Troops, TroopsLosses = losses };
        }

        private ImproveSkillCmd.Output ImproveSkill(UserGameData user, ImproveSkillCmd.Input input)
        {
            var data = user.SkillData;
            var now = Now();
            if (data.SkillPoints <= 0)
                throw new ServerFault(ErrorCode.Skill_NotEnoughSkillPoints, "No skill points");
            if (data.Skills.Any(s => s.ConstructionInfo.ConstructionStartTime != null))
                throw new ServerFault(ErrorCode.Skill_SkillImprovementInProgress, "A skill is being improved");

            var type = _data.Static.SkillData.GetSkillType(input.SkillTypeId);
            if (type == null)
                throw new ServerFault(ErrorCode.Generic_InvalidObjectType, "No skill " + input.SkillTypeId);
            var skill = data.Skills.Find(s => s.TypeId == input.SkillTypeId);
            if (skill == null)
            {
                skill = new Skill { TypeId = input.SkillTypeId, ConstructionInfo = new ConstructionObjInfo() };
                data.Skills.Add(skill);
            }
            var level = type.GetLevelInfo(skill.ConstructionInfo.Level + 1);
            if (level == null)
                throw new ServerFault(ErrorCode.Skill_MaximumLevelReached, "Skill maximum level reached");

            data.SkillPoints--;
            skill.ConstructionInfo.ConstructionStartTime = now;
            skill.ConstructionInfo.ConstructionFinishTime = now.AddSeconds(level.ImprovementSeconds);
            return new ImproveSkillCmd.Output { Skill = skill };
        }

        /// <summary>
        /// Levels taken back from skills become free points again, for the price of this attempt.
        /// </summary>
        private DiscardPointsCmd.Output DiscardPoints(UserGameData user, DiscardPointsCmd.Input input)
        {
            var data = user.SkillData;
            if (input.PointsBySkillTypeId == null || input.PointsBySkillTypeId.Count == 0)
                throw new ServerFault(ErrorCode.Skill_WrongPointsAmountToDiscard, "Nothing to discard");
            foreach (var pair in input.PointsBySkillTypeId)
            {
                var skill = data.Skills.Find(s => s.TypeId == pair.Key);
                if (skill == null)
                    throw new ServerFault(ErrorCode.Skill_SkillNotFound, "No skill " + pair.Key);
                if (skill.ConstructionInfo.ConstructionStartTime != null)
                    throw new ServerFault(ErrorCode.Skill_CouldNotDiscardPointsFromImprovingSkill, "The skill is being improved");
                if (pair.Value <= 0 || skill.ConstructionInfo.Level < pair.Value)
                    throw new ServerFault(ErrorCode.Skill_WrongPointsAmountToDiscard, "Wrong points amount");
            }

            var prices = _data.Static.SkillData.PointsDiscardPriceByAttempt;
            var price = prices[Math.Min(data.PointDiscardsCount, prices.Length - 1)].Clone();
            Pay(user, price);
            foreach (var pair in input.PointsBySkillTypeId)
            {
                data.Skills.Find(s => s.TypeId == pair.Key).ConstructionInfo.Level -= pair.Value;
                data.SkillPoints += pair.Value;
            }
            data.PointDiscardsCount++;
            return new DiscardPointsCmd.Output { Price = price };
        }

        /// <summary>
        /// An instant job (no duration) pays its output at once, scaled; a timed one runs alone and
        /// pays at its finish time.
        /// </summary>
        private StartResourceConversionJobCmd.Output StartConversionJob(UserGameData user, StartResourceConversionJobCmd.Input input)
        {
            var type = _data.Static.ResourcesConversionData.GetType(input.TypeId);
            if (type == null)
                throw new ServerFault(ErrorCode.ResourcesConversion_TypeNotFound, "No conversion " + input.TypeId);
            var data = user.ResourcesConversionData;
            var now = Now();
            bool instant = type.DurationHours == null || type.DurationHours == 0.0;
            if (!instant && data.CurrentJob != null)
                throw new ServerFault(ErrorCode.ResourcesConversion_JobAlreadyInProgress, "A job is running");
            if (instant && input.ScaleFactor < 1)
                throw new ServerFault(ErrorCode.ResourcesConversion_InvalidScaleFactor, "Invalid scale factor");

            int scale = instant ? input.ScaleFactor : 1;
            var job = new ResourcesConversionJob
            {
                TypeId = type.Id,
                InResources = Resources.Scale(type.InResources, scale),
                OutResources = Resources.Scale(type.OutResources, scale)
            };
            Pay(user, job.InResources);
            if (instant)
            {
                user.Account.Resources.Add(job.OutResources);
                return new StartResourceConversionJobCmd.Output { Price = job.InResources };
            }

            job.Id = ++data.NextJobId;
            job.ConversionStartTime = now;
            job.ConversionFinishTime = now.AddHours(type.DurationHours.Value);
            data.CurrentJob = job;
            return new StartResourceConversionJobCmd.Output { Job = job, Price = job.InResources };
        }
    }
}
