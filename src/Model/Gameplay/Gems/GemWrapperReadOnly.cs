using Assets.Model.Common.Events;
using Assets.Model.Gameplay.Gems.Data;
using Assets.Model.Gameplay.Users;
using System.Collections.Generic;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Users.Data;

namespace Assets.Model.Gameplay.Gems
{
    /// <summary>
    /// Read access to the user's gem data. Gems, ActiveGems, Get and GetActive read GemData
    /// directly, so check HasData first.
    /// </summary>
    public class GemWrapperReadOnly
    {
        public const int GemsCountToUpgrade = 2;
        public const int ActiveGemsCountLimit = 3;

        protected UserGameData GameData;
        
        public UserEvent OnChanged = new UserEvent("GemWrapper.OnChanged");
        public UserEvent<SceneObject> OnStateChanged = new UserEvent<SceneObject>("GemWrapper.OnStateChanged");

        protected GemWrapperReadOnly(User user)
        {
            GameData = user.GameData.MustBeUpdatable();
        }

        public bool HasData => GameData.GemData != null;
        
        public List<SceneObject> Gems => GameData.GemData.Gems;
        public List<SceneObject> ActiveGems => GameData.GemData.ActiveGems;
        
        /// <summary>
        /// Searches the inventory only; use GetActive for slotted gems. Returns null when the id is
        /// absent.
        /// </summary>
        public SceneObject Get(long id)
        {
            return GameData.GemData.Gems.Find(so => so.Id == id);
        }

        public SceneObject GetActive(long id)
        {
            return GameData.GemData.ActiveGems.Find(so => so.Id == id);
        }
        
        public int? ActiveGemsCount
        {
            get
            {
                // Reports 0 instead of null when there is no data or gems are disabled.
                if (HasData == false || AppModel.Settings.Features.Unit.GemsEnabled == false)
                    return 0;
                return GameData.GemData.ActiveGemsCount;
            }
        }
    }
}
