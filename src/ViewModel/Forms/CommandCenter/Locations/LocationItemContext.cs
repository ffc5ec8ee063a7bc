/*
 * Builds the view-model for one mine row in the command center's locations list. A row can be
 * filled from a full Location, from a LocationNote, or by copying another row. Each Set overload
 * clears the other source, so exactly one of Location and LocationNote is non-null, and the action
 * handlers read whichever is set. The row fills its display properties and hands the same source
 * to LocationProgress. The callbacks open the troop info or troop sending forms aimed at the
 * negated location id, ask before jumping to the map, or send a collect command and refill the row
 * when it succeeds. Subclasses change the behavior through the protected constructor and the
 * virtual hooks.
 */
using System;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Locations.Mines;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Forms.TroopsInfo;
using Assets.ViewModel.Forms.TroopsSending;
using Assets.ViewModel.Popups;
using Assets.Model.Base.Gameplay.Map;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Base.Forms.CommandCenter.Locations;

namespace Assets.ViewModel.Forms.CommandCenter.Locations
{
    /// <summary>
    /// Implements the three settable interfaces through the three public Set overloads, which fill
    /// the row from a location, a note or another row.
    /// </summary>
    public class LocationItemContext : SimpleContext, ISettableContext2<Location>, ISettableContext2<LocationNote>, ISettableContext2<LocationItemContext>
    {
        #region Properties
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty MapPos = new StringProperty();
        public readonly StringProperty Distance = new StringProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly StringProperty GeneralResources = new StringProperty();
        public readonly StringProperty ProductionSpeed = new StringProperty();
        public readonly IntProperty Picture = new IntProperty();
        public readonly ResourcesContext Resources = new ResourcesContext();
        public readonly BoolProperty IsUserOwner = new BoolProperty();
        public readonly BoolProperty IsOtherUserOwner = new BoolProperty();
        public readonly AvatarContext AvatarContext = new AvatarContext();


        public readonly StringProperty Status = new StringProperty();
        public readonly StringProperty Garrison = new StringProperty();
        public readonly StringProperty StopTime = new StringProperty();

        public readonly LocationProgressBaseContext LocationProgress;
        public readonly IntProperty ResourceType = new IntProperty();
        #endregion

        /// <summary>
        /// Set only by Set(user, Location); it is cleared to null when a note fills the row.
        /// </summary>
        public Location Location { get; private set; }
        /// <summary>
        /// Set only by Set(user, LocationNote); it is cleared to null when a full location fills
        /// the row.
        /// </summary>
        public LocationNote LocationNote { get; private set; }
        /// <summary>
        /// The full location behind the row; null for a row filled from a note.
        /// </summary>
        public UserRef<Location> LocationRef { get; private set; }
        /// <summary>
        /// Id of the location or note the row shows.
        /// </summary>
        public long LocationId { get; private set; }
        /// <summary>
        /// Stays null unless SetUnitIdToOpen is called. It is passed as UnitId when the troop info
        /// form opens.
        /// </summary>
        private long? _unitIdToOpen;

        public LocationItemContext()
            : this(new LocationProgressContext())
        {
        }

        /// <summary>
        /// Subclasses hand in the progress context that suits their kind of mine.
        /// </summary>
        protected LocationItemContext(LocationProgressBaseContext progress)
        {
            LocationProgress = progress;
        }

        #region Setting
        /// <summary>
        /// Refills this row from the other row's source, preferring its Location. If both are null,
        /// nothing changes. The other row's unit id to open is not copied.
        /// </summary>
        public void Set(UserReadContext user, LocationItemContext value)
        {
            if (value.Location != null)
            {
                Set(user, value.Location);
            }
            else if (value.LocationNote != null)
            {
                Set(user, value.LocationNote);
            }
        }

