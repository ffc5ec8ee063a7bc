/*
 * Completes a building's construction or repair at its finish time, after resources are advanced
 * to it. A breakable building with a level that is broken is repaired without a level change.
 * Otherwise the level rises through NEventConstruction, followed by notification, statistics,
 * experience, local-storage setup and quest completion. Both paths then update acceleration,
 * workers and buying, and queue the sector's building-finished event.
 */
using System;
using System.Linq;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Users;

using Assets.Model.Base.Gameplay.Quests.Completions;
namespace Assets.Model.Gameplay.Normalization
{
    public class NEventBuildingFinished : NEventConstruction
    {
        private readonly SceneObject _building;

        public NEventBuildingFinished(SceneObject building, DateTime finishTime) : base(building, finishTime)
        {
            _building = building;
        }

        protected override void PostProcess(UserEditContext user, DateTime fromTime)
        {
            if (_building.Type.BuildingInfo.CanBeBroken &&
                _building.Level > 0 && _building.BuildingInfo.Broken)
            {
                _building.ConstructionInfo.ConstructionStartTime = null;
                _building.ConstructionInfo.ConstructionFinishTime = null;
                _building.BuildingInfo.Broken = false;
                _building.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();
            }
            else
            {
                base.PostProcess(user, fromTime);
                // InstantFinish suppresses the completion notification once and is then cleared.
                if (_building.ConstructionInfo.InstantFinish) 
                    _building.ConstructionInfo.InstantFinish = false;
                else
                    user.Notifications.BuildingCompleted(_building);
                // Statistics and experience are skipped for types flagged NotApplyBonusForBuilding
                // and for types listed among the user's deleted buildings.
                var skipConditions = (_building.Type.BuildingInfo != null &&
                                      _building.Type.BuildingInfo.NotApplyBonusForBuilding) ||
                                     (user.Sector.BuildingsDeletedByUserTypeIds != null &&
                                         user.Sector.BuildingsDeletedByUserTypeIds.Contains(_building.TypeId));
                if (!skipConditions)
                {
                    user.Stats.ObjectFinished(_building);
                    user.Experience.AddPointsForObject(_building);

                }
                // If local storage is enabled, enable storage in created buildings
                if (AppModel.Settings.Features.LocalStorage.Enabled &&
                    _building.Type.BuildingInfo.GetLevelInfo(_building.Level).LocalStorageLimit != null &&
                    _building.BuildingInfo.LocalStorage == null)
                {
                    // Uses the level after the increment: a level that gains a local limit gets an
                    // empty storage, and an existing storage is kept.
                    _building.BuildingInfo.LocalStorage = new Common.Resources();
                }
                QuestCompletionByBuilding.TryComplete(user, _building.TypeId, _building.Level);
            }
            user.ConstructionData.UpdateAcceleration(user, Time);
            user.Workers.Update();
            user.Buying.Update(true, true);
            user.Sector.OnBuildingFinished.Enqueue(_building);
        }
    }
}
