// A stand-in for the game's server: a member's contribution to a tower of its alliance.
using System;
using System.Linq;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Locations.Towers;

namespace GameServerStub
{
    /// <summary>
    /// A tower's own data (level, reserves, the contributions' history) is kept from its note when
    /// it is first asked for; the location queries answer with it (GameMethods.Map.cs).
    /// </summary>
    public sealed partial class GameMethods
    {
        private readonly System.Collections.Generic.Dictionary<long, LocationTowerData> _towers =
            new System.Collections.Generic.Dictionary<long, LocationTowerData>();

        /// <summary>
        /// A tower as the stand-in holds it now (null for an unknown id).
        /// </summary>
        public LocationTowerData HeldTower(long towerId)
        {
            lock (_lock)
            {
                var note = Places.LocationNotes.FirstOrDefault(n => n.Id == towerId && n.IsTower);
                return note == null ? null : TowerOf(note);
            }
        }

        partial void RegisterTowers()
        {
            // The client keeps what it sent when the reply accepts it all, and makes the same change
            // to its copy of the tower: gold buys the whole level at its price (or, short of it,
            // nothing), resources go to the reserves, which pay for the level once they hold its
            // price (past the last level the rest goes back to the user).
            UserCommand<Assets.Model.Gameplay.Locations.Towers.Commands.ContributeResourcesCmd.Input, Resources>(
                "ContributeResources", (user, input) =>
            {
                var note = Places.LocationNotes.FirstOrDefault(n => n.Id == input.TowerId && n.IsTower);
                if (note == null)
                    throw new ServerFault(ErrorCode.Generic_ObjectNotFound, "No tower " + input.TowerId);
                if (note.OccupantAllianceId == null || note.OccupantAllianceId != user.AllianceData.AllianceId)
                    throw new ServerFault(ErrorCode.Location_UserIsNotInAlliance, "The tower is not the user's alliance's");
                var statics = _data.Static.TowerData;
                var tower = TowerOf(note);
                if (tower.Level > statics.UpgradePrice.Length)
                    throw new ServerFault(ErrorCode.Location_MaximumTowerLevelReached, "The tower is on its last level");

                var sent = input.Resources;
                var levelPrice = statics.UpgradePrice[tower.Level - 1];
                var spent = sent.Clone();
                if (sent.GoldMoney > 0)
                {
                    double price = Math.Max(5000, levelPrice.GoldMoney
                        - tower.Resources.Capacity() / (levelPrice.Capacity() - levelPrice.GoldMoney) * levelPrice.GoldMoney);
                    if (sent.GoldMoney < price)
                        return sent;
                    spent = Resources.FromGoldMoney(price);
                    Pay(user, spent);
                    tower.Resources = new Resources();
                    tower.Level++;
                }
                else
                {
                    Pay(user, sent);
                    user.AllianceData.TowerUpdatesToday++;
                    tower.Resources.Add(sent);
                    var price = Resources.FromTUM(levelPrice.Titanite, levelPrice.Uranium, levelPrice.Money);
                    if (tower.Resources.CanSubstract(price))
                    {
                        tower.Level++;
                        tower.Resources.Substract(price);
                        if (tower.Level == statics.MaximumTowerLevel && tower.Resources.GetAny() > 0)
                        {
                            spent.Substract(tower.Resources);
                            user.Account.Resources.Add(tower.Resources);
                            tower.Resources = new Resources();
                        }
                    }
                }
                tower.AddResourcesHistory(new ResourceTransfer { Date = DateTime.UtcNow, UserId = _user.Id, Resources = spent });
                note.TowerInfo.Level = tower.Level;
                note.Revision++;
                return sent;
            });
        }

        /// <summary>
        /// The tower's copy held here, made from its note when first asked for.
        /// </summary>
        private LocationTowerData TowerOf(Assets.Model.Gameplay.Locations.Notes.LocationNote note)
        {
            LocationTowerData tower;
            if (!_towers.TryGetValue(note.Id, out tower))
                _towers[note.Id] = tower = new LocationTowerData
                {
                    Level = note.TowerInfo.Level, ConsumptionStartTime = note.TowerInfo.ConsumptionStartTime, Resources = new Resources()
                };
            return tower;
        }
    }
}