        /// <summary>
        /// Fills the row for a mine backed by a full Location; the garrison shows zero when the
        /// user has no units at this location.
        /// </summary>
        public virtual void Set(UserReadContext user, Location location)
        {
            Location = location;
            LocationNote = null;
            LocationRef = new UserRef<Location>(user, location);
            LocationId = location.Id;

            Name.Set(Location.GameData.Name);
            SetMapPosition(Location.GameData.MapPos);
            SetInfo(user, Location);

            // With no user map position, the distance text is empty. Otherwise the distance is
            // rounded up before it is localized, so 12.3 is shown as 13.
            double distance = user.MapPos == null ? 0 : UnitWrapperReadOnly.GetDistance(user.MapPos, Location.GameData.MapPos);
            Distance.Set(user.MapPos == null ? string.Empty : Localizer.Instance.Localize("forms-radar-rangeValue", Math.Ceiling(distance)));

            LocationProgress.Set(LocationRef);
            // Only a location whose occupant id is present and equals this user's id counts as
            // owned. IsOtherUserOwner, AvatarContext and Status are filled only on the note path.
            IsUserOwner.Set(Location.GameData.OccupantUserId == user.Id && Location.GameData.OccupantUserId.HasValue);

            // The total comes from the mine data and the remaining amount from the user's
            // locations, unrounded. SetResource shows them as remaining over total.
            SetResource(Location.GameData.MineData.TypeId, Location.GameData.MineData.ResourceTotal, user.Locations.GetMineRemainingResources(Location));

            // Takes the id from the argument, which equals Location.Id set above.
            SetGarrisonInfo(user, location.Id);
        }

        public virtual void Set(UserReadContext user, LocationNote locationNote)
        {
            Location = null;
            LocationNote = locationNote;
            // A note has no full location behind it, so the reference is reset to its default.
            LocationRef = default(UserRef<Location>);
            LocationId = locationNote.Id;

            Name.Set(LocationNote.Name);
            SetMapPosition(LocationNote.MapPos);
            // Hourly output for a note comes from AppModel.LocationNotes rather than from the
            // user, rounded up.
            SetInfo(LocationNote.MineInfo.TypeId, Math.Ceiling(AppModel.LocationNotes.GetMineResourcePerHour(LocationNote)));

            double distance = user.MapPos == null ? 0 : UnitWrapperReadOnly.GetDistance(user.MapPos, LocationNote.MapPos);
            Distance.Set(user.MapPos == null ? string.Empty : Localizer.Instance.Localize("forms-radar-rangeValue", Math.Ceiling(distance)));
            LocationProgress.Set(LocationNote);
            // A note is never marked as owned by this user, so the branch below always runs for
            // notes.
            IsUserOwner.Set(false);
            
            if (!IsUserOwner)
            {
                if (LocationNote.OccupantUserId != null)
                {
                    IsOtherUserOwner.Set(true);
                    var ownerId = LocationNote.OccupantUserId.Value;
                    // Looks up the occupant's user note by id. The avatar and the sector name both
                    // come from it.
                    var hasUserNote = AppModel.UserNotes[ownerId];
                    AvatarContext.Set(hasUserNote);
                    const string sectorNameColor = "FFE5AE";
                    // Wraps the sector name in a color tag, giving "[FFE5AE]" + name + "[-]",
                    // which is inserted into the localized status text.
                    string playerName =  string.Format("[{0}]{1}[-]", sectorNameColor, hasUserNote.SectorName);
                    Status.Set(Localizer.Instance.Localize("forms-radar-occupiedBy", playerName));
                }
                else
                {
                    IsOtherUserOwner.Set(false);
                    Status.SetLocalizedValue("forms-radar-isNotOccupied");
                }
            }

            // On the note path the remaining amount is floored, unlike the full-location path.
            SetResource(LocationNote.MineInfo.TypeId, LocationNote.MineInfo.ResourceTotal, Math.Floor(AppModel.LocationNotes.GetMineRemainingResources(LocationNote)));
        }
        #endregion

        /// <summary>
        /// Level and hourly output of a mine backed by a full location.
        /// </summary>
        protected virtual void SetInfo(UserReadContext user, Location location)
        {
            // Rounds the hourly output up, so 7.2 per hour is shown as 8.
            SetInfo(location.GameData.MineData.TypeId, Math.Ceiling(user.Locations.GetMineResourcePerHour(location)));
        }

