/*
 * Fills the header properties of a troops info view from a filter settings bundle: a name, a
 * formatted map position, owner text, an avatar, a flag for whether the current user owns the
 * troops, and an order index. Set is the entry point. It takes the ally path or the map-object
 * path depending on the filter category, and both paths read user, location or raid data. It then
 * derives the order index from the unit, if one is found, and from the given order id otherwise. A
 * missing note returns early and keeps the values from the earlier call instead of clearing them.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification
{
    public class TroopsInfoHeaderContext : SimpleContext
    {
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty MapPos = new StringProperty();
        public readonly StringProperty OwnerText = new StringProperty();
        public readonly BoolProperty IsUserOwner = new BoolProperty();
        public readonly AvatarExtendedContext AvatarContext = new AvatarExtendedContext();

        /// <summary>
        /// Holds the UnitOrderId value cast to int, as set at the end of Set.
        /// </summary>
        public readonly IntProperty TroopsOrderIdIndex = new IntProperty();

        /// <summary>
        /// Without a target id the method returns before touching any property, so the whole
        /// header, order index included, keeps what the previous call set.
        /// </summary>
        public void Set(UserReadContext user, Params data)
        {
            TroopsFilterHelper.FilterSettings troopsData = data.TroopsData;

            if (!troopsData.TargetId.HasValue)
                return;

            if (UnitHelper.IsAllyTroopsCategory(data.FilterCategory))
            {
                SetAllyUnitHeaderInfo(troopsData.OwnerId);
            }
            else
            {
                SetHeaderInfo(user, troopsData.MapObjTypeId, troopsData.TargetId.Value, data.LoadLocations,
                    troopsData.OwnerId);
            }

            // A UnitId that matches no unit falls through to the OrderId path, just as a missing
            // UnitId does.
            Unit unit = troopsData.UnitId == null ? null : user.Units.GetUnit(troopsData.UnitId.Value);
            UnitOrderId index = unit == null
                ? UnitHelper.GetOrderIdIndex(data.OrderId)
                : UnitHelper.GetUnitOrderIdIndex(unit);

            TroopsOrderIdIndex.Set((int) index);
        }

        /// <summary>
        /// When a location note is absent, loadLocations is invoked if given and the method returns
        /// without reaching the owner lines. OwnerText and IsUserOwner then keep their earlier
        /// values.
        /// </summary>
        private void SetHeaderInfo(UserReadContext user, MapObjectTypeId mapObjTypeId, long targetId
            , Action loadLocations, long? ownerId)
        {
            switch (mapObjTypeId)
            {
                case MapObjectTypeId.UserOrLocation:
                    // Negative ids denote locations: a target of -42 reads LocationNotes[42].
                    // Math.Abs throws OverflowException for long.MinValue.
                    if (targetId < 0)
                    {
                        LocationNote locationNote = AppModel.LocationNotes[Math.Abs(targetId)];

                        if (locationNote == null)
                        {
                            if (loadLocations != null)
                                loadLocations();
                            return;
                        }

                        Name.Set(LocationsHelper.GetLocationName(locationNote));
                        MapPos.Set(GetFormatedMapPosString(locationNote.MapPos));
                        AvatarContext.Set(locationNote);
                    }
                    else
                    {
                        // When the target is the current user and an owner is given, the owner's
                        // note is shown instead. For example, a target equal to AppModel.UserId
                        // with owner 7 reads UserNotes[7].
                        long userId = targetId == AppModel.UserId && ownerId != null
                            ? ownerId.Value
                            : targetId;

                        UserNote userNote = AppModel.UserNotes[userId];

                        // This early return also skips the IsUserOwner and OwnerText updates
                        // below.
                        if (userNote == null)
                            return;

                        Name.Set(userNote.SectorName);
                        MapPos.Set(GetFormatedMapPosString(userNote.MapPos));
                        AvatarContext.Set(userNote);
                    }
                    break;

                case MapObjectTypeId.RaidLocation:
                    RaidLocation raidLocation = user.Raids[targetId];

                    if (raidLocation == null)
                        return;

                    Name.Set(raidLocation.Type.Name);
                    MapPos.Set(GetFormatedMapPosString(raidLocation.MapPos));
                    AvatarContext.Set(raidLocation);
                    break;
            }

            // True only when an owner id is present and equals AppModel.UserId.
            IsUserOwner.Set(ownerId.HasValue && ownerId == AppModel.UserId && ownerId != null);
            OwnerText.Set(ownerId == null ? string.Empty : UnitHelper.GetUnitOwnerText(ownerId.Value));
        }

        private static string GetFormatedMapPosString(MapPos mapPos)
        {
            // X 12 and Y -3 give "x: 12; y: -3"; a null position gives the question-mark
            // placeholder.
            return mapPos == null ? "x: ??; y: ??" : string.Format("x: {0}; y: {1}", mapPos.X, mapPos.Y);
        }

        /// <summary>
        /// Unlike SetHeaderInfo, this path never sets IsUserOwner. Its null-owner branch clears the
        /// three text fields but leaves the avatar as it was.
        /// </summary>
        private void SetAllyUnitHeaderInfo(long? ownerId)
        {
            if (ownerId == null)
            {
                Name.Set(string.Empty);
                OwnerText.Set(string.Empty);
                MapPos.Set(string.Empty);
                return;
            }

            UserNote userNote = AppModel.UserNotes[ownerId.Value];

            if (userNote == null)
                return;

            MapPos mapPos = userNote.MapPos;
            AvatarContext.Set(userNote);
            Name.Set(userNote.SectorName);
            OwnerText.Set(UnitHelper.GetUnitOwnerText(ownerId.Value));
            // Same output as GetFormatedMapPosString, written inline.
            MapPos.Set(mapPos == null ? "x: ??; y: ??" : string.Format("x: {0}; y: {1}", mapPos.X, mapPos.Y));
        }

        /// <summary>
        /// OrderId is used for the order index only when no unit is found. LoadLocations may be
        /// null and is called only for a missing location note.
        /// </summary>
        public struct Params
        {
            public TroopsFilterHelper.FilterSettings TroopsData;
            public TroopsOrderId OrderId;
            public Action LoadLocations;
            public TroopsFilterCategories FilterCategory;
        }
    }
}
