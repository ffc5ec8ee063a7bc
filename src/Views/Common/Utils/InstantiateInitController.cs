using System.Collections.Generic;

namespace Assets.Views.Common.Utils
{
    /// <summary>
    /// Collects the objects that asked to be told when the object they belong to has been
    /// instantiated and initialised; AddChildWithInit tells them after its init callback.
    /// </summary>
    public static class InstantiateInitController
    {
        private static readonly List<IInstantiateInitable> Pending = new List<IInstantiateInitable>();

        public static void AddToInit(IInstantiateInitable item)
        {
            if (!Pending.Contains(item))
                Pending.Add(item);
        }

        /// <summary>
        /// Items added while this runs are told in the same pass.
        /// </summary>
        public static void InitPending()
        {
            for (var i = 0; i < Pending.Count; i++)
                Pending[i].InstantiateInit();
            Pending.Clear();
        }
    }
}
