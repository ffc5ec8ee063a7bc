/*
 * Builds the display state for one troop unit listed at the front, and opens the matching troop
 * form when the row is clicked. Set stores the owner, target and unit ids and the order. It then
 * fills the name, map position, avatar and user note from the cached location notes or user notes.
 * A negative target id stands for a location, looked up by its absolute value, and any other id
 * stands for a user. OnOpenCallback reuses the stored ids and the emitter flag found during Set.
 * Set must therefore run before the row is opened.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.TroopsInfo;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.CommandCenter.UnitsAtFront
{
    public class UnitAtFrontContext : SimpleContext
    {
        private long _ownerId;
        private long _targetUserId;
        private long _unitId;
        /// <summary>
        /// True only when the target location's note has TowerInfo. The flag is passed as IsEmitter
        /// to whichever troop form opens.
        /// </summary>
        private bool _isEmitterSquad;

        public readonly UserNoteContext User = new UserNoteContext();

        public readonly IntProperty OrderId = new IntProperty();

        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty MapPos = new StringProperty();
        public readonly BoolProperty IsMineLocation = new BoolProperty();
        public readonly AvatarExtendedContext AvatarContext = new AvatarExtendedContext();
        public readonly IntProperty LocationAvatarId = new IntProperty();

        private TroopsOrderId _orderId;

        public UnitAtFrontContext()
        {
        }

        /// <summary>
        /// Raised by SetInfo when a negative target id has no location note. Handlers must be added
        /// through AddOLoadLocationsHandler before Set, or nothing is notified.
        /// </summary>
        public event Action OnLoadLocations;

        public void Set(long ownerId, long targetId, long unitId, TroopsOrderId orderId)
        {
            _ownerId = ownerId;
            _targetUserId = targetId;
            _unitId = unitId;
            _orderId = orderId;
            // Reset before SetInfo so a flag from an earlier target does not carry over to a user
            // or to a location without a tower.
            _isEmitterSquad = false;

            // Negative ids are locations, so this is true exactly when SetInfo takes the location
            // branch.
            IsMineLocation.Set(targetId < 0);

            // SetInfo can return early, either with a missing location note or a missing user
            // note. In that case Name, MapPos and AvatarContext keep whatever an earlier Set gave
            // them.
            SetInfo(targetId);
            User.Set(targetId);
            // The bound property holds the index returned by UnitHelper.GetOrderIdIndex, not the
            // enum value itself.
            OrderId.Set(Model.Base.Common.Misc.UnitHelper.GetOrderIdIndex(orderId));
        }

        /// <summary>
        /// Uses += so repeated calls stack handlers. It returns this so the call can be chained
        /// after construction.
        /// </summary>
        public UnitAtFrontContext AddOLoadLocationsHandler(Action handler)
        {
            OnLoadLocations += handler;
            return this;
        }

        private void SetInfo(long targetId)
        {
            string name;
            MapPos mapPos;

            if (targetId < 0)    // location
            {
                // The location key is the absolute value of the target id, e.g. -15 looks up
                // location 15.
                LocationNote location = AppModel.LocationNotes[Math.Abs(targetId)];
                if (location == null)
                {
                    if (OnLoadLocations != null)
                        OnLoadLocations();
                    // Leaves before Name and MapPos are written, so only the event signals that
                    // the data was not there.
                    return;
                }

                name = location.Name;
                mapPos = location.MapPos;
                AvatarContext.Set(location);
                _isEmitterSquad = location.TowerInfo != null;
            }
            else    // user
            {
                UserNote note = AppModel.UserNotes[targetId];
                // An unknown user updates nothing and raises no event, unlike the location branch.
                if (note == null)
                    return;

                name = note.SectorName;
				mapPos = note.MapPos;
				AvatarContext.Set(note);
            }
            Name.Set(name);
            // A position of X=10, Y=20 shows as "x: 10; y: 20". A null position shows question
            // marks instead.
            MapPos.Set(mapPos != null ? string.Format("x: {0}; y: {1}", mapPos.X, mapPos.Y) : "x: ??; y: ??");
        }

        public void OnOpenCallback()
        {
            // Positive targets (users) open the sending form. Zero or negative targets (locations)
            // open the troop info form.
            if (_targetUserId > 0)
                OpenTroopsSendingForm(_ownerId, _targetUserId, _unitId, _orderId);
            else
                OpenTroopsInfoForm(_ownerId, _targetUserId, _unitId, _orderId);
        }

        public void OpenTroopsInfoForm(long userId, long targetUserId, long unitId, TroopsOrderId orderId)
        {
            // Both forms get the same fixed filter category and the emitter flag found by the last
            // Set.
            AppViewModel.Forms.Open(FormType.TroopsInfo, new TroopsInfoContext.State
            {
                OwnerId = userId,
                TargetId = targetUserId,
                UnitId = unitId,
                FilterCategory = TroopsFilterCategories.ThisUserInOtherSector,
                OrderId = orderId,
                IsEmitter = _isEmitterSquad
            });
        }

        public void OpenTroopsSendingForm(long userId, long targetUserId, long unitId, TroopsOrderId orderId)
        {
            // When the owner is the current player, opening goes through the newbie check and is
            // passed in as a callback. For any other owner the form opens at once.
            if (AppModel.UserId == userId)
                TroopsSendingHelper.CheckAndWarnNewbie(AppModel.UserNotes[targetUserId], orderId, () => OpenTroopsSendingFormCallback(userId, targetUserId, unitId, orderId));
            else
                OpenTroopsSendingFormCallback(userId, targetUserId, unitId, orderId);
        }

        private void OpenTroopsSendingFormCallback(long userId, long targetUserId, long unitId, TroopsOrderId orderId)
        {
            AppViewModel.Forms.Open(FormType.TroopsSendingForm,
                                    new TroopsSendingContext.State
                                        {
                                            OwnerId = userId,
                                            TargetId = targetUserId,
                                            UnitId = unitId,
                                            FilterCategory = TroopsFilterCategories.ThisUserInOtherSector,
                                            OrderId = orderId,
                                            IsEmitter = _isEmitterSquad
                                        });
        }
    }
}
