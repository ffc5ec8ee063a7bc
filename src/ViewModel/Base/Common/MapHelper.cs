/*
 * Computes the straight-line distance between two map positions and formats it as a localized
 * string; the MapPos overloads wrap both positions in MapPosStruct and reuse the struct versions.
 */
#region Using Directives

using System;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Gameplay.Map;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Controls.MainScene.Map;
using JetBrains.Annotations;
using Object = System.Object;

#endregion

namespace Assets.ViewModel.Base.Common {
	public static class MapHelper {
		public static double GetDistance([NotNull] MapPos pos1, [NotNull] MapPos pos2) {
			return GetDistance(new MapPosStruct(pos1), new MapPosStruct(pos2));
		}

		public static double GetDistance(MapPosStruct pos1, MapPosStruct pos2) {
			double dx = pos2.X - pos1.X;
			double dy = pos2.Y - pos1.Y;
			return Math.Sqrt(dx*dx + dy*dy);
		}

		[NotNull]
		public static string GetDistanceString([NotNull] MapPos pos1, [NotNull] MapPos pos2) {
			return GetDistanceString(new MapPosStruct(pos1), new MapPosStruct(pos2));
		}

		[NotNull]
		public static string GetDistanceString(MapPosStruct pos1, MapPosStruct pos2) {
			var distance = GetDistance(pos1, pos2);

			// Below 100 the value is truncated to one decimal, e.g. 42.37 becomes 423 tenths and
			// then 42.3; from 100 to under 1000 it is floored, so 250.9 becomes 250.
			if (distance < 100) {
				distance = (long) (distance*10)/10d;
			} else if (distance < 1000) {
				distance = Math.Floor(distance);
			} else {
				// From 1000 up the whole part is divided by 1000 as a float and rounded to one
				// decimal under a different key, so 1234.5 gives 1.234 and then 1.2.
				distance = (long) distance/1000f;
				return Localizer.Instance.Localize("forms-globalMap-goHomeButton-1000kilometers", Math.Round(distance, 1));
			}

			return Localizer.Instance.Localize("forms-globalMap-goHomeButton-kilometers", distance);
		}
	}
}
