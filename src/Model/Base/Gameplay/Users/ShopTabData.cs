using System.Collections.Generic;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Users
{
    /// <summary>
    /// Which building groups a shop tab lists, less the building types it leaves out.
    /// </summary>
    public class ShopTabData
    {
        public ShopTab Tab;
        public List<int> Groups;
        public int[] ExcludeIds;
    }
}
