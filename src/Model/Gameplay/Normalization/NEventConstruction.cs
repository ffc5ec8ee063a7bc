/*
 * Finishes construction of any constructible object once resources reach the finish time: the
 * level rises by one, start and finish times are cleared, and the finished event is queued before
 * the level-changed event.
 */
using System;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Gameplay.Normalization
{
    public class NEventConstruction : NEvent
    {
        protected readonly INConstructible Obj;

        public NEventConstruction(INConstructible obj, DateTime finishTime) : base(finishTime)
        {
            Obj = obj;
        }
        protected override void PostProcess(UserEditContext cx, DateTime fromTime)
        {
            Obj.ConstructionInfo.Level++;
            Obj.ConstructionInfo.ConstructionStartTime = null;
            Obj.ConstructionInfo.ConstructionFinishTime = null;
            Obj.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();
            Obj.ConstructionInfo.Constructable.OnLevelChanged.Enqueue();
        }
    }
}
