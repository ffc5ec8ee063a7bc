/*
 * Maps trigger pack ids to one of fourteen pack type constants, and builds localization keys for a
 * pack's name and description from its id.
 */
using Assets.Model.Common.Localization;

namespace Assets.ViewModel.Base.Common.Misc
{
	public static class TriggerHelper
	{
		public const int Revenge = 1;
		public const int BattleFailure = 2;
		public const int GoldRunningLow = 3;
		public const int NegativeFoodProduction = 4;
		public const int ConstructionWorker = 5;
		public const int JoinedClan = 6;
		public const int Research = 7;
		public const int NoPurchasesBankVisit = 8;
		public const int VipLevelUp = 9;
		public const int Resurrection = 10;
		public const int UpgradeBuildings = 11;
		public const int ExtractorRig = 12;
		public const int BoostResearch = 13;
		public const int DistributingSkillTree = 14;

		public static int GetTriggerPackType(int triggerPackId)
		{
			if (triggerPackId > 1000)
				triggerPackId = triggerPackId / 10;

			// The tens part of the id, shifted so that 100–109 give type 1. Ids above 1000 are
			// first divided by ten, so 1253 maps like 125: 12 − 10 + 1 = 3, which is
			// GoldRunningLow. An id such as 95 gives 0, which is out of range, so the result is
			// −1.
			int type= (triggerPackId / 10) - 10 + 1;

			if (type < 1 || type > DistributingSkillTree)
				return -1;
		
			return type;
		}

		public static string GetTriggerPackName(int triggerPackId)
		{
			return Localizer.Instance.Localize(string.Format("triggerPack-name{0}", triggerPackId));
		}

		public static string GetTriggerPackDescription(int triggerPackId)
		{
			return Localizer.Instance.Localize(string.Format("triggerPack-description{0}", triggerPackId));
		}
	}
}
