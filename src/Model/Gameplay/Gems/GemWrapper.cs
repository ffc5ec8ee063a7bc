/*
 * Writable view over the user's gem data that adds setters and changes to the read-only wrapper.
 * Changes to the gem lists raise OnChanged.
 */
using Assets.Model.Gameplay.Gems.Data;
using Assets.Model.Gameplay.Users;
using System.Collections.Generic;
using Assets.Model.Gameplay.Common.SceneObjects;

namespace Assets.Model.Gameplay.Gems
{
    public class GemWrapper : GemWrapperReadOnly
    {
        public GemWrapper(User user) : base(user) { }

        /// <summary>
        /// Hides the base getter: this one returns the stored value without the gems-enabled check,
        /// and its setter writes into the data.
        /// </summary>
        public new int? ActiveGemsCount
        {
            get { return GameData.GemData.ActiveGemsCount; }
            set { GameData.GemData.ActiveGemsCount = value; }
        }

        public long IncrementNextObjectId()
        {
            // Postfix increment; e.g. with NextObjectId at 5 this returns 5 and stores 6.
            long nextId = GameData.GemData.NextObjectId++;
            return nextId;
        }

        public void UpdateGems(List<SceneObject> gems)
        {
            // Merges by Id into the stored list within UserEditContext.Current.
            UpdatableUtils.Update(UserEditContext.Current, ref GameData.GemData.Gems, gems, (t, o) => t.Id == o.Id);
            OnChanged.Enqueue();
        }

        public void Add(IEnumerable<SceneObject> gems)
        {
            InitializeIfNeeded();
            GameData.GemData.Gems.AddRange(gems);
            OnChanged.Enqueue();
        }

        public void InitializeIfNeeded()
        {
            // New data takes ActiveGemsCount from the InitialGemCount setting; ActiveGems stays
            // null.
            if (GameData.GemData == null)
                GameData.GemData = new UserGemData { ActiveGemsCount = AppModel.Settings.Features.Unit.InitialGemCount };
            if (GameData.GemData.Gems == null)
                GameData.GemData.Gems = new List<SceneObject>();
        }
    }
}
