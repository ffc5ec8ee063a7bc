/*
 * Holds one user's progress in a single bluelight event as JSON fields with short keys. Update
 * copies another snapshot into this one and queues this object on user.Bluelight.OnChanged when
 * any of the ten scalar fields differed. CalcHash folds every field into one int.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Common.Misc;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay;
using Json = Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Bluelight.Data
{
	public class BluelightState : IUpdatable<BluelightState>
	{
		[Json.JsonAttribute("i")]
		public long EventId;

		[Json.JsonAttribute("gi")]
		public int UserGroupId;

		[Json.JsonAttribute("si")]
		public int StepId;

		[Json.JsonAttribute("sp")]
		public double[] StepsPoints;

		[Json.JsonAttribute("d")]
		public int LastDepositId;

		[Json.JsonAttribute("pc")]
		public double Points;

		[Json.JsonAttribute("pr")]
		public double PointsRequired;

		[Json.JsonAttribute("st")]
		public DateTime BeginTime;

		[Json.JsonAttribute("et")]
		public DateTime EndTime;

		[Json.JsonAttribute("bs")]
		public BluelightStateId StateId;

		[Json.JsonAttribute("bi")]
		public BlackMarketItemId BonusId;

		[Json.JsonAttribute("ob")]
		public List<BlackMarketItemId> ObtainedBonusIds;

		public BluelightState()
		{
		}

		public void Update(UserEditContext user, BluelightState other)
		{
			// Using |= rather than || means every UpdatableUtils.Update call still runs after the
			// first change, so all fields are copied.
			bool changed = false;
			changed |= UpdatableUtils.Update(ref EventId, other.EventId);
			changed |= UpdatableUtils.Update(ref UserGroupId, other.UserGroupId);
			changed |= UpdatableUtils.Update(ref StepId, other.StepId);
			changed |= UpdatableUtils.Update(ref LastDepositId, other.LastDepositId);
			changed |= UpdatableUtils.Update(ref Points, other.Points);
			changed |= UpdatableUtils.Update(ref PointsRequired, other.PointsRequired);
			changed |= UpdatableUtils.Update(ref BeginTime, other.BeginTime);
			changed |= UpdatableUtils.Update(ref EndTime, other.EndTime);
			changed |= UpdatableUtils.Update(ref StateId, other.StateId);
			changed |= UpdatableUtils.Update(ref BonusId, other.BonusId);
			if (changed)
			{
				user.Bluelight.OnChanged.Enqueue(this);
			}
			// These two are assigned after the change check, so a difference only in them does not
			// enqueue OnChanged. The array and list are shared with other by reference, not
			// copied.
			StepsPoints = other.StepsPoints;
			ObtainedBonusIds = other.ObtainedBonusIds;
		}

		/// <summary>
		/// Each step computes hash * 397 ^ next, because * binds tighter than ^. For example,
		/// EventId 1 hashes to 1, and with UserGroupId 2 that gives 1 * 397 ^ 2 = 399. A null array
		/// or list contributes 0.
		/// </summary>
		public int CalcHash()
		{
			int hash = EventId.GetHashCode();
			hash = hash * 397 ^ UserGroupId;
			hash = hash * 397 ^ StepId;
			hash = hash * 397 ^ LastDepositId;
			hash = hash * 397 ^ Points.GetHashCode();
			hash = hash * 397 ^ PointsRequired.GetHashCode();
			hash = hash * 397 ^ BeginTime.GetHashCode();
			hash = hash * 397 ^ EndTime.GetHashCode();
			hash = hash * 397 ^ StateId.GetHashCode();
			hash = hash * 397 ^ BonusId.GetHashCode();
			hash = hash * 397 ^ (StepsPoints != null ? StepsPoints.GetHashCode() : 0);
			hash = hash * 397 ^ (ObtainedBonusIds != null ? ObtainedBonusIds.GetHashCode() : 0);
			return hash;
		}
	}
}
