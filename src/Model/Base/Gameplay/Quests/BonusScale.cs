/*
 * Holds a table that maps long points to lists of user prizes. Add and Clone wrap the generic
 * Scale base so they return BonusScale. ScaleBonuses builds a copy with new lists, replaces every
 * prize in the copy with its scaled result, and floors that result's resources.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common;

namespace Assets.Model.Base.Gameplay.Quests
{
	public class BonusScale : Scale<long, List<UserPrize>>
	{
		public BonusScale()
		{

		}

		/// <summary>
		/// Hides the base Add so chained calls keep the BonusScale type. The cast throws unless the
		/// base Add returns a BonusScale.
		/// </summary>
		public new BonusScale Add(long point, List<UserPrize> value)
		{
			return (BonusScale) base.Add(point, value);
		}

		public BonusScale Clone()
		{
			return Clone<BonusScale>();
		}

		// сделано через ручное копирование, для оптимизации, чтобы не использовать
		// Json.Clone. Используется в ScaleBonuses
		public BonusScale CloneBonusScale()
		{
			var rv = new BonusScale();
			foreach (var values in Items)
			{
				// A new list per point means replacing entries in the copy leaves this scale's
				// lists alone, but the UserPrize objects themselves are shared with the original.
				rv.Add(values.Key, new List<UserPrize>(values.Value));
			}
			return rv;
		}

		public BonusScale ScaleBonuses(double scaleCoef)
		{
			var clone = CloneBonusScale();
			if (clone.Items == null)
			{
				return null;
			}

			foreach (var bonusList in clone.Values)
			{
				for (var i = 0; i < bonusList.Count; i++)
				{
					// The scaled prize is written into the copied list, and its Resources are
					// floored only when present.
					bonusList[i] = bonusList[i].Scale(scaleCoef);

					// Округляем бонусы !!!
					var userPrice = bonusList[i];
					if (userPrice.Resources != null)
					{
						userPrice.Resources.Floor();
					}
				}
			}

			return clone;
		}
	}
}
