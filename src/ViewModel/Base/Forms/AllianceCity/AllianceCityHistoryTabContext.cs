/*
 * Shows the alliance city's resource history for one resource at a time, filtered by direction.
 * TabIndex picks the resource and the drop-down picks all, income or outcome entries. A change to
 * either one rebuilds the list through FillData, which Refresh also calls. FillData reads the
 * user, writes the current balance into ResourceCount, filters and maps the history entries, and
 * sorts them with HistoryItemsComparer before replacing HistoryItems. Switching tabs first resets
 * the filter to All, so a filter chosen on one resource is not carried to the other.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.Model.Common.Logging;

namespace Assets.ViewModel.Base.Forms.AllianceCity
{
    public class AllianceCityHistoryTabContext : RefreshableContext
    {
        /// <summary>
        /// Names the drop-down positions; they match the order of the localization keys set in
        /// Initialize and the index checks in the Fill methods.
        /// </summary>
        public enum DropDownValue
        {
            All = 0,
            Income = 1,
            Outcome = 2,
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public readonly IntProperty TabIndex = new IntProperty();
        public readonly DropDownContext OperationDropDownContext = new DropDownContext();
        public readonly IntProperty ResourceCount = new IntProperty();
        public readonly ContextList<AllianceCityHistoryItemContext> HistoryItems = new ContextList<AllianceCityHistoryItemContext>();

        protected override void Initialize(UserReadContext user)
        {
            // Supplies the three option keys in DropDownValue order, with position 0 (All) as the
            // starting selection.
            OperationDropDownContext.Set(
                new[]
                {
                    "forms-allianceCityInfo-history-dropDown-all",
                    "forms-allianceCityInfo-history-dropDown-income",
                    "forms-allianceCityInfo-history-dropDown-outcome",
                },
                0,
                true,
                true);
        }

        protected override void OnEnabled()
        {
            // These handlers are added here and removed in OnDisabled, so the list is rebuilt only
            // while the context is enabled.
            TabIndex.OnChange += OnTabChange;
            OperationDropDownContext.OnItemSelected += FillData;
        }

        protected override void OnDisabled()
        {
            TabIndex.OnChange -= OnTabChange;
            OperationDropDownContext.OnItemSelected -= FillData;
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Registers the city and city-technology change sources with the Subscriber.
            Subscriber.Enable(user.Alliance.City.OnChanged);
            Subscriber.Enable(user.Alliance.City.Technology.OnChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            FillData();
        }

        protected void OnTabChange()
        {
            // Resets the filter to All before rebuilding, so the new resource tab opens
            // unfiltered.
            OperationDropDownContext.SetIndex(0);
            FillData();
        }

        private void FillData()
        {
            // The read context is disposed once the list has been rebuilt.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // The tab index is cast to a resource type; Cash and TechPoints each have their
                // own fill method.
                switch ((AllianceResourceType)TabIndex.Value)
                {
                    case AllianceResourceType.Cash:
                        FillCashData(user);
                        break;
                    case AllianceResourceType.TechPoints:
                        FillTechPointsData(user);
                        break;
                    default:
                        // For any other value the error is logged, and ResourceCount and
                        // HistoryItems keep their previous contents.
                        Log.Error("TabIndex: ArgumentOutOfRangeException");
                        break;
                }
            }
        }

        private void FillCashData(UserReadContext user)
        {
            ResourceCount.Set((int)user.Alliance.City.Resources.Cash);

            // If the history or its items are null, the list is emptied rather than left showing
            // stale entries.
            if (user.Alliance.City.ResourcesHistory != null && user.Alliance.City.ResourcesHistory.Items != null)
            {
                // Canceled entries are always dropped. A positive amount shows under All or
                // Income, and a negative one under All or Outcome. An entry whose cash is exactly
                // zero matches no filter, so it is never shown on this tab.
                var historyItems = user.Alliance.City.ResourcesHistory.Items.Where(item =>
                {
                    if (item.Canceled)
                        return false;

                    if (item.Resources.Cash > 0)
                        return OperationDropDownContext.Index == 0 || OperationDropDownContext.Index == 1;

                    return item.Resources.Cash < 0 && (OperationDropDownContext.Index == 0 || OperationDropDownContext.Index == 2);
                });

                var state = historyItems.Select(item => new AllianceCityHistoryItemContext.State
                {
                    HistoryItem = item, 
                    ResourceType = AllianceResourceType.Cash,
                }).ToList();
                // The list is sorted before HistoryItems.Set, so the order passed to Set is the
                // display order.
                state.Sort(HistoryItemsComparer);
                HistoryItems.Set(state);
            }
            else
            {
                HistoryItems.Clear();
            }
        }

        private void FillTechPointsData(UserReadContext user)
        {
            ResourceCount.Set((int)user.Alliance.City.Resources.TechPoints);

            if (user.Alliance.City.ResourcesHistory != null && user.Alliance.City.ResourcesHistory.Items != null)
            {
                var historyItems = user.Alliance.City.ResourcesHistory.Items.Where(item =>
                {
                    if (item.Canceled)
                        return false;

                    // Same rule as the cash filter, applied to tech points, so entries with no
                    // tech-point change are hidden here.
                    if (item.Resources.TechPoints > 0)
                        return OperationDropDownContext.Index == 0 || OperationDropDownContext.Index == 1;

                    return item.Resources.TechPoints < 0 && (OperationDropDownContext.Index == 0 || OperationDropDownContext.Index == 2);
                });

                var state = historyItems.Select(item => new AllianceCityHistoryItemContext.State
                {
                    HistoryItem = item, 
                    ResourceType = AllianceResourceType.TechPoints,
                }).ToList();
                state.Sort(HistoryItemsComparer);
                HistoryItems.Set(state);
            }
            else
            {
                HistoryItems.Clear();
            }
        }

        /// <summary>
        /// Sorts newest first. On equal times, technology-upgrade entries come first, then
        /// city-upgrade entries, then entries with larger cash, then larger tech points. Two
        /// entries of the same upgrade kind count as equal.
        /// </summary>
        private int HistoryItemsComparer(AllianceCityHistoryItemContext.State x, AllianceCityHistoryItemContext.State y)
        {
            // Arguments are reversed to get descending time. For x at 10 and y at 20 the result is
            // 1, so y (the newer entry) sorts first.
            var tmp = y.HistoryItem.Time.CompareTo(x.HistoryItem.Time);
            if (tmp != 0)
                return tmp;

            if (x.HistoryItem.CityTechnologyUpgrade != null && y.HistoryItem.CityTechnologyUpgrade != null)
                return 0;

            if (x.HistoryItem.CityTechnologyUpgrade != null)
                return -1;

            if (y.HistoryItem.CityTechnologyUpgrade != null)
                return 1;

            if (x.HistoryItem.CityUpgrade != null && y.HistoryItem.CityUpgrade != null)
                return 0;

            if (x.HistoryItem.CityUpgrade != null)
                return -1;

            if (y.HistoryItem.CityUpgrade != null)
                return 1;

            // Descending again: with x.Cash 50 and y.Cash -20 the result is -1, so the 50 entry
            // sorts before the -20 entry.
            tmp = y.HistoryItem.Resources.Cash.CompareTo(x.HistoryItem.Resources.Cash);
            if (tmp == 0)
            {
                tmp = y.HistoryItem.Resources.TechPoints.CompareTo(x.HistoryItem.Resources.TechPoints);
            }

            return tmp;
        }
    }
}
