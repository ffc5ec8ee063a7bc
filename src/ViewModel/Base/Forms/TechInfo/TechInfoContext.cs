/*
 * Backs a technology info form. A State names one scene object for a user, and the context fills
 * bindable properties from it: level, descriptions, bonus tables, requirements, drawing parts,
 * price, progress and boost data. It also handles the buy, boost and cancel clicks. Refresh
 * rebuilds everything through SetTechInfo, and RefreshOnNormalized only updates progress, price
 * and availability. Subscribe records the level at open time; if a later refresh sees a different
 * level, the form closes or returns to the previous form. SetSpecificData must run before
 * SetUpgradeData, because it sets the flag that hides the generic bonus block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using UnityEngine;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using DateFormatModes = Assets.ViewModel.Base.Common.Misc.DateFormatModes;
using MiniBankHelper = Assets.ViewModel.Base.Common.Misc.MiniBankHelper;

namespace Assets.ViewModel.Base.Forms.TechInfo
{
	/// <summary>
	/// Form context whose State selects the scene object; Subscribe, Refresh and
	/// RefreshOnNormalized override FormContext hooks and all read the object through
	/// CurrentState.SceneObjectRef.
	/// </summary>
	public class TechInfoContext : FormContext<TechInfoContext.State>
	{
		/// <summary>
		/// Identifies the technology shown by the form as a user reference to its scene object; the
		/// constructors accept an existing reference, an object, a type or a type id.
		/// </summary>
		public class State
		{
			public UserRef<SceneObject> SceneObjectRef;

			/// <summary>
			/// Read by OnFinish: when true, a level change seen during refresh returns to the
			/// previous form instead of closing this one.
			/// </summary>
			public bool OpenPreviousAfterResearch;


			public State()
			{
			}

			public State(UserRef<SceneObject> soRef)
			{
				SceneObjectRef = soRef;
			}

			public State(UserReadContext user, SceneObject so)
				: this(new UserRef<SceneObject>(
					user: user, 
					obj: so))
			{
			}

			/// <summary>
			/// Unlike the id constructor, this takes user.Technologies[type.Id] as it is, with no
			/// fallback to the buying object.
			/// </summary>
			public State(UserReadContext user, SceneObjectType type)
				: this(new UserRef<SceneObject>(
					user: user,
					obj: user.Technologies[type.Id]))
			{
			}

			public State(int sceneObjectTypeId)
			{
				// The user read is disposed once the reference is built, so the State holds only
				// the reference and not the read context.
				using (var user = AppModel.ReadUserOrUseCurrent())
				{
					// A technology the user does not hold yet is bought through its buying object, as
					// the tree's cell shows it.
					var upgradableSo = user.Technologies[sceneObjectTypeId]
						?? user.Buying.GetBuyingObject(StaticData.GetObjectType(sceneObjectTypeId));
					SceneObjectRef = new UserRef<SceneObject>(user, upgradableSo);
				}
			}

			/// <summary>
			/// Delegates to the id constructor, so a type the user does not hold yet resolves to
			/// its buying object.
			/// </summary>
			public State(SceneObjectType type)
				: this(type.Id)
			{
			}
		}

		/// <summary>
		/// Localization key used in SetUpgradeData to format resource production bonuses per hour.
		/// </summary>
		private const string PerHour = "forms-userInfo-perHour";

		public readonly StringProperty Level = new StringProperty();

		public readonly IntProperty TechId = new IntProperty();

		public readonly StringProperty CommonDescription = new StringProperty();
		public readonly StringProperty Description = new StringProperty();

		public readonly BoolProperty IsUpgrade = new BoolProperty();

		/// <summary>
		/// True for any level above zero; unlike IsUpgrade, it ignores the specific-technology
		/// override and missing level info.
		/// </summary>
		public readonly BoolProperty UpgradeOrDevelopingLabel = new BoolProperty();

		public readonly BoolProperty IsUpgradable = new BoolProperty();

		public readonly StringProperty CurrentBonus = new StringProperty();
		public readonly StringProperty NextBonus = new StringProperty();

		public readonly RelatedObjItemContext DependedUnit = new RelatedObjItemContext();

		public readonly BoolProperty ShowDepended = new BoolProperty();

		/// <summary>
		/// Starts true and is replaced on every SetProgress call by whether the shop reports cancel
		/// time left.
		/// </summary>
		public readonly BoolProperty ShowCancel = new BoolProperty(true);

		public readonly BoolProperty IsDeveloping = new BoolProperty();
		public readonly ContextList<RelatedObjItemContext> DependedItems = new ContextList<RelatedObjItemContext>();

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
		/// Seconds remaining for the progress bar, seeded only by ResetProgress; positive infinity
		/// when no time is known.
		/// </summary>
		public readonly FloatProperty LeftTime = new FloatProperty();
		/// <summary>
		/// Progress fraction from 0 to 1 derived from a percentage; for example, progress 40 gives
		/// 0.4.
		/// </summary>
		public readonly FloatProperty StartValue = new FloatProperty();

		public readonly BoolProperty IsRequirementsBlockAvailable = new BoolProperty();
		public readonly Collection<RelatedObjItemContext> RequiredObjects = new Collection<RelatedObjItemContext>();

		public readonly BoolProperty IsDrawingsBlockAvailable = new BoolProperty();
		public readonly StringProperty DrawingsCount = new StringProperty();
		public readonly Collection<DrawingContext> Drawings = new Collection<DrawingContext>();
		public readonly StringProperty DrawingInfo = new StringProperty();

		public readonly BoolProperty IsDeveloped = new BoolProperty();

		public readonly BoolProperty IsSpecific = new BoolProperty();
		public readonly StringProperty SpecificDescription = new StringProperty();
		public readonly StringProperty SpecificPropertyName = new StringProperty();
		public readonly ContextList<TechInfoSpecificTableItemContext> SpecificTableItems = new ContextList<TechInfoSpecificTableItemContext>();

		public readonly BoolProperty ShowDynamicMineInfo = new BoolProperty();

		public readonly BoolProperty ShowBlackCrystalsDescription = new BoolProperty();
		public readonly StringProperty BlackCrystalsDescription = new StringProperty();

		/// <summary>
		/// Level captured in Subscribe; SetTechInfo compares it with the current level to detect a
		/// finished research or upgrade.
		/// </summary>
		private int _lastLevel;
		/// <summary>
		/// Set by SetSpecificData for the caravan storage and dynamic mine speed technologies;
		/// SetUpgradeData reads it to hide the generic upgrade bonus block.
		/// </summary>
		private bool _forceDisableDependedBlock = false;

		/// <summary>
		/// Subscribes to normalization, buyable changes, construction start, level changes and
		/// drawing additions and removals for the shown object.
		/// </summary>
		protected override void Subscribe(UserReadContext user)
		{
			var so = CurrentState.SceneObjectRef.Get(user);

			// Taken before the first refresh, so any later difference in level means the object
			// changed while the form was open.
			_lastLevel = so.Level;

			Subscriber.EnableOnNormalized(user);
			Subscriber.Enable(so.Buyable.OnChanged);
			Subscriber.Enable(so.ConstructionInfo.Constructable.OnConstructionStarted);
			// The filter resolves the drawing from TechId when the event fires, so only this
			// technology's drawing passes; a technology without a drawing lets no drawing event
			// through.
			Subscriber.Enable(user.Drawings.OnAdded, (o) => { var drawing = StaticData.GetDrawingForTechnology(TechId); return drawing != null && o.TypeId == drawing.Id; });
			Subscriber.Enable(user.Drawings.OnRemoved, (o) => { var drawing = StaticData.GetDrawingForTechnology(TechId); return drawing != null && o.TypeId == drawing.Id; });
			Subscriber.Enable(so.ConstructionInfo.Constructable.OnLevelChanged);
		}

		/// <summary>
		/// Leaves the form after a level change, going back or closing depending on the State flag.
		/// </summary>
		private void OnFinish()
		{
			if (CurrentState.OpenPreviousAfterResearch)
			{
				AppViewModel.Forms.OpenPrevious();
			}
			else
			{
				AppViewModel.Forms.Close();
			}
		}

		/// <summary>
		/// Last in-progress flag seen by SetProgress; ResetProgress runs only when the flag flips.
		/// </summary>
		private bool _wasInProgress;

		/// <summary>
		/// Guards the free boost branch of OnBoostClick against repeated clicks until the command
		/// reports back.
		/// </summary>
		private bool _isBoostProcessInProgress;

		/// <summary>
		/// Full rebuild: throws when the app is active without static data or when no State is set,
		/// then rebuilds all blocks.
		/// </summary>
		protected override void Refresh(UserReadContext user)
		{
			if (Model.AppModel.IsActive && StaticData.Current == null)
			{
				throw new InvalidOperationException("Cannot init TechInfo without StaticData");
			}

			if (CurrentState == null)
			{
				throw new InvalidOperationException("CurrentState is null");
			}

			// Resetting to false makes SetProgress reseed StartValue and LeftTime on every full
			// refresh while the object is in progress; an idle object sees no flip and no reset.
			_wasInProgress = false;

			SetTechInfo(user);
		}

		/// <summary>
		/// Lighter update that skips text, tables and drawings; SetPriceData calls SetResourcesData
		/// again when the object is available.
		/// </summary>
		protected override void RefreshOnNormalized(UserReadContext user)
		{
			var so = CurrentState.SceneObjectRef.Get(user);

			SetProgress(user, so);

			SetResourcesData(user, so);
			SetPriceData(user, so);
		}

		/// <summary>
		/// Empties the list properties first, so blocks whose setters return early show no stale
		/// rows.
		/// </summary>
		private void Clear()
		{
			Drawings.Set(null);
			DependedItems.Clear();
			RequiredObjects.Set(null);
		}

		private void SetTechInfo(UserReadContext user)
		{
			Clear();

			var so = CurrentState.SceneObjectRef.Get(user);
			// With no object, everything after Clear is skipped and the scalar properties keep
			// their previous values.
			if (so == null)
			{
				return;
			}

			// The level moved since Subscribe, so the research or upgrade finished while the form
			// was open; the rest of the method still runs after OnFinish.
			if (so.Level != _lastLevel)
			{
				OnFinish();
			}

			TitleText.SetLocalizedValue("forms-techInfo-technology", so.Type.Name);

			SetProgress(user, so);

			SetBoostData(user, so);

			// SetSpecificData must precede SetUpgradeData, and SetDependedData must precede
			// SetPriceData, which reads IsDeveloping to pick its labels.
			SetCommonData(so);
			IsDeveloped.Set(GetIsDeveloped(so));
			SetSpecificData(so);
			SetUpgradeData(so);
			SetDependedData(so);
			SetRequiredObjects(user, so);
			SetPriceData(user, so);

			SetDrawingsData(user, so);
			SetBlackCrystalsInfo(so);

			// Attempts a client-side quest completion only while the user's mail has no first
			// scroll report.
			if (!MailHelper.ContainsFirstScrollReport(user))
			{
				QuestCompletionByClient.TryComplete(user, 
					QuestCompletionByClientCode.OpenAdviser, 
					4);
			}
		}

		/// <summary>
		/// Shows the black crystals note when the object's own price includes black crystals; the
		/// text is localized once, only while it is still empty.
		/// </summary>
		private void SetBlackCrystalsInfo(SceneObject so)
		{
			ShowBlackCrystalsDescription.Set(so.SaleableInfo != null
				&& so.SaleableInfo.Price != null
				&& so.SaleableInfo.Price.BlackCrystals > 0);
			if (ShowBlackCrystalsDescription && string.IsNullOrEmpty(BlackCrystalsDescription.Value))
			{
				BlackCrystalsDescription.SetLocalizedValue("forms-techInfo-blackCrystalsDescription");
			}
		}

		//=====================================================================================================//
		
		private bool GetIsDeveloped(SceneObject so)
		{
			// An object is developed when its level equals the maximum; for example, level 5 of
			// max 5.
			return so.Level == so.MaxLevel;
		}

		private void SetCommonData(SceneObject so)
		{
			Level.SetLocalizedValue("forms-techInfo-level",
				so.Level,
				so.MaxLevel
			);
			TechId.Set(so.Type.Id);
			// A level 0 technology shows its bonus description; any higher level shows the upgrade
			// description.
			CommonDescription.Set(so.Level <= 0 ? so.Type.TechnologyInfo.BonusDescription : so.Type.TechnologyInfo.UpgradeDescription); 
			Description.Set(so.Type.Description);
		}

		/// <summary>
		/// Builds the current and next comparison table for three technology types; for any other
		/// type, SpecificTableItems is left as it was.
		/// </summary>
		private void SetSpecificData(SceneObject so)
		{
			var lz = Localizer.Instance;

			var isCaravansStorageTechnology = so.TypeId == (int)TechnologyType.UnitCaravansStorage
				|| so.TypeId == (int)TechnologyType.UnitCaravansStorageRate;

			var isDynamicMineSpeedTechnology = so.TypeId == (int)TechnologyType.DynamicMinesMiningSpeed;

			_forceDisableDependedBlock = isCaravansStorageTechnology || isDynamicMineSpeedTechnology;

			IsSpecific.Set(isCaravansStorageTechnology);
			ShowDynamicMineInfo.Set(isDynamicMineSpeedTechnology);

			// currentLevelInfo may be null at level 0, so each table guards it.
			var currentLevelInfo = so.Type.TechnologyInfo.GetLevelInfo(so.Level);
			// At max level the next level info may be null, and every Next column then shows 0.
			var nextLevelInfo = so.Type.TechnologyInfo.GetLevelInfo(so.NextLevel);


			switch (so.TypeId)
			{
				case (int)TechnologyType.UnitCaravansStorage:
				{
					SpecificDescription.SetLocalizedValue("forms-techInfo-specific-count-description");
					SpecificPropertyName.SetLocalizedValue("forms-techInfo-specific-count");
					
					SpecificTableItems.Set(new List<TechInfoSpecificTableItemContext.State>()
					{
						new TechInfoSpecificTableItemContext.State()
						{
							PropertyName = lz.Localize("forms-techInfo-specific-count-forUnits"),
							Current = currentLevelInfo == null ? 0 : currentLevelInfo.UnitCountLimitBonus.AttackCount,
							Next = nextLevelInfo == null ? 0 : nextLevelInfo.UnitCountLimitBonus.AttackCount,
						},

						new TechInfoSpecificTableItemContext.State()
						{
							PropertyName = lz.Localize("forms-techInfo-specific-count-forCaravans"),
							Current = currentLevelInfo == null ? 0 : currentLevelInfo.UnitCountLimitBonus.CaravansCount,
							Next = nextLevelInfo == null ? 0 : nextLevelInfo.UnitCountLimitBonus.CaravansCount,
						},

						new TechInfoSpecificTableItemContext.State()
						{
							PropertyName = lz.Localize("forms-techInfo-specific-count-forRecon"),
							Current = currentLevelInfo == null ? 0 : currentLevelInfo.UnitCountLimitBonus.ReconCount,
							Next = nextLevelInfo == null ? 0 : nextLevelInfo.UnitCountLimitBonus.ReconCount,
						},
					});
				} break;

				case (int)TechnologyType.UnitCaravansStorageRate:
				{
					SpecificDescription.SetLocalizedValue("forms-techInfo-specific-orderSize-description");
					SpecificPropertyName.SetLocalizedValue("forms-techInfo-specific-orderSize");

					var data = new List<TechInfoSpecificTableItemContext.State>()
					{
						new TechInfoSpecificTableItemContext.State()
						{
							PropertyName = lz.Localize("forms-techInfo-specific-orderSize-forSector"),
							Current = currentLevelInfo == null ? 0 : currentLevelInfo.ArmySizeLimitBonus.SingleLimit,
							Next = nextLevelInfo == null ? 0 : nextLevelInfo.ArmySizeLimitBonus.SingleLimit,
						},

						new TechInfoSpecificTableItemContext.State()
						{
							PropertyName = lz.Localize("forms-techInfo-specific-orderSize-forLocation"),
							Current = currentLevelInfo == null ? 0 : currentLevelInfo.ArmySizeLimitBonus.SingleLimit,
							Next = nextLevelInfo == null ? 0 : nextLevelInfo.ArmySizeLimitBonus.SingleLimit,
						},

						new TechInfoSpecificTableItemContext.State()
						{
							PropertyName = lz.Localize("forms-techInfo-specific-orderSize-forLocationCooperative"),
							Current = currentLevelInfo == null ? 0 : currentLevelInfo.ArmySizeLimitBonus.CooperativeMineLimit,
							Next = nextLevelInfo == null ? 0 : nextLevelInfo.ArmySizeLimitBonus.CooperativeMineLimit,
						},
					};

					// The dynamic mine row is added only when that feature is enabled in the app
					// settings.
					if (AppModel.Settings.Features.DynamicMines.Enabled)
					{
						data.Add(new TechInfoSpecificTableItemContext.State()
						{
							PropertyName = lz.Localize("forms-techInfo-specific-dynamicMine"),
							Current = currentLevelInfo == null ? 0 : currentLevelInfo.ArmySizeLimitBonus.SingleLimit,
							Next = nextLevelInfo == null ? 0 : nextLevelInfo.ArmySizeLimitBonus.SingleLimit,
						});
					}



					// Emitter rows are built from the current level's list (the next level's at
					// level 0), so the next level's list is indexed by the same positions; the
					// label number is position plus one, for example index 0 shows emitter 1.
					data.AddRange((currentLevelInfo ?? nextLevelInfo).ArmySizeLimitBonus.EmitterLimits.Select((t, i) => new TechInfoSpecificTableItemContext.State() {
						PropertyName = lz.Localize("forms-techInfo-specific-orderSize-forEmitters", i + 1),
						Current = currentLevelInfo == null ? 0 : currentLevelInfo.ArmySizeLimitBonus.EmitterLimits[i],
						Next = nextLevelInfo == null ? 0 : nextLevelInfo.ArmySizeLimitBonus.EmitterLimits[i],
					}));

					// The alliance city row is appended after the emitter rows, so it is always
					// the last row of this table.
					data.Add(new TechInfoSpecificTableItemContext.State()
						{
							PropertyName = lz.Localize("forms-techInfo-specific-orderSize-forAllianceCity"),
							Current = currentLevelInfo == null ? 0 : currentLevelInfo.ArmySizeLimitBonus.AllianceCityLimit,
							Next = nextLevelInfo == null ? 0 : nextLevelInfo.ArmySizeLimitBonus.AllianceCityLimit,
						});


					SpecificTableItems.Set(data);
				} break;

				// These rows carry no property name, and each per-hour speed is cast to int,
				// dropping fractions; for example, 12.9 shows as 12.
				case (int)TechnologyType.DynamicMinesMiningSpeed:
				{
					SpecificPropertyName.SetLocalizedValue("forms-techInfo-specific-dynamicMine-resources");
					SpecificDescription.SetLocalizedValue("forms-techInfo-specific-dynamicMine-description");
					
					SpecificTableItems.Set(new List<TechInfoSpecificTableItemContext.State>()
					{
						new TechInfoSpecificTableItemContext.State()
						{
							Current = currentLevelInfo == null ? 0 : (int)currentLevelInfo.DynamicResourceMiningSpeedPerHour.Uranium,
							Next = nextLevelInfo == null ? 0 : (int)nextLevelInfo.DynamicResourceMiningSpeedPerHour.Uranium,
						},

						new TechInfoSpecificTableItemContext.State()
						{
							Current = currentLevelInfo == null ? 0 : (int)currentLevelInfo.DynamicResourceMiningSpeedPerHour.Biochips,
							Next = nextLevelInfo == null ? 0 : (int)nextLevelInfo.DynamicResourceMiningSpeedPerHour.Biochips,
						},

						new TechInfoSpecificTableItemContext.State()
						{
							Current = currentLevelInfo == null ? 0 : (int)currentLevelInfo.DynamicResourceMiningSpeedPerHour.GoldMoney,
							Next = nextLevelInfo == null ? 0 : (int)nextLevelInfo.DynamicResourceMiningSpeedPerHour.GoldMoney,
						},
					});
				} break;
			}

		}

		/// <summary>
		/// Fills CurrentBonus and NextBonus for upgraded technologies, picking the bonus field and
		/// display format by technology type, then sets the dependent troop.
		/// </summary>
		private void SetUpgradeData(SceneObject so)
		{
			var isUpgrade = so.Level > 0;
			UpgradeOrDevelopingLabel.Set(isUpgrade);

			var currentLevelInfo = so.Type.TechnologyInfo.GetLevelInfo(so.Level);
			var nextLevelInfo = so.Type.TechnologyInfo.GetLevelInfo(so.NextLevel);

			// IsUpgrade needs a level above zero, no forced disable from SetSpecificData, and
			// level info for the current level.
			IsUpgrade.Set(isUpgrade && !_forceDisableDependedBlock && currentLevelInfo != null);
			// False at max level, so next stays null below and NextBonus keeps its previous text.
			ShowNextBonus.Set(so.MaxLevel > so.Level);

			// Returning here leaves DependedUnit and ShowDepended unchanged.
			if (!IsUpgrade.Value)
			{
				return;
			}

			if (currentLevelInfo != null)
			{
				object current = null;
				object next = null;
				string format = null;

				switch (so.TypeId)
				{
					case (int)TechnologyType.Warehouse:
					case (int)TechnologyType.OreSynthesis:
					case (int)TechnologyType.OreEnrichment:
						{
							var bonus = currentLevelInfo.ResourceProductionBonusPerHour;
							// The value from GetAny is passed to the per-hour key; a level without
							// a production bonus leaves current null, so CurrentBonus is not
							// rewritten.
							current = bonus == null ? (object) null : Localizer.Instance.Localize(PerHour, bonus.GetAny());

							if (ShowNextBonus.Value && nextLevelInfo != null)
							{
								var nextBonus = nextLevelInfo.ResourceProductionBonusPerHour;
								next = nextBonus == null 
									? (object)null 
									: Localizer.Instance.Localize(PerHour, nextBonus.GetAny());
							}
						}
						break;

					case (int)TechnologyType.UnitCaravansCapacity:
						{
							var bonus = currentLevelInfo.CaravanCapacityPercent;
							// The shown capacity is the static base capacity plus the level's
							// percent; for example, a base of 100 and a bonus of 25 give 125,
							// printed with ToString since no format is set.
							current = bonus == null
								? null
								: (object) (Model.Gameplay.Static.StaticData.Current.CaravanCapacity
									+ bonus.Value);

							if (ShowNextBonus.Value && nextLevelInfo != null)
							{
								var nextBonus = nextLevelInfo.CaravanCapacityPercent;
								next = nextBonus == null
									? null
									: (object) (Model.Gameplay.Static.StaticData.Current.CaravanCapacity
										+ nextBonus.Value);
							}
						}
						break;

					case (int)TechnologyType.UnitCaravansSpeed:
						{
							var bonus = currentLevelInfo.CaravanSpeed;
							// Speed is shown relative to a base of 100; for example, a bonus of 20
							// is displayed as "120%".
							current = bonus == null ? null : (object)(bonus.Value + 100);

							if (ShowNextBonus.Value && nextLevelInfo != null)
							{
								var nextBonus = nextLevelInfo.CaravanSpeed;
								next = nextBonus == null ? null : (object)(nextBonus.Value + 100);
							}
							format = "{0}%";
						}
						break;

					case (int)TechnologyType.QuestRewardsOre:
						{
							// The stored fraction is scaled to a percentage; for example, 0.15
							// becomes 15, shown as "15%".
							current = currentLevelInfo.DailyQuestsResourceBonuses * 100;
							next = ShowNextBonus.Value && nextLevelInfo != null ? (object)(nextLevelInfo.DailyQuestsResourceBonuses * 100) : null;
							format = "{0}%";
						}
						break;

					case (int)TechnologyType.QuestRewardsBonusItems:
						{
							current = currentLevelInfo.DailyQuestsGemDropRate * 100;
							next = ShowNextBonus.Value && nextLevelInfo != null ? (object)(nextLevelInfo.DailyQuestsGemDropRate * 100) : null;
							format = "{0}%";
						}
						break;

					case (int)TechnologyType.UnitArtificerEnergySpeed:
					case (int)TechnologyType.UnitSapperPowderSpeed:
					case (int)TechnologyType.ImprovedUnitArtificerEnergySpeed:
					case (int)TechnologyType.ImprovedUnitSapperPowderSpeed:
						{
							if (currentLevelInfo.InventoryPowderSpeedBonus != null)
							{
								// FirstOrDefault picks the first nonzero entry; if none exists,
								// the default pair's value is 0 and current stays null.
								var bonus = currentLevelInfo.InventoryPowderSpeedBonus.FirstOrDefault(kv => Math.Abs(kv.Value) > 0);
								if (Math.Abs(bonus.Value) > 0)
								{
									current = bonus.Value;
								}
							}

							if (ShowNextBonus.Value && nextLevelInfo != null)
							{
								var bonus = nextLevelInfo.InventoryPowderSpeedBonus.FirstOrDefault(kv => Math.Abs(kv.Value) > 0);
								if (Math.Abs(bonus.Value) > 0)
								{
									next = bonus.Value;
								}
							}
							// The leading minus shows a reduction; for example, 10 becomes "-
							// 10%".
							format = "- {0}%";
						}
						break;

					case (int)TechnologyType.UnitArtificerDurabilitySpeed:
					case (int)TechnologyType.UnitSapperDustSpeed:
					case (int)TechnologyType.ImprovedUnitArtificerDurabilitySpeed:
					case (int)TechnologyType.ImprovedUnitSapperDustSpeed:
						{
							if (currentLevelInfo.InventoryDustBonus != null)
							{
								var bonus = currentLevelInfo.InventoryDustBonus.FirstOrDefault(kv => Math.Abs(kv.Value) > 0);
								if (Math.Abs(bonus.Value) > 0)
								{
									current = bonus.Value;
								}
							}

							if (ShowNextBonus.Value && nextLevelInfo != null)
							{
								var bonus = nextLevelInfo.InventoryDustBonus.FirstOrDefault(kv => Math.Abs(kv.Value) > 0);
								if (Math.Abs(bonus.Value) > 0)
								{
									next = bonus.Value;
								}
							}
							format = "{0}%";
						}
						break;

					default:
						{
							if (currentLevelInfo.TroopsBonus != null)
							{
								var bonus = currentLevelInfo.TroopsBonus.FirstOrDefault(kv => Math.Abs(kv.Value) > 0);
								// Unlike the inventory cases, a troop table with no nonzero entry
								// sets current to 0, so "0%" is shown.
								current = Math.Abs(bonus.Value) <= 0 ? 0 : bonus.Value;
							}

							if (ShowNextBonus.Value && nextLevelInfo != null && nextLevelInfo.TroopsBonus != null)
							{
								var bonus = nextLevelInfo.TroopsBonus.FirstOrDefault(kv => Math.Abs(kv.Value) > 0);
								next = Math.Abs(bonus.Value) <= 0 ? 0 : bonus.Value;
							}

							format = "{0}%";
						}
						break;
				}

				// Only non-null values are written, so a bonus that resolved to null keeps the
				// text from an earlier refresh.
				SetBonuses(current, next, format);
			}

			// Only the first dependent troop at the current level is shown; with none, the
			// dependent block is hidden.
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

		/// <summary>
		/// Without a format, each value is written with ToString; with one, it goes through
		/// SetWithFormat.
		/// </summary>
		private void SetBonuses(object current, object next = null, string format = null)
		{
			var setContext = string.IsNullOrEmpty(format) ? new Action<StringProperty, object>((p, o) => p.Set(o.ToString())) : ((p, o) => p.SetWithFormat(format, o));

			if (current != null)
			{
				setContext(CurrentBonus, current);
			}

			if (next != null)
			{
				setContext(NextBonus, next);
			}
		}

		private void SetRequiredObjects(UserReadContext user, SceneObject so)
		{
			// RequiredObjects.Set enumerates the lazy sequence, and the block is shown only when
			// at least one row results.
			RequiredObjects.Set(GetRequieredObjects(user, so));
			IsRequirementsBlockAvailable.Set(RequiredObjects.Count > 0);
		}

		/// <summary>
		/// Yields a user-level row first when the level is too low, then each missing object except
		/// this technology's drawing and black-market pack items, which the drawings block and the
		/// buy checks handle.
		/// </summary>
		private IEnumerable<RelatedObjItemContext.State> GetRequieredObjects(UserReadContext user, SceneObject so)
		{
			if (!IsLevelEnough(user, so))
			{
				var state = new RelatedObjItemContext.State();
				// IsLevelEnough is false only when SaleableInfo and a required level both exist,
				// so Value is present here.
				state.RequiredLevel = so.SaleableInfo.RequiredUserLevel.Value;
				yield return state;
			}

			if (so.Buyable.MissingObjects == null)
			{
				yield break;
			}

			foreach (var requiredObject in so.Buyable.MissingObjects)
			{
				if (StaticData.IsDrawingForTechnology(requiredObject.TypeId, so.TypeId)
					|| requiredObject.RequiredType == RequiredType.BlackMarketPackItem)
				{
					continue;
				}

				var state = new RelatedObjItemContext.State();
				state.RequiredObject = requiredObject;
				state.ShowSeparator = false;
				yield return state;
			}
		}

		/// <summary>
		/// True when there is no saleable info, no required level, or the user's level meets it;
		/// for example, required 10 and user level 10 give true.
		/// </summary>
		private bool IsLevelEnough(UserReadContext user, SceneObject so)
		{
			return so.SaleableInfo == null
				|| !so.SaleableInfo.RequiredUserLevel.HasValue
				|| so.SaleableInfo.RequiredUserLevel.Value <= user.Experience.Level;
		}

		/// <summary>
		/// The object is available only with no blocking missing objects, below max level, not
		/// under construction and with enough user level; otherwise experience, time, labels and
		/// buy status keep their previous values.
		/// </summary>
		private void SetPriceData(UserReadContext user, SceneObject so)
		{
			IsAvailable.Set(IsEmptyRequirments(so.Buyable.MissingObjects)
				&& !GetIsDeveloped(so)
				&& !so.ConstructionInfo.ConstructionStartTime.HasValue
				&& IsLevelEnough(user, so));

			if (IsAvailable)
			{
				SaleInfo.Experience.Set(user.Experience.GetPoints(so, true));
				SaleInfo.ConstructionSeconds.Set(FormatHelper.GetDateTimeString(
					new TimeSpan(user.ConstructionData.GetConstructionTicks(so, 0, false)),
					DateFormatModes.Short,
					false,
					false,
					false,
					false));

				// IsDeveloping comes from SetDependedData: research wording when depended items
				// exist, upgrade wording otherwise.
				ExperienceString.SetLocalizedValue(!IsDeveloping ? "forms-techInfo-upgradeExperience" : "forms-techInfo-researchExperience");
				TimeString.SetLocalizedValue(!IsDeveloping ? "forms-techInfo-upgradeTime" : "forms-techInfo-researchTime");

				SetResourcesData(user, so);
				SetBuyStatus(so);
			}
		}

		/// <summary>
		/// True for null or when every missing object is one of the two technology upgrade pack
		/// items, which CheckConstructionAvailability handles at click time; an empty list is also
		/// true, since All holds on no items.
		/// </summary>
		private static bool IsEmptyRequirments(IEnumerable<RequiredObject> missingObjects)
		{
			return missingObjects == null || missingObjects.All(o => o.RequiredType == RequiredType.BlackMarketPackItem && (o.TypeId == (int)BlackMarketPackType.TechnologyWithDrawingUpgradeByResource ||
				o.TypeId == (int)BlackMarketPackType.TechnologyWithDrawingUpgradeWithoutResource));
		}

		/// <summary>
		/// Prices only a real next level, one above the current level and within max; the missing
		/// resources are passed along with the next level's price, and boost data is refreshed
		/// after.
		/// </summary>
		private void SetResourcesData(UserReadContext user, SceneObject so)
		{
			if (so.NextLevel <= so.MaxLevel && so.NextLevel > so.Level)
			{
				var priceInfo = so.Type.SaleableInfo.GetLevelInfo(so.NextLevel);
				var additional = AdditionalResources.GetAdditionalResources(priceInfo);
				SaleInfo.Price.Set(user,
					priceInfo.Price,
					string.Empty,
					so.Buyable.MissingResources,
					0,
					additional,
					null);
				SetBoostData(user, so);
			}
		}

		/// <summary>
		/// Reads the instant boost price in gold; under 0.01 counts as free, and the cast to int
		/// drops fractions, so 12.7 shows as 12.
		/// </summary>
		private void SetBoostData(UserReadContext user, SceneObject so)
		{
			var price = user.Shop.GetInstantObjectBoostPrice(so);
			var cost = price == null ? 0d : price.GoldMoney;
			BoostCost.Set((int)cost);
			FreeBoost.Set(Math.Abs(cost) < 0.01);
			// A boost is forced when the user has bought no time boost items and it is not free;
			// OnBoostClick branches on these two flags.
			ForceBoost.Set(!BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems) && !FreeBoost);
			BoostText.SetLocalizedValue(!FreeBoost ? "forms-techInfo-boost" : "forms-techInfo-freeBoost");
		}

		private void SetBuyStatus(SceneObject so)
		{
			IsUpgradable.Set(so.Buyable.Status == BuyableStatus.CanBeBought);
		}

		#region BUY

		/// <summary>
		/// Builds the buy command and runs it at once only when the checks pass; a failing check
		/// may instead hand the command to a popup as its confirm callback.
		/// </summary>
		public void OnBuyClick()
		{
			var buyCommand = new BuyTechnologyCmd(CurrentState.SceneObjectRef);

			Action callback = buyCommand.Execute;

			// The user read is disposed before the command runs, so the command executes outside
			// this read scope.
			using (var user = AppModel.ReadUser())
			{
				var isCorrect = CheckConstructionAvailability(
					so: CurrentState.SceneObjectRef.Get(user), 
					onOkCallback: callback);

				if (!isCorrect)
				{
					return;
				}
			}

			callback();
		}

		/// <summary>
		/// Returns true only when no check matches; each match opens a popup or message box and
		/// returns false. A missing black-market pack item is checked before any buyable status.
		/// </summary>
		private bool CheckConstructionAvailability(SceneObject so, Action onOkCallback)
		{
			//проверка на нехватку ресурсов
			if (so.Buyable.MissingObjects != null)
			{
				var blackMarketMissingObject = so.Buyable.MissingObjects.FirstOrDefault(o => o.RequiredType == RequiredType.BlackMarketPackItem);
				if (blackMarketMissingObject != null)
				{
					var title = "forms-blackMarketItems_technologyUpgradeHeader";
					if (blackMarketMissingObject.TypeId == (int) BlackMarketPackType.TechnologyWithDrawingUpgradeWithoutResource)
					{
						title = "forms-blackMarketItems_technologyHigherLevelUpgradeHeader";
					}
					var localizedDescription = Localizer.Instance.Localize("forms-formRequirement_technologyUpgrade_description", Localizer.Instance.Localize(title));
					int missingCount;
					using (var user = AppModel.ReadUserOrUseCurrent())
					{
						// Pack items still needed are the required count minus those owned; for
						// example, needing 3 and owning 1 leaves 2.
						missingCount = blackMarketMissingObject.Count - user.BlackMarket.GetPackItemsCount((BlackMarketPackType)blackMarketMissingObject.TypeId);
					}
					var additionalResources = AdditionalResources.GetAdditionalResources((BlackMarketPackType)blackMarketMissingObject.TypeId, missingCount);

					// The confirm callback is passed through, so the buy can proceed from the
					// popup once the missing items are dealt with.
					MiniBankHelper.OpenMissingResourcesPopup(null, additionalResources, null, 0, MissingResourcesMode.VariaResourcesInfo, descriptionText: localizedDescription, onOkCallback: onOkCallback);

					return false;
				}
			}
			//проверка на выполняющуюся связанную технологию
			if (so.Buyable.Status == BuyableStatus.ObjectsOfSameGroupInProgress)
			{
				AppViewModel.Popups.Open(PopupType.ConsutructionAvailability, 
				new ConstructionAvailabilityContext.State()
				{
					CurrentSceneObjectRef = CurrentState.SceneObjectRef,
				});

				return false;
			}
			//проверка на доступность по уровню пользователя
			if (so.Buyable.Status == BuyableStatus.LowUserLevel)
			{
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("controls-upgradeObjectControll-warning-LowUserLevel"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);

				return false;
			}
			//проверка на существующий объект такого же типа
			if (so.Buyable.Status == BuyableStatus.ObjectsLimitReached)
			{
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("controls-upgradeObjectControll-warning-TechnologyHasAlreadyBeenResearched"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);

				return false;
			}
			//проверка других объектов этого типа на максимальный уровень
			if (so.Buyable.Status == BuyableStatus.ExistingObjectsOfSameTypeShouldHaveMaxLevel)
			{
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("controls-upgradeObjectControll-warning-ExistingObjectsOfSameTypeShouldHaveMaxLevel"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);

				return false;
			}
			//проверка на достигнутый лимит на этот тип объекта
			if (so.Buyable.Status == BuyableStatus.ObjectsLimitReached)
			{
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("controls-upgradeObjectControll-warning-ObjectsLimitReached"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);

				return false;
			}
			//проверка на нехватку ресурсов
			if (so.Buyable.Status == BuyableStatus.NotEnoughResources)
			{
				// The popup is offered the full price of the next level, not only the missing
				// part.
				var resources = so.Type.SaleableInfo.GetLevelInfo(so.NextLevel).Price;

				MiniBankHelper.OpenMissingResourcesPopup(
					resources, null, null, 0, MissingResourcesMode.ResourcesPacksOffers, null, onOkCallback);

				return false;
			}
			
			return true;
		}

		#endregion

		#region BOOST

		/// <summary>
		/// Shows drawing parts only for a level 0 technology that is not under construction and has
		/// a drawing type; each part becomes a DrawingContext numbered from 1.
		/// </summary>
		private void SetDrawingsData(UserReadContext user, SceneObject so)
		{
			if (so.Level != 0 || so.ConstructionInfo.ConstructionStartTime.HasValue)
			{
				IsDrawingsBlockAvailable.Set(false);
				return;
			}

			var drawingType = StaticData.GetDrawingForTechnology(so.TypeId);
			if (drawingType == null)
			{
				IsDrawingsBlockAvailable.Set(false);
				return;
			}
			IsDrawingsBlockAvailable.Set(!so.ConstructionInfo.ConstructionStartTime.HasValue);

			var totalPartsCount = drawingType.DrawingInfo.PartsCount;
			var tech = user.Drawings.GetDrawingForTechnology(so.TypeId);
			// A user without this drawing counts 0 collected parts, and every part context is
			// marked not collected.
			var partsCount = tech != null ? tech.DrawingInfo.PartsCollected : 0;
			DrawingsCount.SetLocalizedValue("forms-techInfo-drawingsCount", partsCount,
				totalPartsCount);
			var list = new List<DrawingContext>();
			for (int i = 0; i < totalPartsCount; i++)
			{
				var context = new DrawingContext().Set(
					type: so.Type, 
					isCollected: tech != null && tech.DrawingInfo.DrawingParts[i] > 0,
					partNumber: i + 1);

				list.Add(context);
			}
			Drawings.Set(list);

			// The description key switches when buying a drawing part costs black crystals.
			var hasBC = drawingType.DrawingInfo.PricePerPart.BlackCrystals > 0;
			DrawingInfo.SetLocalizedValue(!hasBC 
				? "forms-TechInfoForm-descriptionContainer-drawingInfo" 
				: "forms-TechInfoForm-descriptionContainer-blackCrystalDrawingInfo");
		}

		/// <summary>
		/// Lists the requirements that a level 0 technology depends on, sorted, and sets
		/// IsDeveloping when any remain; at any other level, DependedItems stays empty from Clear.
		/// </summary>
		private void SetDependedData(SceneObject so)
		{
			var technologiesRequired = StaticData.GetDepenedRequireds(so.Type);
			// Reuses the sequence when it is already a List, so it is enumerated only once.
			var technologiesRequiredList = technologiesRequired as List<RequiredObject> ?? technologiesRequired.ToList();

			if (so.Level != 0 || technologiesRequiredList.Count <= 0)
			{
				IsDeveloping.Set(false);
				return;
			}

			if (so.TypeId == (int)TechnologyType.UnitBuilders)
			{
				// For builders, only the first static requirement is kept.
				technologiesRequiredList = new List<RequiredObject>() { technologiesRequiredList[0] };
			}

			var sortedList = RequiredObjectsContext.GetRequiredObjList(technologiesRequiredList, false).ToList();
			sortedList.Sort(DependedItemsComparer);
			DependedItems.Set(sortedList);
			IsDeveloping.Set(sortedList.Count != 0);
		}

		/// <summary>
		/// Sorts unknown types first, then technologies, troops and buildings, and orders by id
		/// within a category; for example, a technology before a building returns -1.
		/// </summary>
		private int DependedItemsComparer(RelatedObjItemContext.State stateOne, RelatedObjItemContext.State stateTwo)
		{
			var typeOne = StaticData.GetObjectType(stateOne.RequiredObject.TypeId);
			var typeTwo = StaticData.GetObjectType(stateTwo.RequiredObject.TypeId);

			if (typeOne == null)
			{
				return -1;
			}
			if (typeTwo == null)
			{
				return 1;
			}

			if ((typeOne.IsBuilding && typeTwo.IsBuilding)
				|| (typeOne.IsTroop && typeTwo.IsTroop)
				|| (typeOne.IsTechnology && typeTwo.IsTechnology))
			{
				return typeOne.Id.CompareTo(typeTwo.Id);
			}

			return
				typeOne.IsBuilding ? 1 :
					typeTwo.IsBuilding ? -1 :

					typeOne.IsTroop ? 1 :
						typeTwo.IsTroop ? -1 :

						typeOne.IsTechnology ? 1 :
						typeTwo.IsTechnology ? -1 :

							0;
		}

		/// <summary>
		/// Updates cancel visibility, progress visibility and remaining time; the timer is reseeded
		/// only when the in-progress flag flips.
		/// </summary>
		public void SetProgress(UserReadContext user, SceneObject so)
		{
			var isInProgress = so.ConstructionInfo.IsInProgress;

			ShowCancel.Set(user.Shop.GetCancelTimeLeftSeconds(so).HasValue);

			ProgressVisibility.Set(isInProgress);

			if (_wasInProgress != isInProgress)
			{
				ResetProgress(user);
				_wasInProgress = isInProgress;
			}

			// The duration is shown only when construction started and at least one second
			// remains; for example, 0.6 seconds left hides it.
			if (so.ConstructionInfo.ConstructionStartTime.HasValue
				&& so.ConstructionInfo.LeftTime != null && so.ConstructionInfo.LeftTime.Value.TotalSeconds >= 1)
			{
				ShowDuration.Set(true);
				DevelopTime.Set(FormatHelper.GetDateTimeString(so.ConstructionInfo.LeftTime.Value, DateFormatModes.Short, true, false, false, false));
			}
			else
			{
				ShowDuration.Set(false);
			}
		}

		/// <summary>
		/// Seeds the progress bar from the object's progress percentage and remaining seconds, or
		/// resets it to zero with infinite time when either value is missing.
		/// </summary>
		private void ResetProgress(UserReadContext user)
		{
			var so = CurrentState.SceneObjectRef.Get(user);
			if (so.ConstructionInfo.LeftTime != null 
				&& so.ConstructionInfo.Progress != null)
			{
				StartValue.Set(so.ConstructionInfo.Progress.Value / 100f);
				LeftTime.Set((float)so.ConstructionInfo.LeftTime.Value.TotalSeconds);
			}
			else
			{
				StartValue.Set(0);
				LeftTime.Set(float.PositiveInfinity);
			}
		}

		/// <summary>
		/// A free boost runs the command directly; a forced boost goes through the purchase check
		/// first; otherwise, with time boost items available, it opens the boost form.
		/// </summary>
		public void OnBoostClick()
		{
			if (FreeBoost)
			{
				// при очень быстром нажатии можно накликать несколько ускорений, что бы избежать этого, делаем это
				if (_isBoostProcessInProgress)
				{
					return;
				}

				// The flag is cleared in both the cancel-or-error and the finished callbacks, so a
				// failed boost still re-enables the button.
				_isBoostProcessInProgress = true;

				new BuyTechnologyBoostCmd(CurrentState.SceneObjectRef, null)
					.IfCancelledOrError(_ =>
					{
						_isBoostProcessInProgress = false;
					})
					.IfFinished(_ =>
					{
						_isBoostProcessInProgress = false;
					})
					.Execute();
			}
			else if (ForceBoost.Value)
			{
				using (var user = AppModel.ReadUser())
				{
					var so = CurrentState.SceneObjectRef.Get(user);
					var price = user.Shop.GetInstantObjectBoostPrice(so);
					var cmd = new BuyTechnologyBoostCmd(CurrentState.SceneObjectRef, null);
					// The boost command runs only through the purchase check's confirm callback,
					// with the price read when the click happens.
					MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
					{
						Price = price,
						OnOkCallback = cmd.Execute,
					});
				}
			}
			else
			{
				AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(CurrentState.SceneObjectRef));
			}
		}

		#endregion

		#region CANCEL

		/// <summary>
		/// Marks the form dirty both when the cancel command starts and when it finishes.
		/// </summary>
		public void OnCancelClick()
		{
			var cancelCmd = new CancelBuyCmd(CurrentState.SceneObjectRef);

			cancelCmd.IfFinished(_ =>
			{
				MarkAsDirty();
			}).IfStarting(_ =>
			{
				MarkAsDirty();
			}).Execute();
		}

		#endregion
	}
}
