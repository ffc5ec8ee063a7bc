/*
 * Backs a technology info form: a State names one technology scene object of the current user, and
 * the context fills bindable properties from it. Subscribe records the level and hooks model
 * events; Refresh rebuilds everything through SetTechInfo, while RefreshOnNormalized updates only
 * progress, resources and price. The Set* helpers read flags set by earlier helpers, so their call
 * order inside SetTechInfo matters. The click handlers run buy, boost and cancel commands and move
 * the scientific wizard between its TechInfoBoost and SectorNavigationQuests steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users;
using Assets.ViewModel.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Controls.Wizard;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Forms.TechInfo
{
	public class TechInfoContext : FormContext<TechInfoContext.State>
	{
		/// <summary>
		/// Identifies the technology shown. Most constructors look up the user's technology object
		/// by type id and store a reference to it. FromTechTree decides whether finishing goes back
		/// to the previous form or closes this one.
		/// </summary>
		public class State
		{
			public UserRef<SceneObject> SceneObjectRef;
			public bool FromTechTree;

			public State()
			{
			}

			/// <summary>
			/// Opens its own user read scope through AppModel.ReadUserOrUseCurrent and disposes it
			/// once the reference is set.
			/// </summary>
			public State(SceneObjectType type)
			{
				var objectRef = new UserRef<SceneObject>();

				using (var user = AppModel.ReadUserOrUseCurrent())
				{
					var so = user.Technologies[type.Id];
					objectRef.Set(user, so);
					SceneObjectRef = objectRef;
				}
			}

			/// <summary>
			/// Uses the caller's open read context instead of opening a new one, for callers
			/// already inside a user read.
			/// </summary>
			public State(UserReadContext user, SceneObjectType type)
			{
				var objectRef = new UserRef<SceneObject>();

				var so = user.Technologies[type.Id];
				objectRef.Set(user, so);
				SceneObjectRef = objectRef;
			}

			public State(SceneObject so)
			{
				using (var user = AppModel.ReadUserOrUseCurrent())
				{
					SceneObjectRef.Set(user, so);
				}
			}

			/// <summary>
			/// Resolves the type from StaticData first, then looks up the user's technology with
			/// that type's id.
			/// </summary>
			public State(int sceneObjectTypeId)
			{
				var objectRef = new UserRef<SceneObject>();

				using (var user = AppModel.ReadUserOrUseCurrent())
				{
					var type = StaticData.GetObjectType(sceneObjectTypeId);
					var so = user.Technologies[type.Id];
					objectRef.Set(user, so);
					SceneObjectRef = objectRef;
				}
			}
		}

		public readonly StringProperty Level = new StringProperty();
		public readonly IntProperty TechId = new IntProperty();
		public readonly StringProperty CommonDescription = new StringProperty();
		public readonly StringProperty Description = new StringProperty();
		public readonly BoolProperty IsUpgrade = new BoolProperty();
		public readonly BoolProperty UpgradeOrDevelopingLabel = new BoolProperty();
		public readonly BoolProperty IsUpgradable = new BoolProperty();
		public readonly StringProperty CurrentBonus = new StringProperty();
		public readonly StringProperty NextBonus = new StringProperty();
		public readonly RelatedObjItemContext DependedUnit = new RelatedObjItemContext();
		public readonly BoolProperty ShowDepended = new BoolProperty();
		public readonly BoolProperty ShowCancel = new BoolProperty(true);
		public readonly BoolProperty IsDeveloping = new BoolProperty();
		public readonly Collection<RelatedObjItemContext> DependedItems = new Collection<RelatedObjItemContext>();
		public readonly BoolProperty IsAvailable = new BoolProperty();
		public readonly TechnologySaleInfoContext SaleInfo = new TechnologySaleInfoContext();
		public readonly BoolProperty ProgressVisibility = new BoolProperty(false);
		public readonly StringProperty DevelopTime = new StringProperty();
		public readonly IntProperty BoostCost = new IntProperty();
		public readonly BoolProperty FreeBoost = new BoolProperty();
		public readonly BoolProperty ForceBoost = new BoolProperty();
		public readonly BoolProperty ShowDuration = new BoolProperty();
		public readonly StringProperty BoostText = new StringProperty();
		public readonly StringProperty ExperienceString = new StringProperty();
		public readonly StringProperty TimeString = new StringProperty();
		public readonly BoolProperty ShowNextBonus = new BoolProperty();
		/// <summary>
		/// LeftTime and StartValue are written only by ResetProgress, when the in-progress state
		/// flips or a full refresh starts.
		/// </summary>
		public readonly FloatProperty LeftTime = new FloatProperty();
		public readonly FloatProperty StartValue = new FloatProperty();
		public readonly BoolProperty IsRequirementsBlockAvailable = new BoolProperty();
		public readonly Collection<RelatedObjItemContext> RequiredObjects = new Collection<RelatedObjItemContext>();
		public readonly BoolProperty IsDrawingsBlockAvailable = new BoolProperty();
		public readonly StringProperty DrawingsCount = new StringProperty();
		public readonly Collection<DrawingContext> Drawings = new Collection<DrawingContext>();
		public readonly StringProperty DrawingInfo = new StringProperty();

		public readonly BoolProperty IsDeveloped = new BoolProperty();

		/// <summary>
		/// Progress state seen by the last SetProgress call; a change triggers ResetProgress.
		/// </summary>
		private bool _wereInProgress;

		public readonly BoolProperty IsSpecific = new BoolProperty();
		public readonly StringProperty SpecificDescription = new StringProperty();
		public readonly StringProperty SpecificPropertyName = new StringProperty();
		public readonly Collection<TechInfoSpecificTableItemContext> SpecificTableItems = new Collection<TechInfoSpecificTableItemContext>();
		/// <summary>
		/// Set while a free boost command is running so repeated taps do not start a second one;
		/// cleared on finish, cancel or error.
		/// </summary>
		private bool _isBoostProcessInProgress;

		protected override void Subscribe(UserReadContext user)
		{
			// Stores the level at subscription time; SetTechInfo compares against it to notice a
			// level change.
			var so = CurrentState.SceneObjectRef.Get(user);
			_lastLevel = so.Level;

			Subscriber.EnableOnNormalized(user);

			Subscriber.Enable(so.Buyable.OnChanged);
			Subscriber.Enable(so.ConstructionInfo.Constructable.OnConstructionStarted);

			// Only drawing events whose type is the drawing tied to this technology trigger a
			// refresh; other drawings are filtered out.
			Subscriber.Enable(user.Drawings.OnAdded,
				o => StaticData.GetDrawingForTechnology(TechId) != null && o.TypeId == StaticData.GetDrawingForTechnology(TechId).Id);

			Subscriber.Enable(user.Drawings.OnRemoved,
				o => StaticData.GetDrawingForTechnology(TechId) != null && o.TypeId == StaticData.GetDrawingForTechnology(TechId).Id);

			Subscriber.Enable(so.ConstructionInfo.Constructable.OnLevelChanged);
		}

		/// <summary>
		/// Leaves the form once the technology's level has changed: back to the previous form when
		/// opened from the tech tree, otherwise the form is closed.
		/// </summary>
		private void OnFinish()
		{
			if (AppViewModel.MainScene.Context.Wizard.Utils.ScientificWizardActive)
			{
				// Do not close form or go back when the scientific wizard is active
				return;
			}

			if (CurrentState.FromTechTree)
			{
				AppViewModel.Forms.OpenPrevious();
			}
			else
			{
				AppViewModel.Forms.Close();
			}
		}

		protected override void Refresh(UserReadContext user)
		{
			// Static data is only demanded while the app model is active.
			if (AppModel.IsActive && StaticData.Current == null)
			{
				throw new InvalidOperationException("Cannot init TechInfo without StaticData");
			}

			if (CurrentState == null)
			{
				throw new InvalidOperationException("CurrentState is null");
			}

			// Forcing this to false makes SetProgress call ResetProgress when the object is
			// already in progress, so the progress bar restarts from fresh values.
			_wereInProgress = false;

			// An active research for this technology means the boost has taken effect, so the
			// wizard may leave its TechInfoBoost step.
			if (user.Technologies.HasActiveTechnology(CurrentState.SceneObjectRef.Get(user).TypeId))
			{
				CompleteBoostStep();
			}

			SetTechInfo(user);
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			SetProgress(user);
			SetResourcesData(user);
			SetPriceData(user);
		}

		/// <summary>
		/// Empties the three lists before a rebuild; SetDependedData relies on this when it adds
		/// its single AutoRefinery item with Add.
		/// </summary>
		private void Clear()
		{
			Drawings.Set();
			DependedItems.Set();
			RequiredObjects.Set();
		}

		/// <summary>
		/// Written only in Subscribe; SetTechInfo never updates it, so any later level differs
		/// until the next subscription.
		/// </summary>
		private int _lastLevel;

		private void SetTechInfo(UserReadContext user)
		{
			Clear();
			var so = CurrentState.SceneObjectRef.Get(user);
			if (so == null)
			{
				return;
			}

			// A level different from the one seen at subscription means the research or upgrade
			// completed while the form was open.
			if (so.Level != _lastLevel)
			{
				OnFinish();
			}

			TitleText.Set(Localizer.Instance.Localize("forms-techInfo-technology", so.Type.Name));

			SetProgress(user);
			SetCommonData(user);

			// Must run before SetPriceData, which reads IsDeveloped to compute IsAvailable.
			IsDeveloped.Set(so.Level == so.MaxLevel);

			// SetSpecificData sets IsSpecific, which SetUpgradeData reads next; SetDependedData
			// sets IsDeveloping for the labels in SetPriceData, and SetPriceData sets IsAvailable
			// for SetRequiredObjects.
			SetSpecificData(user);

			SetUpgradeData(user);
			SetDependedData(user);
			SetPriceData(user);
			SetRequiredObjects(user);
			SetDrawingsData(user);
		}

		private void SetCommonData(UserReadContext user)
		{
			var so = CurrentState.SceneObjectRef.Get(user);
			var format = Localizer.Instance.Localize("forms-techInfo-level");

			// The localized format receives current and maximum level, e.g. level 2 of 5 fills its
			// two placeholders with 2 and 5.
			Level.Set(string.Format(format, so.Level, so.MaxLevel));
			TechId.Set(so.Type.Id);
			// At level 0 the bonus description is shown; from level 1 on the upgrade description
			// is used.
			CommonDescription.Set(so.Level > 0
										? so.Type.TechnologyInfo.UpgradeDescription
										: so.Type.TechnologyInfo.BonusDescription);
			Description.Set(so.Type.Description);
		}

		private void SetSpecificData(UserReadContext user)
		{
			var so = CurrentState.SceneObjectRef.Get(user);
			var localizator = Localizer.Instance;
			// Only the unit limit and order size technologies get the specific table; every other
			// type leaves SpecificTableItems untouched.
			IsSpecific.Set(so.TypeId == (int)TechnologyTypeId.UnitLimit
						   || so.TypeId == (int)TechnologyTypeId.OrdersSizeLimit);

			// Either level info may be null, for example at level 0 or past the last level; each
			// cell then shows 0.
			var levelInfo = so.Type.TechnologyInfo.GetLevelInfo(so.Level);
			var nextLevelInfo = so.Type.TechnologyInfo.GetLevelInfo(so.NextLevel);

			switch ((TechnologyTypeId)so.TypeId)
			{
				case TechnologyTypeId.UnitLimit:
					SpecificDescription.Set(localizator.Localize("forms-techInfo-specific-count-description"));
					SpecificPropertyName.Set(localizator.Localize("forms-techInfo-specific-count"));
					// Three rows, each pairing a label with the current and next level value of
					// attack, caravan and recon counts.
					SpecificTableItems.Set(new List<TechInfoSpecificTableItemContext>
					{
						new TechInfoSpecificTableItemContext().Set(
							localizator.Localize("forms-techInfo-specific-count-forUnits"), levelInfo != null ? levelInfo.UnitCountLimitBonus.AttackCount : 0,
							nextLevelInfo != null ? nextLevelInfo.UnitCountLimitBonus.AttackCount : 0),
						new TechInfoSpecificTableItemContext().Set(
							localizator.Localize("forms-techInfo-specific-count-forCaravans"), levelInfo != null ? levelInfo.UnitCountLimitBonus.CaravansCount : 0,
							nextLevelInfo != null ? nextLevelInfo.UnitCountLimitBonus.CaravansCount : 0),
						new TechInfoSpecificTableItemContext().Set(
							localizator.Localize("forms-techInfo-specific-count-forRecon"), levelInfo != null ? levelInfo.UnitCountLimitBonus.ReconCount : 0,
							nextLevelInfo != null ? nextLevelInfo.UnitCountLimitBonus.ReconCount : 0),
					});
					break;
				case TechnologyTypeId.OrdersSizeLimit:
					{
						SpecificDescription.Set(Localizer.Instance.Localize("forms-techInfo-specific-orderSize-description"));
						SpecificPropertyName.Set(Localizer.Instance.Localize("forms-techInfo-specific-orderSize"));

						var list = new List<TechInfoSpecificTableItemContext>
						{
							new TechInfoSpecificTableItemContext().Set(localizator.Localize("forms-techInfo-specific-orderSize-forSector"),
																	   levelInfo != null ? levelInfo.ArmySizeLimitBonus.SingleLimit : 0,
																	   nextLevelInfo != null ? nextLevelInfo.ArmySizeLimitBonus.SingleLimit : 0),
							new TechInfoSpecificTableItemContext().Set(localizator.Localize("forms-techInfo-specific-orderSize-forLocation"),
																	   levelInfo != null ? levelInfo.ArmySizeLimitBonus.SingleLimit : 0,
																	   nextLevelInfo != null ? nextLevelInfo.ArmySizeLimitBonus.SingleLimit : 0),
							new TechInfoSpecificTableItemContext().Set(localizator.Localize("forms-techInfo-specific-orderSize-forLocationCooperative"),
																	   levelInfo != null ? levelInfo.ArmySizeLimitBonus.CooperativeMineLimit : 0,
																	   nextLevelInfo != null ? nextLevelInfo.ArmySizeLimitBonus.CooperativeMineLimit : 0),
						};
						// One row per emitter at the current level (the next one at level 0). If the
						// next level exists, it must have at least as many emitter limits or the index fails.
						for (var i = 0; i < (levelInfo ?? nextLevelInfo).ArmySizeLimitBonus.EmitterLimits.Length; i++)
						{
							// Emitter labels are numbered from 1, so index 0 produces the row for
							// emitter 1.
							list.Add(new TechInfoSpecificTableItemContext().Set(localizator.Localize("forms-techInfo-specific-orderSize-forEmitters", i + 1),
																				levelInfo != null ? levelInfo.ArmySizeLimitBonus.EmitterLimits[i] : 0,
																				nextLevelInfo != null ? nextLevelInfo.ArmySizeLimitBonus.EmitterLimits[i] : 0));
						}

						SpecificTableItems.Set(list);
					}
					break;
			}
		}

		private void SetUpgradeData(UserReadContext context)
		{
			var so = CurrentState.SceneObjectRef.Get(context);
			// Level 0 means the technology is still being researched; higher levels are upgrades.
			var isUpgrade = so.Level > 0;
			UpgradeOrDevelopingLabel.Set(isUpgrade);
			var currentLevelInfo = so.Type.TechnologyInfo.GetLevelInfo(so.Level);
			var nextLevelInfo = so.Type.TechnologyInfo.GetLevelInfo(so.NextLevel);
			// The bonus comparison appears only for non-specific upgrades with level info for the
			// current level; otherwise the method stops before computing bonuses or the dependent
			// unit.
			IsUpgrade.Set(isUpgrade && !IsSpecific && (currentLevelInfo != null));
			// The next bonus is shown only below the maximum level; e.g. level 5 of 5 hides it.
			ShowNextBonus.Set(so.MaxLevel > so.Level);

			if (!IsUpgrade)
			{
				return;
			}

			switch (so.TypeId)
			{
				case (int)TechnologyTypeId.TransportationSpeed:
					if (currentLevelInfo != null)
					{
						var upgrade = currentLevelInfo.CaravanCapacityPercent;
						if (upgrade != null)
						{
							// The capacity bonus is added to the base caravan capacity from static
							// data.
							CurrentBonus.Set(StaticData.Current.CaravanCapacity + upgrade.Value);
						}

						if (ShowNextBonus)
						{
							var nextUpgrade = nextLevelInfo.CaravanCapacityPercent;
							if (nextUpgrade != null)
							{
								NextBonus.Set(StaticData.Current.CaravanCapacity + nextUpgrade.Value);
							}
						}
					}
					break;
				case (int)TechnologyTypeId.CaravanSpeed:
					if (currentLevelInfo != null)
					{
						var upgrade = currentLevelInfo.CaravanSpeed;
						if (upgrade != null)
						{
							// The stored speed value is an increase over 100 percent, e.g. 15 is
							// shown as 115%.
							CurrentBonus.Set($"{upgrade.Value + 100}%");
						}
						if (ShowNextBonus)
						{
							var nextUpgrade = nextLevelInfo.CaravanSpeed;
							if (nextUpgrade != null)
							{
								NextBonus.Set($"{nextUpgrade.Value + 100}%");
							}
						}
					}
					break;
				default:
					if (currentLevelInfo != null)
					{
						var troopsBonus = currentLevelInfo.TroopsBonus;
						// A level without troop bonuses hides the next-bonus column and leaves
						// both bonus texts unchanged.
						if (currentLevelInfo.TroopsBonus == null)
						{
							ShowNextBonus.Set(false);
						}
						else
						{
							// Only the first entry of the troop bonus collection is shown.
							CurrentBonus.Set($"{(troopsBonus == null ? 0 : troopsBonus.First().Value)}%");
							if (ShowNextBonus)
							{
								var nextTroopsBonus = nextLevelInfo.TroopsBonus;
								NextBonus.Set(
									$"{(nextTroopsBonus == null ? 0 : nextTroopsBonus.First().Value)}%");
							}
						}
					}
					break;
			}

			// Only the first troop depending on this technology at the current level is displayed.
			var troops = StaticData.GetDependentTroops(so.Type, so.Level).ToList();
			if (troops.Count > 0)
			{
				DependedUnit.Set(troops[0]);
				ShowDepended.Set(true);
			}
			else
			{
				ShowDepended.Set(false);
			}
		}

		private void SetRequiredObjects(UserReadContext context)
		{
			var so = CurrentState.SceneObjectRef.Get(context);

			// The requirement block is shown only while the technology cannot be bought, has not
			// started, and has missing objects.
			IsRequirementsBlockAvailable.Set(!IsAvailable && !so.ConstructionInfo.ConstructionStartTime.HasValue
											 && so.Buyable.MissingObjects != null);
			if (so.Buyable.MissingObjects != null)
			{
				var list = new List<RelatedObjItemContext>();
				foreach (var requiredObject in so.Buyable.MissingObjects)
				{
					// A missing drawing for this very technology is skipped here because the
					// drawings block shows its parts instead.
					if (StaticData.IsDrawingForTechnology(requiredObject.TypeId, so.TypeId))
					{
						continue;
					}

					var item = new RelatedObjItemContext();
					item.Set(requiredObject, false);
					list.Add(item);
				}
				if (list.Count > 0)
				{
					RequiredObjects.Set(list);
				}
				else
				{
					// When every missing object was a drawing, nothing is left to list and the
					// block is hidden.
					IsRequirementsBlockAvailable.Set(false);
				}
			}
		}

		private void SetPriceData(UserReadContext context)
		{
			var so = CurrentState.SceneObjectRef.Get(context);

			// Buyable only when nothing is missing, the maximum level is not reached and no
			// construction has started; SetRequiredObjects reads this result.
			IsAvailable.Set(so.Buyable.MissingObjects == null && !IsDeveloped
			                && !so.ConstructionInfo.ConstructionStartTime.HasValue);
			if (IsAvailable)
			{
				// Experience and duration shown are those for the next purchase, the duration
				// formatted in short mode.
				SaleInfo.Experience.Set(context.Experience.GetPoints(so, true));
				SaleInfo.ConstructionSeconds.Set(
					DateFormatHelper.GetDateTimeString(
						TimeSpan.FromTicks(context.ConstructionData.GetConstructionTicks(so)),
						DateFormatModes.Short));
				// IsDeveloping comes from SetDependedData; during RefreshOnNormalized the value
				// from the last full refresh is used.
				ExperienceString.Set(Localizer.Instance.Localize(IsDeveloping
					? "forms-techInfo-researchExperience"
					: "forms-techInfo-upgradeExperience"));
				TimeString.Set(Localizer.Instance.Localize(IsDeveloping
					? "forms-techInfo-researchTime"
					: "forms-techInfo-upgradeTime"));

				SetResourcesData(context);
				SetBuyStatus(context);
			}
		}

		private void SetResourcesData(UserReadContext user)
		{
			var so = CurrentState.SceneObjectRef.Get(user);

			// Prices exist only for a next level that is above the current one and within the
			// maximum.
			if (so.NextLevel <= so.MaxLevel && so.NextLevel > so.Level)
			{
				var techInfo = so.Type.SaleableInfo.GetLevelInfo(so.NextLevel);
				// The missing resources are passed along with the price of the next level.
				SaleInfo.Price.Set(techInfo.Price,
					string.Empty, so.Buyable.MissingResources);
				SetBoostData(user);
			}
		}

		private void SetBoostData(UserReadContext user)
		{
			var so = CurrentState.SceneObjectRef.Get(user);
			// Boost cost is the gold part of the instant boost price, truncated to int for
			// display.
			var gold = user.Shop.GetInstantObjectBoostPrice(so).GoldMoney;
			BoostCost.Set((int)gold);

			// A price below 0.01 gold counts as free, absorbing floating-point rounding around
			// zero.
			FreeBoost.Set(Math.Abs(gold) < 0.01);
			// Without time boost items bought on the black market, a paid boost goes straight to a
			// gold purchase instead of the boost form.
			ForceBoost.Set(!BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems) && !FreeBoost.Value);
			BoostText.Set(FreeBoost
				? Localizer.Instance.Localize("forms-techInfo-freeBoost")
				: Localizer.Instance.Localize("forms-techInfo-boost"));
		}

		private void SetBuyStatus(UserReadContext context)
		{
			var so = CurrentState.SceneObjectRef.Get(context);
			IsUpgradable.Set(so.Buyable.Status == BuyableStatus.CanBeBought);
		}

		private void SetDrawingsData(UserReadContext user)
		{
			var so = CurrentState.SceneObjectRef.Get(user);

			// Drawings matter only before the first research starts.
			if ((so.Level == 0) && (!so.ConstructionInfo.ConstructionStartTime.HasValue))
			{
				var drawingType = StaticData.GetDrawingForTechnology(so.TypeId);
				if (drawingType == null)
				{
					IsDrawingsBlockAvailable.Set(false);

				}
				else
				{
					IsDrawingsBlockAvailable.Set(!so.ConstructionInfo.ConstructionStartTime.HasValue);

					// PartsCount from static data sets the number of slots; the user's drawing,
					// when present, supplies which parts are collected.
					var count = drawingType.DrawingInfo.PartsCount;
					var drawingForTechnology = user.Drawings.GetDrawingForTechnology(so.TypeId);
					var collected = drawingForTechnology == null ? 0 : drawingForTechnology.DrawingInfo.PartsCollected;

					DrawingsCount.Set(Localizer.Instance.Localize("forms-techInfo-drawingsCount", collected, count));
					var collection = new List<DrawingContext>();
					if (drawingForTechnology != null)
					{
						var drawingsCollectedArray = drawingForTechnology.DrawingInfo.DrawingParts;
						for (var i = 0; i < count; i++)
						{
							var drawing = new DrawingContext().Set(so.Type);
							// A positive entry in DrawingParts marks the part at that index as
							// collected.
							drawing.IsCollected.Set(drawingsCollectedArray[i] > 0);
							drawing.PartNumber.Set(i + 1);
							collection.Add(drawing);
						}
					}
					else
					{
						// Without a user drawing all slots are shown as not collected.
						for (var i = 0; i < count; i++)
						{
							var drawing = new DrawingContext().Set(so.Type);
							drawing.IsCollected.Set(false);
							drawing.PartNumber.Set(i + 1);
							collection.Add(drawing);
						}
					}

					Drawings.Set(collection);
				}

				// The listed technologies show the black crystal drawing text; all others show the
				// generic drawing text.
				switch ((TechnologyTypeId)so.TypeId)
				{
					case TechnologyTypeId.ArtillerySystemsCenter:
					case TechnologyTypeId.ArtillerySystemsCenterAdv:
					case TechnologyTypeId.Vulcano:
					case TechnologyTypeId.Mars:
					case TechnologyTypeId.AerospaceComplex:
					case TechnologyTypeId.PhotonCesar:
					case TechnologyTypeId.Nike:
					case TechnologyTypeId.SpecialForcesTroops1:
					case TechnologyTypeId.SpecialForcesTroops2:
					case TechnologyTypeId.SpecialForcesTroops3:
					case TechnologyTypeId.SpecialForcesTroops4:
					case TechnologyTypeId.IncubatorTroops1:
					case TechnologyTypeId.IncubatorTroops2:
					case TechnologyTypeId.IncubatorTroops3:
					case TechnologyTypeId.IncubatorTroops4:
					case TechnologyTypeId.EarlyIncubatorTroops1:
					case TechnologyTypeId.EarlyIncubatorTroops2:
					case TechnologyTypeId.EarlyIncubatorTroops3:
					case TechnologyTypeId.EarlyIncubatorTroops4:
						DrawingInfo.SetLocalizedValue("forms-TechInfoForm-descriptionContainer-blackCrystalDrawingInfo");
						break;
					default:
						DrawingInfo.SetLocalizedValue("forms-TechInfoForm-descriptionContainer-drawingInfo");
						break;
				}
			}
			else
			{
				// Once researched or started, the drawings block is hidden.
				IsDrawingsBlockAvailable.Set(false);
			}
		}

		/// <summary>
		/// Wraps each required object in a RelatedObjItemContext, keeping input order.
		/// </summary>
		private List<RelatedObjItemContext> GetRequiredObjList(IEnumerable<RequiredObject> requiredObjects, long sot)
		{
			return requiredObjects.Select((item, i) =>
				{
					var context = new RelatedObjItemContext();
					context.Set(item, false);
					return context;
				})
				.ToList();
		}

		private void SetDependedData(UserReadContext user)
		{
			var so = CurrentState.SceneObjectRef.Get(user);

			var dependedRequireds = StaticData.GetDepenedRequireds(so.Type);
			// Reuses the sequence when it already is a List to avoid enumerating it twice.
			var list = dependedRequireds as List<RequiredObject> ?? dependedRequireds.ToList();

			// Level 0 means research; SetPriceData and the depended block use this flag.
			IsDeveloping.Set(so.Level == 0);
			if (IsDeveloping && list.AotAny())
			{
				if (so.TypeId != (int)VitalSpaceTechnologyTypeId.AutoRefinery)
				{
					var requiredObj = GetRequiredObjList(list, so.TypeId);
					// The comparer ranks buildings after everything else and troops after the
					// remaining non-building types.
					requiredObj.Sort((context, itemContext) =>
					{
						var leftType = context.Type.Value;
						var topType = itemContext.Type.Value;
						if (leftType.IsBuilding)
							return 1;
						if (topType.IsBuilding)
							return -1;
						if (leftType.IsTroop)
							return 1;
						if (topType.IsTroop)
							return -1;
						return 0;
					});
					DependedItems.Set(requiredObj);
				}
				else
				{
					// For AutoRefinery only the first dependent requirement is shown, added to the
					// list emptied by Clear.
					var item = new RelatedObjItemContext();
					item.Set(list[0], false);
					DependedItems.Add(item);
				}
			}
		}

		/// <summary>
		/// Also called on every normalized refresh, so it runs repeatedly while a research is in
		/// progress.
		/// </summary>
		public void SetProgress(UserReadContext user)
		{
			var so = CurrentState.SceneObjectRef.Get(user);
			var inProgress = so.ConstructionInfo.IsInProgress;
			// Cancel is offered only while the shop reports remaining cancel time.
			ShowCancel.Set(user.Shop.GetCancelTimeLeftSeconds(so) != null);
			ProgressVisibility.Set(inProgress);
			if (_wereInProgress != inProgress)
			{
				ResetProgress(user);
				_wereInProgress = inProgress;
			}
			if (so.ConstructionInfo.ConstructionStartTime != null)
			{
				// The remaining time is shown only when at least one second is left; e.g. 0.5
				// seconds left hides the duration.
				if (so.ConstructionInfo.LeftTime != null && so.ConstructionInfo.LeftTime.Value.TotalSeconds >= 1)
				{
					ShowDuration.Set(true);
					DevelopTime.Set(
						DateFormatHelper.GetDateTimeString(so.ConstructionInfo.LeftTime.Value,
							DateFormatModes.Short, true));
				}
				else
				{
					ShowDuration.Set(false);
				}
			}
			else
			{
				ShowDuration.Set(false);
			}
		}

		/// <summary>
		/// Seeds the progress bar: StartValue is the fraction done, e.g. progress 40 gives 0.4, and
		/// LeftTime the seconds left.
		/// </summary>
		private void ResetProgress(UserReadContext user)
		{
			var so = CurrentState.SceneObjectRef.Get(user);
			if (so.ConstructionInfo.LeftTime != null && so.ConstructionInfo.Progress != null)
			{
				StartValue.Set(so.ConstructionInfo.Progress.Value / 100f);
				LeftTime.Set((float)so.ConstructionInfo.LeftTime.Value.TotalSeconds);
			}
			else
			{
				StartValue.Set(0f);
				// Without progress data the bar starts empty with infinite time, so it does not
				// advance.
				LeftTime.Set(float.PositiveInfinity);
			}
		}

		/// <summary>
		/// Maps a blocking buy status to a popup, message box or mini bank and returns false; the
		/// first matching status wins, and any other status returns true.
		/// </summary>
		private bool CheckConstructionAvailability(SceneObject so)
		{
			if (so.Buyable.Status == BuyableStatus.ObjectsOfSameGroupInProgress)
			{
				AppViewModel.Popups.Open(PopupType.ConstructionAvailabilityPopup,
					new ConstructionAvailabilityContext.State
					{
						CurrentSceneObjectRef = CurrentState.SceneObjectRef
					});
				return false;
			}

			if (so.Buyable.Status == BuyableStatus.LowUserLevel)
			{
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("controls-upgradeObjectControll-warning-LowUserLevel"),
					DialogResult.Ok);
				return false;
			}
			if (so.Buyable.Status == BuyableStatus.ObjectsLimitReached)
			{
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize(
						"controls-upgradeObjectControll-warning-TechnologyHasAlreadyBeenResearched"), DialogResult.Ok);
				return false;
			}
			if (so.Buyable.Status == BuyableStatus.ExistingObjectsOfSameTypeShouldHaveMaxLevel)
			{
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize(
						"controls-upgradeObjectControll-warning-ExistingObjectsOfSameTypeShouldHaveMaxLevel"), DialogResult.Ok);
				return false;
			}
			if (so.Buyable.Status == BuyableStatus.ObjectsLimitReached)
			{
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("controls-upgradeObjectControll-warning-ObjectsLimitReached"), DialogResult.Ok);
				return false;
			}

			if (so.Buyable.Status == BuyableStatus.NotEnoughResources)
			{
				MiniBankHelper.Open(so.Buyable.MissingResources);
				return false;
			}
			return true;
		}

		public void OnBuyClick()
		{
			// The availability check runs inside a read scope, which is closed before the buy
			// command executes.
			using (var user = AppModel.ReadUser())
			{
				var available = CheckConstructionAvailability(CurrentState.SceneObjectRef.Get(user));
				if (!available)
				{
					return;
				}
			}

			// When the purchase starts, the scientific wizard moves on to its boost step.
			new BuyTechnologyCmd(CurrentState.SceneObjectRef)
				.IfStarting(cmd => SetBoostStep())
				.Execute();
		}

		/// <summary>
		/// Advances an active scientific wizard to the TechInfoBoost step and redraws it.
		/// </summary>
		private static void SetBoostStep()
		{
			var wizardManager = AppViewModel.MainScene.Context.Wizard;

			if (wizardManager.Utils.ScientificWizardActive)
			{
				wizardManager.ActiveWizard.Step = WizardStep.TechInfoBoost;
				wizardManager.ActiveWizard.RefreshWizard();
			}
		}

		/// <summary>
		/// Moves the wizard from TechInfoBoost to SectorNavigationQuests; any other step is left
		/// unchanged.
		/// </summary>
		private static void CompleteBoostStep()
		{
			var wizardManager = AppViewModel.MainScene.Context.Wizard;

			if (
				wizardManager.Utils.ScientificWizardActive &&
				wizardManager.ActiveWizard.Step == WizardStep.TechInfoBoost)
			{
				wizardManager.ActiveWizard.Step = WizardStep.SectorNavigationQuests;
				wizardManager.ActiveWizard.RefreshWizard();
			}
		}

		/// <summary>
		/// Picks one of three boost paths: a free instant boost, a paid gold boost after fund check
		/// and confirmation, or the boost form for using boost items.
		/// </summary>
		public void OnBoostClick()
		{
			if (FreeBoost)
			{
				if (_isBoostProcessInProgress)
				{
					return;
				}
				_isBoostProcessInProgress = true;
				new BuyBoostCmd(BoostTypeId.InstantTechnology, CurrentState.SceneObjectRef)
					.IfCancelledOrError(cmd =>
					{
						_isBoostProcessInProgress = false;
					})
					.IfStarting(cmd =>
					{
						// A starting free boost completes the wizard's boost step right away.
						CompleteBoostStep();
					})
					.IfFinished(cmd =>
					{
						_isBoostProcessInProgress = false;
					})
					.Execute();
			}
			else if (ForceBoost.Value)
			{
				using (var user = AppModel.ReadUser())
				{
				var price = user.Shop.GetInstantObjectBoostPrice(CurrentState.SceneObjectRef.Get(user));
				// When funds are short, MiniBankHelper.CheckAndOpen returns false and the purchase
				// is dropped.
				var enoughFunds = MiniBankHelper.CheckAndOpen(price);
				if (!enoughFunds)
				{
					return;
				}
				AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup,
					new PurchaseConfirmationContext.State
					{
						Resources = price,
						OnOkClick = () =>
						{
							// CurrentState is read when OK is pressed, after the read scope above
							// has been disposed.
							new BuyBoostCmd(BoostTypeId.InstantTechnology, CurrentState.SceneObjectRef)
								.Execute();
						}
					});
				}
			}
			else
			{
				// With boost items available and no free boost, the boost form lets the user
				// choose.
				AppViewModel.Forms.Open(FormType.BoostForm,
					new BoostContext.State(CurrentState.SceneObjectRef));
			}
		}

		public void OnCancelClick()
		{
			// The form is marked dirty both when the cancel starts and when it fails, so either
			// outcome triggers a rebuild.
			new CancelBuyCmd(CurrentState.SceneObjectRef)
				.IfCancelledOrError(cmd => MarkAsDirty())
				.IfStarting(cmd =>
				{
					MarkAsDirty();
					DisbaleWizard();
				})
				.Execute();

		}

		/// <summary>
		/// Turns off the scientific wizard when one is active, since its step flow assumes the
		/// research keeps running.
		/// </summary>
		private static void DisbaleWizard()
		{
			var wizardManager = AppViewModel.MainScene.Context.Wizard;

			if (wizardManager.Utils.ScientificWizardActive)
			{
				wizardManager.DisableCurrentWizard();
			}
		}
	}
}
