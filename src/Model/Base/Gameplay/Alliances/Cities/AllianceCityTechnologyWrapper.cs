/*
 * Adds write operations on top of the read-only alliance city technology view: storing the
 * history-processed date, appending effective-level history items, and marking technology upgrades
 * as started or finished. Each upgrade method looks up the technology by id, returns silently when
 * it is absent, edits its construction info in place, and then queues a change notification
 * through OnChanged.
 */
using Assets.Model.Gameplay.Users;
namespace Assets.Model.Base.Gameplay.Alliances.Cities
{
    using System;
    using System.Linq;

    using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
    using Assets.Model.Base.Gameplay.Users;
    using Assets.Model.Gameplay.Users.Data;

    public class AllianceCityTechnologyWrapper : AllianceCityTechnologyWrapperReadonly
    {
        #region Constructors and Destructors

        public AllianceCityTechnologyWrapper(User user, UserWrapper userWrapper)
            : base(user, userWrapper)
        {
        }

        #endregion

        #region Public Properties

        public new DateTime? LastHistoryProcessedDate
        {
            get
            {
                return base.LastHistoryProcessedDate;
            }

            set
            {
                // A null value or a user without an alliance leaves the stored date untouched, so
                // the date cannot be cleared through this setter.
                if (HasAlliance && value != null)
                {
                    UserAllianceData.LastHistoryProcessedDate = new DateTime?(value.Value);
                }
            }
        }

        #endregion

        #region Public Methods and Operators

        public void AddNewLevels(EffectiveTechnologyLevelHistoryItem item)
        {
            if (!this.HasAllianceCity)
            {
                return;
            }

            LocationCityData allianceCityData = this.AllianceCity.GameData.AllianceCityData;
            // The technology data and its history list are created on first use, so the first
            // added item starts a new list.
            CityTechnologyData technologyData = allianceCityData.TechnologyData ?? (allianceCityData.TechnologyData = new CityTechnologyData());
            var items = technologyData.EffectiveTechnologyLevelsHistory
                        ?? (technologyData.EffectiveTechnologyLevelsHistory = new System.Collections.Generic.List<EffectiveTechnologyLevelHistoryItem>());
            items.Add(item);
            // Effective technologies are recomputed from the whole history after every append.
            this.UpdateEffectiveTechnologies(items);
        }

        public void UpgradeFinished(int techId, int level)
        {
            AllianceCityTechnology current = this[techId];
            if (current == null)
            {
                return;
            }

            current.ConstructionObjInfo.Level = level;
            // Clearing both construction times marks the technology as no longer under
            // construction.
            current.ConstructionObjInfo.ConstructionStartTime = null;
            current.ConstructionObjInfo.ConstructionFinishTime = null;
            this.OnChanged.Enqueue();
        }

        public void UpgradeStarted(int techId, DateTime startTime, DateTime finishTime, int level)
        {
            AllianceCityTechnology current = this[techId];
            if (current == null)
            {
                return;
            }

            current.ConstructionObjInfo.ConstructionStartTime = new DateTime?(startTime);
            current.ConstructionObjInfo.ConstructionFinishTime = new DateTime?(finishTime);
            // The technology is added to the stored list only when no entry with the same TypeId
            // exists, so repeated starts do not create duplicates.
            if (this.AllianceCity.GameData.AllianceCityData.TechnologyData.Technologies.All(t => t.TypeId != techId))
            {
                this.AllianceCity.GameData.AllianceCityData.TechnologyData.Technologies.Add(current);
            }

            this.OnChanged.Enqueue();
        }

        #endregion
    }
}
