/*
 * Gives write access to a dragon's state on top of the read-only base class. Each setter and
 * mutator calls TryInitialize first, so the underlying UserDragonData is created on the first
 * write. Hits are taken from MonsterHitsList in order, and each successful TryMakeHit is counted
 * in HitsMade. PurgeHits hands that count out and resets it, UndoPurgeHits restores it, and
 * ApplyHits replays that many hits against the current data. The Update methods rescale pending
 * finish times when effect powers change, and UpdateSelectedAbilities swaps selected entries for
 * built abilities named by HidesByAbilityId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Gameplay.Normalization;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Gameplay.Users;

using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Effects;
namespace Assets.Model.Base.Gameplay.Dragon
{
	/// <summary>
	/// Reads go through the base class; the members declared with new here only add setters that
	/// write into DragonData.
	/// </summary>
	public class DragonWrapper : DragonWrapperReadOnly
	{
		public DragonWrapper (
			User user,
			EffectWrapper effect,
			ResourceWrapper resources,
			GlobalEventsWrapper globalEvents)
			: base (user, effect, resources, globalEvents)
		{
		}

		public new string Name {
			get { return base.Name; }
			set {
				TryInitialize ();
				DragonData.DragonName = value; 
			}
		}

		public new int RenameCount {
			get {
				return base.RenameCount;
			}
			set {
				TryInitialize ();
				DragonData.RenameCount = value;
			}
		}

		public new double Points {
			get {
				return base.Points;
			}
			set {
				TryInitialize ();
				DragonData.DragonPoints = value;
			}
		}

		public new int MonsterId {
			get {
				return base.MonsterId;
			}
			set {
				TryInitialize ();
				DragonData.MonsterId = value;
			}
		}

		public new int HitsCount {
			get {
				return base.HitsCount;
			}
			set {
				TryInitialize ();
				DragonData.HitsCount = value;
			}
		}

		public new int TodayFightsCount {
			get {
				return base.TodayFightsCount;
			}
			set {
				TryInitialize ();
				DragonData.TodayFightsCount = value;
			}
		}

		public new double MonsterMaxHealth {
			get {
				return base.MonsterMaxHealth;
			}
			set {
				TryInitialize ();
				DragonData.MonsterMaxHealth = value;
			}
		}

		public new DateTime? HitsRefreshTime {
			get {
				return base.HitsRefreshTime;
			}
			set {
				TryInitialize ();
				DragonData.HitsRefreshTime = value;
			}
		}

		public new DateTime? LastRefreshTime {
			get {
				return base.LastRefreshTime;
			}
			set {
				TryInitialize ();
				DragonData.LastRefreshTime = value;
			}
		}

		/// <summary>
		/// Only successful hits raise HitsMade, so a null result leaves the counter unchanged.
		/// </summary>
		public Hit TryMakeHit ()
		{
			var result = TryMakeHitImpl ();
			if (result != null)
				HitsMade++;
			return result;
		}

		/// <summary>
		/// Expects DragonData to exist, since it does not call TryInitialize. It returns null
		/// without changing anything when HitsCount is zero or less or every hit is used. Otherwise
		/// it marks the first unused hit, spends one HitsCount, adds the hit's points and raises
		/// the global event.
		/// </summary>
		Hit TryMakeHitImpl ()
		{
			if (DragonData.HitsCount <= 0)
				return null;

			var hit = DragonData.MonsterHitsList.FirstOrDefault (h => !h.Used);
			if (hit == null)
				return null;

			hit.Used = true;
			DragonData.HitsCount--;
			DragonData.DragonPoints += hit.Points;

			GlobalEventsWrapper.DragonMonsterHit (hit.Points);

			return hit;
		}

		/// <summary>
		/// Runs HitsMade hits without changing HitsMade. For example, HitsMade 3 with only two
		/// unused hits lands two hits, and the third attempt returns null.
		/// </summary>
		public void ApplyHits ()
		{
			for (var i = 0; i < HitsMade; i++)
				TryMakeHitImpl ();
		}

		public void SetHits (IEnumerable<Hit> hits)
		{
			TryInitialize ();
			// The sequence is copied into a new list, so later changes to the caller's collection
			// do not reach DragonData.
			DragonData.MonsterHitsList = new List<Hit> (hits);
		}

		public new int MaxActiveAbilitites {
			get {
				return base.MaxActiveAbilitites;
			}
			set {
				TryInitialize ();
				DragonData.MaxActiveAbilitites = value;
			}
		}

		public new Dictionary<int, int> SelectedAbilitiesLevelById {
			get { 
				// Unlike the setter, the getter returns null instead of creating the data.
				return HasData
                    ? DragonData.SelectedAbilitiesLevelById
                    : null; 
			}
			set { 
				TryInitialize ();
				DragonData.SelectedAbilitiesLevelById = value; 
			}
		}

		public new int TodayActivationCount {
			get {
				return base.TodayActivationCount;
			}
			set {
				TryInitialize ();
				DragonData.TodayActivationCount = value;
			}
		}

		public new DateTime? ActivationFinishTime {
			get {
				return base.ActivationFinishTime;
			}
			set {
				TryInitialize ();
				DragonData.ActivationFinishTime = value;
			}
		}

		public void AddAbility (Ability added)
		{
			TryInitialize ();
			DragonData.Abilities.Add (added);
		}

		public void RemoveAbility (Ability removed)
		{
			// Removal does not create the data, because an absent record has nothing to remove.
			if (!HasData) {
				Log.Error ("Can't remove Ability DragonData not created yet!");
				return;
			}
			// Every ability with the same TypeId is removed, not just the instance passed in.
			DragonData.Abilities.RemoveAll (a => a.TypeId == removed.TypeId);
		}

		#region Resource management

		public void AddResources (DragonResources resources)
		{
			TryInitialize ();
			DragonData.Resources.Add (resources);
		}

		public void SubstractResources (DragonResources resources)
		{
			TryInitialize ();
			DragonData.Resources.Substract (resources);
		}

		public void AddResources (AbilityImprovementPrice price)
		{
			TryInitialize ();

			// The Points setter also initializes, so the dragon points and dragon resources land
			// in DragonData, while Resources go to the shared ResourceWrapper.
			Points += price.DragonPoints;
			if (price.DragonResources != null)
				AddResources (price.DragonResources);

			if (price.Resources != null)
				ResourceWrapper.Add (price.Resources);
		}

		public void SubstractResources (AbilityImprovementPrice price)
		{
			TryInitialize ();

			Points -= price.DragonPoints;
			if (price.DragonResources != null)
				SubstractResources (price.DragonResources);

			if (price.Resources != null)
				ResourceWrapper.Substract (price.Resources);
		}

		/// <summary>
		/// A zero count gives null rather than 0; passing either value back to UndoPurgeHits
		/// restores the count correctly.
		/// </summary>
		public int? PurgeHits ()
		{
			if (HitsMade == 0)
				return null;

			var result = HitsMade;
			HitsMade = 0;
			return result;
		}

		public void UndoPurgeHits (int? hitsMade)
		{
			HitsMade += !hitsMade.HasValue ? 0 : hitsMade.Value;
		}

		#endregion

		/// <summary>
		/// Dragon data is created lazily on the first write, with starting hits, a copy of the first
		/// fight hits and monster health taken from settings.
		/// </summary>
		void TryInitialize ()
		{
			if (DragonData != null)
				return;

			// MonsterHitsList stays null when the settings template is null. Each template entry
			// is copied field by field, so changing a hit never touches the settings.
			DragonData = new UserDragonData {
				Resources = new DragonResources (),
				Abilities = new List<Ability> (),
				MaxActiveAbilitites = 1,
				HitsCount = AppModel.Settings.Features.Dragon.MaxHits,
				MonsterHitsList = AppModel.Settings.Features.Dragon.FirstFightHitListTemplate?.Select (h => new Hit { Damage = h.Damage, Points = h.Points }).ToList (),
				MonsterMaxHealth = AppModel.Settings.Features.Dragon.MonsterMaxHealth 
			};
		}

		/// <summary>
		/// Expects DragonData to exist. For example, a stored acceleration of 0 and a new one of 25
		/// gives a multiplier of 1.25, so 100 remaining minutes become 80. Abilities without both a
		/// start and a finish time are skipped.
		/// </summary>
		public void UpdateAbilitiesAcceleration (DateTime time)
		{
			if (!AppModel.Settings.Features.Dragon.Enabled)
				return;

			double research = EffectWrapper.GetPowerEffect (EffectTypeId.DragonAbilitiesResearchAcceleration);

			if (research == DragonData.ResearchAcceleration)
				return;

			double researchMultiplier = (100d + research) / (100d + DragonData.ResearchAcceleration);

			IEnumerable<Ability> constructing =
				DragonData.Abilities.Where (s => s.ConstructionInfo.ConstructionStartTime != null);

			foreach (var ability in constructing) {
				if (ability.ConstructionInfo.ConstructionFinishTime == null)
					continue;

				var finishTime = ability.ConstructionInfo.ConstructionFinishTime.Value;
				// Only the time left after the given time is scaled, by dividing it by the
				// multiplier; a finish time already in the past moves further back.
				var newFinishTime = time.AddTicks ((long)((finishTime.Ticks - time.Ticks) * (1 / researchMultiplier)));
				ability.ConstructionInfo.ConstructionFinishTime = Normalizer.NormalizeTime (newFinishTime);
			}

			// Stored last so the next call measures the change against the power that was actually
			// applied.
			DragonData.ResearchAcceleration = research;
		}

		public void UpdateHitsRefreshTime (DateTime time)
		{
			if (!AppModel.Settings.Features.Dragon.Enabled)
				return;

			double currentRefreshPower = DragonData.RefreshHitsAcceleration;
			double newRefreshPower = EffectWrapper.GetPowerEffect (EffectTypeId.DragonHitRefreshTime);
			// The new power is saved even when no refresh is pending, so a later change is
			// compared against it.
			DragonData.RefreshHitsAcceleration = newRefreshPower;

			if (DragonData.HitsRefreshTime == null)
				return;
			if (newRefreshPower == currentRefreshPower)
				return;

			// For example, a current power of 50 and a new power of 20 gives 120/150 = 0.8, so 60
			// remaining minutes stretch to 75.
			double refreshMultiplier = (100d + newRefreshPower) / (100d + currentRefreshPower);

			var finishTime = DragonData.HitsRefreshTime.Value;
			var newFinishTime = time.AddTicks ((long)((finishTime.Ticks - time.Ticks) * (1 / refreshMultiplier)));

			DragonData.HitsRefreshTime = Normalizer.NormalizeTime (newFinishTime);
		} 

		public void UpdateSelectedAbilities()
		{
			// Selection is left alone while IsActive returns true.
			if (IsActive ())
				return;

			if (DragonData.SelectedAbilitiesLevelById == null || !DragonData.SelectedAbilitiesLevelById.Any())
				return;

			var selectedIds = DragonData.SelectedAbilitiesLevelById.Select (x => x.Key);

			// Pairs are collected first because selectedIds is a lazy view of the dictionary's
			// keys, and editing the dictionary during that enumeration would throw.
			var selectedAbilityHides = new Dictionary<int, int> ();

			foreach (var abilityId in selectedIds)
			{
				var abilityType = StaticData.Current.DragonAbilitiesData.GetAbilityType (abilityId);
				if (abilityType.HidesByAbilityId == null)
					continue;

				selectedAbilityHides.Add (abilityId, abilityType.HidesByAbilityId.Value);
			}

			foreach (var kvp in selectedAbilityHides) {
				// SingleOrDefault throws if more than one built ability has that TypeId.
				var ability = DragonData.Abilities.SingleOrDefault (
					              x => x.TypeId == kvp.Value && x.ConstructionInfo.Level > 0
				              );

				if (ability == null)
					continue;

				// For example, selection {5:2}, where type 5 has HidesByAbilityId 9 and ability 9
				// is built at level 3, becomes {9:3}. Add throws if 9 is already selected.
				DragonData.SelectedAbilitiesLevelById.Remove (kvp.Key);
				DragonData.SelectedAbilitiesLevelById.Add (ability.TypeId, ability.ConstructionInfo.Level);
			}
		}
	}
}
