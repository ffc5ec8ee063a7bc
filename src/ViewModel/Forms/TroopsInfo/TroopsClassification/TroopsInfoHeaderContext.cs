/*
 * Fills only the header of a troops panel: the name, map position and avatar of a location note,
 * user note or raid, plus an owner label and the order index. Set takes all its input from Params,
 * and a filled TroopsData.TargetId overrides the target fields before the header is built. Loading
 * missing locations is left to a callback that the caller supplies.
 */
using System;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using UnitHelper = Assets.ViewModel.Base.Common.Misc.UnitHelper;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.TroopsInfo.TroopItem;
using Assets.Model.Base.Gameplay.Map;

namespace Assets.ViewModel.Forms.TroopsInfo.TroopsClassification
{
    public class TroopsInfoHeaderContext : SimpleContext
    {
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty MapPos = new StringProperty();
        public readonly BoolProperty IsMineLocation = new BoolProperty();
        public readonly StringProperty OwnerText = new StringProperty();
        public readonly BoolProperty OwnerTextVisibility = new BoolProperty();
        public readonly AvatarExtendedContext AvatarContext = new AvatarExtendedContext();
        public readonly IntProperty LocationAvatarId = new IntProperty();
        public readonly IntProperty TroopsOrderIdIndex = new IntProperty();
        public readonly BoolProperty IsLoading = new BoolProperty();

        public void Set(UserReadContext user, Params data)
        {
            // Callers of the later version pass the target as TroopsData.
            if (data.TroopsData.TargetId.HasValue)
            {
                // data is a copy of the caller's struct, so these overrides stay local to this
                // call.
                data.MapObjype = data.TroopsData.MapObjTypeId;
                data.TargetId = data.TroopsData.TargetId.Value;
                data.UnitId = data.TroopsData.UnitId;
            }
            SetHeaderInfo(user, data.MapObjype, data.TargetId, data.LoadLocations);
            // The owner label is hidden while troops are being sent.
            OwnerTextVisibility.Set(!data.IsTroopsSending);
            var unit = data.UnitId != null ? user.Units.GetUnit((long)data.UnitId) : null;
            // A unit that is found supplies its own order index. Otherwise OrderId is used.
            TroopsOrderIdIndex.Set((int)(unit != null
                ? UnitHelper.GetUnitOrderIdIndex(unit)
                : UnitHelper.GetOrderIdIndex(data.OrderId)));
        }

        private void SetHeaderInfo(UserReadContext user, MapObjectTypeId mapObjTypeId, long id, Action loadLocations)
        {
            var name = string.Empty;
            MapPos pos = null;
            switch (mapObjTypeId)
            {
                case MapObjectTypeId.UserOrLocation:
                    if (id < 0)
                    {
                        var loc = AppModel.LocationNotes[Math.Abs(id)];
                        if (loc == null)
                        {
                            // With a null callback the header simply stays as it was. With a
                            // callback, the caller decides how to reload and refresh.
                            if (loadLocations != null) loadLocations();
                            return;
                        }
                        name = loc.Name;
                        pos = loc.MapPos;
                        AvatarContext.Set(loc);
                    }
                    else
                    {
                        var userNote = AppModel.UserNotes[id];
                        if (userNote == null) return;
                        // The owner label here compares the note's own id with the current user's
                        // id.
                        SetOwnerText(id);
                        name = userNote.SectorName;
                        pos = userNote.MapPos;
                        AvatarContext.Set(userNote);
                    }
                    break;
                case MapObjectTypeId.RaidLocation:
                    var raid = user.Raids[id];
                    if (raid == null) return;
                    name = raid.Type.Name;
                    pos = raid.MapPos;
                    AvatarContext.Set(raid);
                    break;
            }
            Name.Set(name);
            // A missing position becomes question marks. The outer Format has no arguments and
            // changes nothing.
            MapPos.Set(string.Format(pos != null ? string.Format("x: {0}; y: {1}", pos.X, pos.Y) : "x: ??; y: ??", new object[0]));
            // Negative ids (location notes) and raids count as the player's own.
            IsMineLocation.Set(id < 0 || mapObjTypeId == MapObjectTypeId.RaidLocation);
        }

        private void SetOwnerText(long userIs)
        {
            // Picks one of two localization keys, and the localized text is then wrapped in
            // parentheses.
            var loc = userIs == AppModel.UserId ? "forms-troopsInfo-yoursUnit" : "forms-troopsInfo-alienUnit";
            OwnerText.Set(string.Format("({0})", Localizer.Instance.Localize(loc)));
        }

        /// <summary>
        /// TargetId, MapObjype and UnitId are ignored whenever TroopsData.TargetId has a value.
        /// </summary>
        public struct Params
        {
            public TroopsFilterHelper.FilterSettings TroopsData;
            public MapObjectTypeId MapObjype;
            public long TargetId;
            public TroopsOrderId OrderId;
            public long? UnitId;
            public bool IsTroopsSending;
            public Action LoadLocations;
        }
    }
}
