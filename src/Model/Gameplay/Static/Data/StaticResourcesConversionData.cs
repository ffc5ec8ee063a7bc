/*
 * Holds conversion job types from JSON. GetType uses List.Find, giving default when no id matches.
 * GetJobsWithTime keeps only jobs whose DurationHours is set and above zero.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticResourcesConversionData
	{
		public const int GoldMoneyJobTypeId = 100;

		[Json("t")]
		public List<ResourcesConversionJobType> ConversionJobTypes;

		public ResourcesConversionJobType GetType(int id)
		{
			return ConversionJobTypes.Find(t => t.Id == id);
		}

		public List<ResourcesConversionJobType> GetJobsWithTime()
		{
			return ConversionJobTypes.Where(jobType => jobType.DurationHours != null && jobType.DurationHours.Value > 0).ToList();
		}
	}
}
