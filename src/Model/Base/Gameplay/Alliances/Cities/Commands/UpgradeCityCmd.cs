/*
 * Sends the "UpgradeCity" alliance command with no input. The reply is typed as alliance
 * resources.
 */
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Alliances.Cities.Commands
{
    public class UpgradeCityCmd : AllianceCmd<Void, AllianceResources>
    {
        public UpgradeCityCmd()
        {
            Init("UpgradeCity", null);
        }
    }
}