        protected void SetInfo(int typeId, double resourcePerHour)
        {
            // The level comes from the static mine type for typeId, not from the location itself.
            Level.Set(StaticData.Current.MineData.GetMineType(typeId).Level);
            string unitsPerHour = Localizer.Instance.Localize("forms-commandCenter-locationsMeasureUnitsPerHour");
            // Shows the rate followed by a space and the localized per-hour unit text.
            ProductionSpeed.Set(string.Format("{0} {1}", resourcePerHour, unitsPerHour));
        }

        /// <summary>
        /// The mineInfo argument is the mine's resource total and count is the remaining amount. A
        /// mine type without a resource type returns early and leaves Picture, ResourceType and
        /// Resources as they were.
        /// </summary>
        protected virtual void SetResource(int typeId, double mineInfo, double count)
        {
            MineType mineType = StaticData.Current.MineData.GetMineType(typeId);
            if (!mineType.ResourceType.HasValue) return;
            Picture.Set((int)mineType.Kind);
            ResourceType.Set((int)mineType.ResourceType);
            // A total of 5000 gives " / 5000", which is passed to Resources alongside the
            // remaining amount.
            string resourceTotal = string.Format(" / {0}", mineInfo);

            if (mineType.ResourceType != null)
                switch (mineType.ResourceType.Value)
                {
                    case ResourceTypeId.GoldMoney:
                        Resources.Set(new Resources(count, 0, 0, 0, 0, 0), resourceTotal);
                        break;
                    case ResourceTypeId.Money:
                        Resources.Set(new Resources(0, count, 0, 0, 0, 0), resourceTotal);
                        break;
                    case ResourceTypeId.Uranium:
                        Resources.Set(new Resources(0, 0, count, 0, 0, 0), resourceTotal);
                        break;
                    case ResourceTypeId.Titanite:
                        Resources.Set(new Resources(0, 0, 0, count, 0, 0), resourceTotal);
                        break;
                }
        }

        protected void SetGarrisonInfo(UserReadContext user, long id)
        {
            // Locations without this user's units have no entry in the map and show an empty
            // garrison.
            var inLocationUnits = user.Units.FindInLocationUnits();
            if (!inLocationUnits.ContainsKey(id))
            {
                Garrison.Set(Localizer.Instance.Localize("forms-radar-garrison", 0));
                return;
            }
            var troops = inLocationUnits[id].TroopsPayload.Troops;
            // The garrison figure shown is Capacity() of the troops stationed at this location.
            var value = troops.Capacity();
            Garrison.Set(Localizer.Instance.Localize("forms-radar-garrison", value));
        }

        protected void SetGeneralResources(double total)
        {
            // The total is floored, so 1234.7 is shown as "/1234".
            GeneralResources.Set(String.Format("/{0}", Math.Floor(total)));
            
        }

        /// <summary>
        /// Returns this row so the call can be chained after ContextUtils.Make, as LocationsContext
        /// does.
        /// </summary>
        public LocationItemContext SetUnitIdToOpen(long unitId)
        {
            _unitIdToOpen = unitId;
            return this;
        }

        #region Set

        /// <summary>
        /// A missing position shows "??" for both coordinates. The text has the form "&lt;X
        /// label&gt; 10; &lt;Y label&gt; 20".
        /// </summary>
        private void SetMapPosition(MapPos mapPos)
        {
            var xPos = "??";
            var yPos = "??";
            if (mapPos != null)
            {
                xPos = mapPos.X.ToString(string.Empty);
                yPos = mapPos.Y.ToString(string.Empty);
            }
            MapPos.Set(string.Format("{0} {1}; {2} {3}", Localizer.Instance.Localize("forms-common-mapPosX"), xPos, Localizer.Instance.Localize("forms-common-mapPosY"), yPos));
        }

        #endregion

