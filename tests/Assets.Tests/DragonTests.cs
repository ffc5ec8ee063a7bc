#if WEB_IN_BUILD
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Model;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.AutoRefresh;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.ActionPanel;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Base.Forms.Dragon;
using Assets.ViewModel.Stormfall.Forms.Dragon;
using Assets.Views.Base.Popups;
using Assets.Views.Popups;
using Assets.Views.Stormfall.Forms;
using Assets.Views.Stormfall.Controls;
using Xunit;
using AppViewModel = Assets.ViewModel.AppViewModel;
using static Assets.Tests.StartFixture;

namespace Assets.Tests
{
    /// <summary>
    /// The dragon's abilities as a user taps them in the running start, against the stand-in's copy
    /// of the user.
    /// </summary>
    [Collection("Start")]
    public class DragonTests
    {
        private readonly StartFixture _start;

        public DragonTests(StartFixture start)
        {
            _start = start;
            _start.WaitForMainScene();
        }

        /// <summary>
        /// The lair tapped once the forms the program closes after a research or a selection are
        /// gone (the ability and selection forms replace the dragon's form, so going back ends on
        /// the sector).
        /// </summary>
        private DragonInfoContext Lair()
        {
            DragonInfoContext form = null;
            _start.WaitFor(() => AppViewModel.Forms.FormsCount == 0, "the forms closed");
            _start.WaitForEdits();
            _start.OpenBuilding(1000);
            _start.WaitFor(() => (form = Opened<DragonInfoForm>()?.Context) != null, "the dragon");
            return form;
        }

        private static DragonInfoTabContext InfoTab(DragonInfoContext form)
        {
            form.Tabs.SelectTab((int)DragonInfoContext.Tab.Info);
            return (DragonInfoTabContext)form.Tabs[(int)DragonInfoContext.Tab.Info];
        }

        /// <summary>
        /// The lair's abilities tree once it lists the data's two abilities: the one at the index
        /// tapped, its info form given.
        /// </summary>
        private DragonAbilityInfoContext OpenAbility(int index, Action<List<DragonAbilitiesTreeItemContext>> check = null)
        {
            var form = Lair();
            DragonAbilitiesTreeContext tree = null;
            _start.OnMainThread(() =>
            {
                form.Tabs.SelectTab((int)DragonInfoContext.Tab.AbilitiesTree);
                tree = (DragonAbilitiesTreeContext)form.Tabs[(int)DragonInfoContext.Tab.AbilitiesTree];
            });
            Func<List<DragonAbilitiesTreeItemContext>> cells = () => tree.AbilitiesTreeRows.SelectMany(row => row).Where(c => c.Type != null).ToList();
            _start.WaitFor(() => cells().Count == 2, "the abilities tree");
            _start.OnMainThread(() =>
            {
                check?.Invoke(cells());
                cells()[index].OnOpenCallback();
            });
            return _start.Form<DragonAbilityInfoContext>(FormType.DragonAbilityInfoForm);
        }

        /// <summary>
        /// A new user's lair: the first ability's next level, researched for jade, runs past the
        /// free minutes; its boost form takes an owned five-minute item, which moves the finish five
        /// minutes earlier and spends the item on both sides, gold unchanged; the rest is paid in
        /// gold and the level is reached on both sides, with the same gold left.
        /// </summary>
        [Fact]
        public void AbilityResearchIsBoostedWithAnItemThenGold()
        {
            _start.AsNewUser(() =>
            {
                var info = OpenAbility(0);
                var served = _start.Served;
                var gold = served.Account.Resources.GoldMoney;
                _start.OnMainThread(info.OnBuyClick);
                Func<DateTime?> finish = () => served.DragonData.Abilities.Single(a => a.TypeId == 1).ConstructionInfo.ConstructionFinishTime;
                _start.WaitFor(() => finish() != null, "the research on the server");
                _start.OnMainThread(info.OnBoostClick);
                var boost = _start.Form<BoostContext>(FormType.BoostForm);
                _start.WaitFor(() => boost.Boosts.Count > 0, "the owned boost items");
                var before = finish().Value;
                Func<int> servedItems = () => served.BlackMarketData.BlackMarketItems.Count(i => (int)i.Id == 302);
                var items = servedItems();
                var clientItems = _start.ReadUser(u => u.BlackMarket.GetItemsCount(302));
                _start.OnMainThread(boost.Boosts.First().OnUseItem);
                _start.WaitFor(() => finish() < before, "the item's boost on the server");
                _start.WaitForEdits();
                Assert.Equal(before.AddMinutes(-5), finish());
                Assert.Equal(before.AddMinutes(-5), _start.ReadUser(u => u.Dragon.GetAbility(1).ConstructionInfo.ConstructionFinishTime));
                Assert.Equal(items - 1, servedItems());
                Assert.Equal(clientItems - 1, _start.ReadUser(u => u.BlackMarket.GetItemsCount(302)));
                Assert.Equal(gold, served.Account.Resources.GoldMoney, 3);
                Assert.Equal(gold, _start.ReadUser(u => u.Resources.Raw.GoldMoney), 3);
                // The form stays open, rebuilt by the item's start; the ten minutes left are paid.
                var price = double.Parse(_start.OnMainThread(() => boost.BoostCost.Value));
                _start.OnMainThread(boost.OnBoost);
                _start.WaitFor(() => Opened<PurchaseConfirmationPopup>() != null, "the purchase confirmation");
                _start.OnMainThread(() => Opened<PurchaseConfirmationPopup>().Context.OnClick());
                _start.WaitFor(() => User(u => u.Dragon.GetAbility(1).ConstructionInfo.Level) == 2, "the research done");
                _start.OnMainThread(() => new AutoRefreshCmd().Execute());
                _start.WaitFor(() => served.DragonData.Abilities.Single(a => a.TypeId == 1).ConstructionInfo.Level == 2, "the research done on the server");
                Assert.Equal(gold - price, served.Account.Resources.GoldMoney, 3);
                Assert.Equal(gold - price, _start.ReadUser(u => u.Resources.Raw.GoldMoney), 3);
            });
        }

