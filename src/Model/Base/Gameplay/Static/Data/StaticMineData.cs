/*
 * GetMineType returns the first mine type with a matching TypeId and throws
 * InvalidOperationException when none matches.
 */
using System.Linq;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticMineData
    {
        #region serialization

        [Json("t")]
        public MineType[] MineTypes;

        #endregion

        public MineType GetMineType(int typeId)
        {
            return MineTypes.First(m => m.TypeId == typeId);
        }
    }
}