        #region Action
        public void OnOpenCallback()
        {
            // Ignores the click while the model is inactive.
            if (!AppModel.IsActive) return;

            var locationId = Location != null ? Location.Id : LocationNote.Id;
            // The read context is disposed before the form opens. The form only opens when this
            // user has units at the location.
            using (var user = AppModel.ReadUser())
            {
                if (!user.Units.FindInLocationUnits().ContainsKey(locationId)) return;
            }

            AppViewModel.Forms.Open(FormType.TroopsInfo, GetTroopsStateToOpen(locationId));
        }

        /// <summary>
        /// Troop info for this user's reinforcements at the location with the given id.
        /// </summary>
        protected virtual TroopsInfoContext.State GetTroopsStateToOpen(long id)
        {
            // The target is the negated location id, the same convention DoAction uses. Only this
            // user's troops in another sector are listed.
            return new TroopsInfoContext.State
            {
                OwnerId = AppModel.UserId,
                OrderId = TroopsOrderId.Reinforcement,
                TargetId = -id,
                UnitId = _unitIdToOpen,
                FilterCategory = TroopsFilterCategories.ThisUserInOtherSector
            };
        }

        /// <summary>
        /// Goes through the virtual OnAttack so a kind of mine can change the order. The default
        /// order is occupation.
        /// </summary>
        public void OnAttackCallback()
        {
            OnAttack();
        }

        protected virtual void OnAttack()
        {
            DoAction(TroopsOrderId.Occupation);
        }
        
        public void OnDefenceCallback()
        {
            DoAction(TroopsOrderId.Reinforcement);
        }
        
        public void OnReconCallback()
        {
            DoAction(TroopsOrderId.Intelligence);
        }
        
        /// <summary>
        /// Opens the troop sending form for all of this user's troops, with the negated location id
        /// as target. The state passes through UpdateParameters first, so subclasses can extend it.
        /// </summary>
        public void DoAction(TroopsOrderId orderId)
        {
            if (!AppModel.IsActive) return;
            var locationId = Location != null ? Location.Id : LocationNote.Id;
            AppViewModel.Forms.Open(FormType.TroopsSendingForm, UpdateParameters(new TroopsSendingContext.State
                                                           {
                                                               FilterSettings = new TroopsFilterHelper.FilterSettings { OwnerId = AppModel.UserId, TargetId = -locationId },
                                                               Filter = new TroopsFilterHelper.Filter { CategoryFilter = TroopsFilterCategories.ThisUserAll },
                                                               OrderId = orderId
                                                           }));
        }

        /// <summary>
        /// Lets a kind of mine add its own details to the troop sending state.
        /// </summary>
        protected virtual TroopsSendingContext.State UpdateParameters(TroopsSendingContext.State state)
        {
            return state;
        }
        
        public void CollectMineResources()
        {
            if (!AppModel.IsActive) return;

            if (!AppModel.IsActive) return;
            // Works only on the full Location. When the command succeeds, the row is refilled from
            // fresh user data through the virtual Set, after checking again that the model is
            // still active.
            new CollectMineResourcesCmd(Location).IfOk(cmd =>
            {
                if (!AppModel.IsActive) return;
                using (UserReadContext user = AppModel.ReadUser())
                {
                    Set(user, Location);
                }
            }).Execute();
        }

        public void OnGoTo()
        {
            // Asks a yes/no question. Only Yes opens the map at the mine's position in normal
            // state and then closes the current form.
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize(GetOnGoString()), DialogResult.Yes | DialogResult.No, true,
                                             (result) =>
                                             {
                                                 if (result != DialogResult.Yes) return;
                                                 AppViewModel.MainScene.OpenMap(Location != null ? Location.GameData.MapPos : LocationNote.MapPos, GlobalMapContext.GlobalMapStates.Normal);
                                                 AppViewModel.Forms.Close();
                                             });
        }

        /// <summary>
        /// Localization key of the question asked before going to the mine on the map.
        /// </summary>
        protected virtual string GetOnGoString()
        {
            return "controls-mineLocationAvatarPrefab-goToMapAlert";
        }
        #endregion
    }
}