        /// <summary>
        /// A new user's lair: the tree lists the data's two abilities; the second is researched for
        /// its jade and reaches level 1; both are selected and activated: the jade is paid, the
        /// levels, today's count and the finish are kept, and the instant bonuses (money, troops)
        /// land on both sides. A second activation while the first runs is refused by the program.
        /// </summary>
        [Fact]
        public void AbilityIsResearchedAndTheAbilitiesAreActivatedOnce()
        {
            _start.AsNewUser(() =>
            {
                // The data's VIP ability, held at level 1 outside the tree, needs the second: its info,
                // opened from the selection, opens the second's through that requirement in the same
                // form, whose bonus panels at level 0 are empty, not the VIP ability's; no refresh fails.
                var lair = Lair();
                _start.OnMainThread(() => InfoTab(lair).OnSelectAbilities());
                var selection = _start.Form<DragonAbilitiesSelectContext>(FormType.DragonAbilitiesSelectForm);
                _start.WaitFor(() => selection.VipAbilities.List.Count == 1, "the VIP ability");
                _start.OnMainThread(() => selection.VipAbilities.List[0].OnOpenAbility());
                var vip = _start.Form<DragonAbilityInfoContext>(FormType.DragonAbilityInfoForm);
                _start.WaitFor(() => vip.AbilityId.Value == 3 && vip.NextBonus.Level.Value == 2 && vip.RequiredObjects.List.Count == 1, "the VIP ability's info");
                Assert.DoesNotContain("Refresh error", Logged(text =>
                {
                    _start.OnMainThread(() => vip.RequiredObjects.List[0].OnOpenRequired());
                    _start.WaitFor(() => vip.AbilityId.Value == 2, "the required ability's info");
                }));
                _start.OnMainThread(() =>
                {
                    Assert.Equal(new[] { 0, 0 }, new[] { vip.CurrentBonus.AbilityId.Value, vip.CurrentBonus.Level.Value });
                    Assert.Equal(new[] { 0, 0 }, new[] { vip.NextBonus.AbilityId.Value, vip.NextBonus.Level.Value });
                });
                _start.CloseAll();

                var info = OpenAbility(1, cells => Assert.Equal(new[] { "Fire breath", "Call of the flock" }, cells.Select(c => c.Name.Value)));
                _start.OnMainThread(info.OnBuyClick);
                var served = _start.Served;
                _start.WaitFor(() => User(u => u.Dragon.GetAbility(2)?.ConstructionInfo.Level) == 1, "the research done");
                Assert.Equal(7, served.DragonData.Resources.Jade);

                var form = Lair();
                _start.OnMainThread(() => InfoTab(form).OnSelectAbilities());
                var select = _start.Form<DragonAbilitiesSelectContext>(FormType.DragonAbilitiesSelectForm);
                _start.OnMainThread(() =>
                {
                    foreach (var ability in select.SimpleAbilities.List)
                        ability.OnSelectCallback();
                    select.OnSaveChanges();
                });
                _start.WaitFor(() => served.DragonData.SelectedAbilitiesLevelById.Count == 2, "the abilities selected");
                form = Lair();

                var money = served.Account.Resources.Money;
                var clientMoney = _start.ReadUser(u => u.Resources.Raw.Money);
                Func<Dictionary<int, long>, long> infantry = troops => troops.TryGetValue(1, out var count) ? count : 0;
                var troopsBefore = infantry(served.TroopsData.Troops.CountByType);
                _start.OnMainThread(() => InfoTab(form).OnActivateDragon());
                _start.WaitFor(() => served.DragonData.ActivationFinishTime != null, "the activation on the server");
                _start.WaitForEdits();
                var levels = new Dictionary<int, int> { { 1, 1 }, { 2, 1 } };
                _start.OnMainThread(() =>
                {
                    Assert.Equal(5, User(u => u.Dragon.Resources.Jade));
                    Assert.Equal(levels, User(u => u.Dragon.SelectedAbilitiesLevelById));
                    Assert.Equal(1, User(u => u.Dragon.TodayActivationCount));
                    Assert.True(User(u => u.Dragon.IsActive()));
                    Assert.InRange((User(u => u.Dragon.ActivationFinishTime.Value) - served.DragonData.ActivationFinishTime.Value).TotalSeconds, -5, 5);
                    Assert.InRange(User(u => u.Resources.Raw.Money) - clientMoney, 5, 6);
                    Assert.Equal(troopsBefore + 5, User(u => infantry(u.Troops.Get().CountByType)));
                });
                Assert.Equal(5, served.DragonData.Resources.Jade);
                Assert.Equal(levels, served.DragonData.SelectedAbilitiesLevelById);
                Assert.Equal(1, served.DragonData.TodayActivationCount);
                Assert.InRange((served.DragonData.ActivationFinishTime.Value - DateTime.UtcNow).TotalHours, 23.9, 24);
                Assert.Equal(money + 5, served.Account.Resources.Money);
                Assert.Equal(troopsBefore + 5, infantry(served.TroopsData.Troops.CountByType));

                // The same day, a second activation is refused by the program's own check.
                _start.OnMainThread(() => InfoTab(form).OnActivateDragon());
                _start.WaitFor(() => AppViewModel.ErrorAlerts.OpenedPopupType == PopupType.AlertPopup, "the refusal");
                _start.OnMainThread(() =>
                {
                    Assert.Contains("LogicCode:" + (int)ErrorCode.DragonActication_AlreadyActivated, Opened<AlertPopup>().Context.ErrorData.Value);
                    AppViewModel.ErrorAlerts.CloseAllPopups();
                    Assert.Equal(5, User(u => u.Dragon.Resources.Jade));
                });
                Assert.Equal(1, served.DragonData.TodayActivationCount);
            });
        }

