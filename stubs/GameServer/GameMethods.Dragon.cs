// A stand-in for the game's server: the dragon's abilities activated (the dragon's other methods are in GameMethods.Shop.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Dragon;
using Assets.Model.Base.Gameplay.Dragon.Commands;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Troops = Assets.Model.Gameplay.Troops.Troops;
using Void = Assets.Model.Network.GameServer.Void;

namespace GameServerStub
{
    public sealed partial class GameMethods
    {
        /// <summary>
        /// What ActivateAbilitiesCmd's PreEdit does, on the stand-in's copy: today's count (from
        /// nought when the last activation began before today), the finish time, the price, the
        /// levels the selected abilities are activated at and their instant bonuses, which the reply
        /// carries. Instant abilities leave no lasting effect.
        /// </summary>
        partial void RegisterDragonAbilities()
        {
            UserCommand<Void, ActivateAbilitiesCmd.Output>("Dragon.ActivateAbilities", (user, input) =>
            {
                var dragon = Dragon(user);
                var settings = Features.Dragon;
                var now = Now();
                var length = TimeSpan.FromHours(settings.AbilityExpirationTimeInHours);
                if (dragon.ActivationFinishTime != null && dragon.ActivationFinishTime.Value - length < now.Date)
                    dragon.TodayActivationCount = 0;
                if (dragon.TodayActivationCount >= settings.MaxActivationPerDay)
                    throw new ServerFault(ErrorCode.DragonActication_ActivationPerDayLimitReached, "No more activations today");
                var selected = dragon.SelectedAbilitiesLevelById ?? new Dictionary<int, int>();
                var abilities = dragon.Abilities.Where(a => selected.ContainsKey(a.TypeId) && a.ConstructionInfo.Level > 0)
                    .Select(a => new { Ability = a, Type = _data.Static.DragonAbilitiesData.GetAbilityType(a.TypeId) }).ToList();
                var price = new DragonResources();
                foreach (var levelInfo in abilities.Select(a => a.Type.LevelInfos[a.Ability.ConstructionInfo.Level - 1]).Where(l => l.ActivationPrice != null))
                    price.Add(levelInfo.ActivationPrice);
                var own = dragon.Resources ?? (dragon.Resources = new DragonResources());
                if (!own.CanSubstract(price))
                    throw new ServerFault(ErrorCode.DragonActication_NotEnoughResources, "Not enough resources to activate dragon ability");
                own.Substract(price);
                dragon.ActivationFinishTime = now + length;
                dragon.TodayActivationCount++;

                var output = new ActivateAbilitiesCmd.Output { Effects = new List<EffectItem>(), Resources = new Resources(), Troops = new Troops() };
                foreach (var a in abilities)
                {
                    int level = a.Ability.ConstructionInfo.Level;
                    selected[a.Ability.TypeId] = level;
                    var bonus = a.Type.LevelInfos[level - 1].Bonus;
                    var effect = a.Type.EffectTypeId;
                    if (effect == AbilityEffectTypeId.TroopsInstantly && bonus.Troops != null)
                        output.Troops.AddTroops(bonus.Troops);
                    output.Resources.Add(new Resources(0.0, effect == AbilityEffectTypeId.MoneyInstantly ? bonus.EffectValue : 0.0,
                        effect == AbilityEffectTypeId.UraniumInstantly ? bonus.EffectValue : 0.0, effect == AbilityEffectTypeId.TitaniteInstantly ? bonus.EffectValue : 0.0));
                }
                user.Account.Resources.Add(output.Resources);
                user.TroopsData.Troops.AddTroops(output.Troops);
                return output;
            });
        }
    }
}
