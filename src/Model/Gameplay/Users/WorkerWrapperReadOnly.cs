/*
 * Base for the worker wrappers. It allocates one WorkerInfo per slot, taking the slot count from
 * static construction data, or 1 when that data is absent. It also holds the construction data and
 * sector that WorkerWrapper.Update reads.
 */
using System.Reflection;
using Assets.Model.Common.Events;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Gameplay.SectorScene;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users.Data;

namespace Assets.Model.Gameplay.Users
{
    public abstract class WorkerWrapperReadOnly
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public readonly WorkerInfo[] Workers;
        protected readonly ConstructionData ConstructionData;
        protected readonly SectorWrapper Sector;

        public readonly UserEvent OnChanged = new UserEvent("Workers.OnChanged");

        /// <summary>
        /// Counts regular workers only; bought workers are not included, and MaxCount is the array
        /// length.
        /// </summary>
        public int AvailableCount { get { return ConstructionData.ConstructionWorkersCount; } }
        public int MaxCount { get { return Workers.Length; } }

        protected WorkerWrapperReadOnly(User user, SectorWrapper sector)
        {
            ConstructionData = user.GameData.ConstructionData.MustBeUpdatable();
            Sector = sector;

            var maxCount = StaticData.Current.ConstructionData == null
                ? 1
                : StaticData.Current.ConstructionData.GetWorkerMaxCount();

            Workers = new WorkerInfo[maxCount];
            for (var i = 0; i < maxCount; i++)
            {
                Workers[i] = new WorkerInfo();
            }
        }
    }
}