        /// <summary>
        /// A new user's first ability, researched to its next level, shows on the action panel with
        /// its time, as the panel's research line does; the panel's item opens the ability's info and,
        /// as the user holds boost items, the boost form.
        /// </summary>
        [Fact]
        public void AbilityResearchShowsOnTheActionPanelAndOpensItsInfoAndBoost()
        {
            _start.AsNewUser(() =>
            {
                var info = OpenAbility(0);
                _start.OnMainThread(info.OnBuyClick);
                _start.CloseAll();
                var panel = _start.OnMainThread(() => Opened<StormfallActionPanel>().Context);
                var ability = panel.DragonAbilities;
                _start.WaitFor(() => ability.InProgress.Value && ability.TimeLeft.Value != "" && panel.ResearchInProgress.Value && panel.ResearchTimeLeft.Value != "", "the research on the panel");
                Assert.Equal("Fire breath", ability.Name.Value);
                _start.OnMainThread(ability.OpenAbilityInfo);
                Assert.Equal(1, _start.Form<DragonAbilityInfoContext>(FormType.DragonAbilityInfoForm).AbilityId.Value);
                _start.CloseAll();
                // The view's button calls the context's protected handler, as NGUI's event binding does.
                _start.WaitFor(() => ability.TimeLeft.Value != "", "the item shown");
                _start.OnMainThread(() => typeof(ActionPanelDragonAbilitiesContext).GetMethod("OnBoostButtonClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ability, null));
                _start.Form<BoostContext>(FormType.BoostForm);
            });
        }

        /// <summary>
        /// A user without dragon data: the first write makes it, and a hit spends its own first
        /// fight hit, not the settings' template.
        /// </summary>
        [Fact]
        public void LazilyMadeDragonDataHitsItsOwnFirstFightHits()
        {
            _start.AsNewUser(() => _start.OnMainThread(() =>
            {
                using (var user = AppModel.EditUser())
                {
                    user.RawGameData.DragonData = null;
                    user.Dragon.Name = "Drake";
                    Assert.NotNull(user.Dragon.TryMakeHit());
                }
                Assert.DoesNotContain(AppModel.Settings.Features.Dragon.FirstFightHitListTemplate, h => h.Used);
            }));
        }
    }
}
#endif
