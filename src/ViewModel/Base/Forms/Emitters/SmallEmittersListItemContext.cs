/*
 * Holds the data for one tower row in the send-antigen list: its display name with the level, its
 * distance from the source tower, and its transfer-loss percentage. Set fills all of these in one
 * go, and OnClick passes the item to whoever subscribed to OnItemClick.
 */
using System;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Emitters
{
    public class SmallEmittersListItemContext : SimpleContext
    {
        public Action<SmallEmittersListItemContext> OnItemClick;
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Range = new StringProperty();
        public readonly StringProperty Loses = new StringProperty();
        public readonly BoolProperty Selected = new BoolProperty();

        /// <summary>
        /// The destination location. The owning form reads it when it calculates the transfer
        /// total.
        /// </summary>
        public UserRef<Location> LocationRef { get; private set; }
        public long Id { get; private set; }

        public SmallEmittersListItemContext()
        {
        }

        public void Set(UserReadContext user, UserRef<Location> sourceLocRef, UserRef<Location> destLocRef)
        {
            LocationRef = destLocRef;
            var destLoc = destLocRef.Get(user);
            var sourceLoc = sourceLocRef.Get(user);
            Id = destLoc.Id;
            // The distance is measured from the source to the destination, and the same value
            // feeds both the range text and the loss rate.
            var dist = MapHelper.GetDistance(sourceLoc.GameData.MapPos, destLoc.GameData.MapPos);

            // The name is shown as the tower name with a localized "level of max" text in
            // parentheses.
            Name.SetWithFormat("{0} ({1})", destLoc.GameData.Name, Localizer.Instance.Localize("forms-techInfo-level", destLoc.GameData.TowerData.Level, StaticData.Current.TowerData.MaximumTowerLevel));
            // The distance is rounded to two decimals for display.
            Range.SetLocalizedValue("forms-radar-rangeValue", System.Math.Round(dist, 2));
            // The penalty rate is turned into a whole percentage by truncation, so 0.237 is shown
            // as 23.
            Loses.SetLocalizedValue("forms-global-variableWithPercentage", (int)(user.Locations.GetAntigenTransferPenaltyRate(dist, sourceLoc.GameData.TowerData.Level, destLoc.GameData.TowerData.Level) * 100));
        }

        public void OnClick()
        {
            // A click with no subscriber does nothing.
            if (OnItemClick != null)
                OnItemClick(this);
        }
    }
}
