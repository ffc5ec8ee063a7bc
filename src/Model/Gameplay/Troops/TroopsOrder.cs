using System;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Normalization;
using Assets.Model.Gameplay.Static;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Troops
{
    /// <summary> Приказ на создание (производство) войск </summary>
    public class TroopsOrder : INConstructible, IUpdatable<TroopsOrder>
    {
        /// <summary> Уникальный идентификатор(из БД) приказа на создание войск </summary>
        [Json("i")]
        public long Id;

        /// <summary> Информация о постройке приказа (уровень, стоимость, время до завершения...) </summary>
        [Json("c")]
        public ConstructionObjInfo ConstructionInfo;

        /// <summary> ИД типа создаваемых войск(информацию, тип войск можно получить из конфига) </summary>
        [Json("k")]
        public int TypeId;

        /// <summary> Количество войск, которых надо создать(указанного типа) </summary>
        [Json("t")]
        public long TotalCount;

        /// <summary> Количество войск, которые еще не созданы </summary>
        [Json("p")]
        public long PendingCount;

        /// <summary> Флаг, предписывающий продолжить выполнение данного приказа после перезагрузки приложения </summary>
        [Json("f")]
        public bool FinishAll;

        /// <summary> Остаток времени(миллисекунды) до окончания ускоренного производства (объясняется теперь по-другому)</summary>
        [Json("b")]
        public TimeSpan? BoostTime;

        /// <summary> Оставшееся время до нормализации производственного ресурса(объясняется теперь по-другому) </summary>
        [Json("n")]
        public DateTime? BoostNormalizationTime;

        /// <summary>
        /// A new order starts with nothing produced, so PendingCount equals TotalCount.
        /// </summary>
        public TroopsOrder(long id, int typeId, long count)
        {
            Id = id;
            TypeId = typeId;
            PendingCount = count;
            TotalCount = count;
            ConstructionInfo = new ConstructionObjInfo();
        }

        #region INConstructible
        ConstructionObjInfo INConstructible.ConstructionInfo
        {
            get { return ConstructionInfo; }
            set { ConstructionInfo = value; }
        }

        SceneObjectType INConstructible.Type { get { return StaticData.GetObjectType(TypeId); } }
        #endregion
        #region IUpdatable<TroopsOrder> methods
        /// <summary>
        /// The boost fields and ConstructionInfo are copied without raising the change event. Only
        /// changes to TotalCount, FinishAll or PendingCount queue this order.
        /// </summary>
        public void Update(UserEditContext user, TroopsOrder other)
        {
            BoostTime = other.BoostTime;
            BoostNormalizationTime = other.BoostNormalizationTime;
            UpdatableUtils.Update(user, ref ConstructionInfo, other.ConstructionInfo);
            var changed = false;
            // The |= operator, unlike ||, makes every Update run, so no field is skipped after the
            // first change.
            changed |= UpdatableUtils.Update(ref TotalCount, other.TotalCount);
            changed |= UpdatableUtils.Update(ref FinishAll, other.FinishAll);
            changed |= UpdatableUtils.Update(ref PendingCount, other.PendingCount);

            if (changed)
                user.Troops.Factory.OnTroopsOrderChanged.Enqueue(this);

        }
        #endregion
        /// <summary>
        /// Id, type, counts, the flag and construction info go into the hash, while the boost
        /// fields do not. Overflow wraps inside unchecked.
        /// </summary>
        public int CalcHash()
        {
            unchecked
            {
                var res = Id.GetHashCode();
                res = res * 397 ^ TypeId;
                res = res * 397 ^ TotalCount.GetHashCode();
                res = res * 397 ^ PendingCount.GetHashCode();
                res = res * 397 ^ FinishAll.GetHashCode();
                res = res * 397 ^ (ConstructionInfo != null ? ConstructionInfo.CalcHash() : 0);
                return res;
            }
        }
    }
}
