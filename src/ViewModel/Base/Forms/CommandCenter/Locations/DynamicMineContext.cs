/*
 * Presents a dynamic mine in the command center locations list, filling name, resource picture,
 * resource counts and mining info from either a live location or a stored location note. It plugs
 * a DynamicMineProgressContext into the base item and adds dynamic-mine data to the states used
 * when opening troop info or sending troops. OnSendClick asks for confirmation and then orders the
 * user's troops stationed at this mine to return, clearing the ownership flags once the command
 * succeeds. Attack and occupation both go through the base DoAction with the matching order.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Locations.Mines;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Gameplay.Map;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Units.Payloads;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.TroopsInfo;
using Assets.ViewModel.Forms.TroopsInfo;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Forms.TroopsSending;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Forms.CommandCenter.Locations;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.CommandCenter.Locations
{
	public class DynamicMineContext : LocationItemContext
	{
		/// <summary>
		/// A new progress child is created for each mine item, so every item tracks its own
		/// dynamic-mine progress.
		/// </summary>
		public DynamicMineContext()
			: base(new DynamicMineProgressContext())
		{ }

		public override void Set(UserReadContext user, LocationNote locationNote)
		{
			// Null input is ignored, leaving the values from the previous Set in place.
			if (locationNote == null) return;

			base.Set(user, locationNote);
			SetName(locationNote.MineInfo.TypeId);
		}

		public override void Set(UserReadContext user, Model.Gameplay.Locations.Location location)
		{
			if (location == null) return;

			base.Set(user, location);
			SetName(location.GameData.MineData.TypeId);
		}

		protected override void SetResource(int typeId, double mineInfo, double count)
		{
			var mineType = StaticData.Current.MineData.GetMineType(typeId);
			// Mine types without a resource type leave picture, resource type and counts
			// untouched.
			if (mineType.ResourceType == null) return;

			// Icons are indexed by mine kind; biochip mines are offset by level, so a level-3
			// biochip mine uses the Biochips value plus 2.
			int iconId = (int)mineType.Kind;
			if (mineType.Kind == MineKindId.Biochips) iconId += mineType.Level - 1;
			Picture.Set(iconId);
			ResourceType.Set((int)mineType.ResourceType.Value);

			double resourceCount;
			// With a live location reference the count is read from the user's model; otherwise it
			// comes from the stored mine note for LocationId.
			if (!LocationRef.IsNull)
			{
				using (var user = AppModel.ReadUserOrUseCurrent())
				{
					resourceCount = LocationsHelper.GetMineResourcesCount(LocationRef.Get(user));
				}
			}
			else
			{
				resourceCount = LocationsHelper.GetMineResourcesCount(AppModel.LocationNotes.GetMineById(LocationId));
			}
			
			// The current count is followed by the mineInfo suffix, so a mineInfo of 500 appends
			// the text / 500.
			Resources.Set(Model.Gameplay.Common.Resources.FromType(mineType.ResourceType.Value, resourceCount), string.Format(" / {0}", mineInfo));
		}

		protected override void SetInfo(UserReadContext user, Model.Gameplay.Locations.Location location)
		{
			// Mining speed is shown only for locations that carry dynamic mine data; otherwise the
			// info is left as it was.
			if (location != null && location.GameData.MineData.DynamicMineData != null) SetInfo(location.GameData.MineData.TypeId, location.GameData.MineData.DynamicMineData.MiningSpeed);
		}

		protected override TroopsInfoContext.State GetTroopsStateToOpen(long id)
		{
			var state = base.GetTroopsStateToOpen(id);
			// The troop info state receives both the live location reference and the stored mine
			// note for this id.
			state.LocationRef = LocationRef;
			state.DynamicLocationNote = AppModel.LocationNotes.GetMineById(LocationId);
            return state;
		}

		protected override TroopsSendingContext.State UpdateParameters(TroopsSendingContext.State state)
		{
			// Troop sending gets the live reference, the stored note and the chosen order bundled
			// together as dynamic mine info.
			state.MineInfo = new TroopsSendingContext.DynamicMineInfo(LocationRef, AppModel.LocationNotes.GetMineById(LocationId), state.OrderId);
			return state;
		}

		protected override string GetOnGoString()
		{
			return "controls-dynamicMineLocationAvatarPrefab-goToMapAlert";
		}

		private void SetName(int typeId)
		{
			var mineType = StaticData.Current.MineData.GetMineType(typeId);
			// Unknown mine types show an empty name.
			Name.Set(mineType != null ? mineType.TypeName : string.Empty);
		}

		public void OnSendClick()
		{
			// A Yes/No confirmation with a red button; nothing is sent unless Yes is chosen and a
			// live location reference exists.
			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("items-dynamicMine-onSend"),
                DialogResult.Yes | DialogResult.No,
                true,
                result =>
                {
                    if (result != DialogResult.Yes) return;
                    if (LocationRef.IsNull) return;

                    Unit homeUnit;
                    MapPos mapPos;
                    using (var user = AppModel.ReadUserOrUseCurrent())
                    {
                        // Finds the first of the user's own troop units in another sector whose
                        // target is this mine; if none exists, the dialog closes without sending
                        // anything.
                        homeUnit = user.Units.GetUnits(UnitFilterTypeId.Troops,
                                                       UnitFilterStateId.InOtherSector,
                                                       UnitFilterOwnerId.ThisUser,
                                                       TroopsOrderId.All).FirstOrDefault(u => u.TargetLocationId == LocationId);

                        // Both the unit and the position are read inside the using block, before
                        // the user read context is disposed.
                        mapPos = user.MapPos;
                    }

                    if (homeUnit == null) return;

                    // The return order carries the same troops that are currently stationed at the
                    // mine.
                    var homePayload = new TroopsPayload
                    {
                        Order = TroopsOrderId.Return,
                        Troops = homeUnit.TroopsPayload.Troops
                    };
                    var payload = homePayload;
                    var target = mapPos;

                    // The source is passed as the negated location id; the troops return to the
                    // user's own sector.
                    var cmd = new UnitSendCmd(AppModel.UserId,
                                              -LocationId,
                                              null,
                                              payload,
                                              MapObjectTypeId.UserOrLocation,
                                              null);

                    cmd.IfOk(c =>
                        {
                            // The ownership flags are cleared only after the command reports
                            // success.
                            IsUserOwner.Set(false);
                            IsOtherUserOwner.Set(false);
                        }).Execute();
                },
                null,
                null,
                false,
                ButtonColor.Red);
		}

		protected override void OnAttack()
		{
			// Attack and occupation share DoAction and differ only in the order passed.
			DoAction(TroopsOrderId.Attack);
		}

		public void OnOccupationCallback()
		{
			DoAction(TroopsOrderId.Occupation);
		}
	}
}
