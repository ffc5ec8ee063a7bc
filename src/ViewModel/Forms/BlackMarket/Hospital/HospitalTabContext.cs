/*
 * Builds the hospital or graveyard tab of the black market: it collects the user's troop losses,
 * turns them into list items, tracks which losses the player picked, prices them and sends the
 * resurrection commands. Set picks the mode first, and Refresh and LoadLosses read it. Refresh
 * resets the selection and rebuilds the list. RefreshOnNormalized counts down to the expiry of the
 * oldest loss and rebuilds the list once that moment passes. Each list item reports quantity
 * changes to SetLossesForResurrection, which fills the two selection dictionaries that
 * OnRessurectLosses later splits into paid and free command batches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.BlackMarket.Hospital
{
    /// <summary>
    /// Класс, описывающий вкладку больницы (или кладбища)
    /// </summary>
    public class HospitalTabContext : RefreshableContext
    {
        #region Contextes & properties

        /// <summary>
        /// Дата ближайшего истечения
        /// </summary>
        private DateTime _mostFarExripationDate;

        /// <summary>
        /// Дата самый давней потери
        /// </summary>
        private DateTime _mostOldLossDate;

        /// <summary>
        /// Объекты больничного списка
        /// </summary>
        public readonly Collection<HospitalListItemContext> HospitalItems = new Collection<HospitalListItemContext>();

        /// <summary>
        /// пустой ли больничный список (без разделителя)
        /// </summary>
        public readonly BoolProperty HospitalEmpty = new BoolProperty();

        /// <summary>
        /// Показ таймера
        /// </summary>
        public readonly BoolProperty ShowTimer = new BoolProperty();

        /// <summary>
        /// Показ цены ресарректа
        /// </summary>
        public readonly BoolProperty ShowResurrectionPrice = new BoolProperty();

        /// <summary>
        /// Флаг наличия бесплатных воскрешений
        /// </summary>
        public readonly BoolProperty HasFreeLosses = new BoolProperty();

        /// <summary>
        /// Информация о больнице
        /// </summary>
        public readonly StringProperty InfoText = new StringProperty();

        /// <summary>
        /// Текст таймера
        /// </summary>
        public readonly StringProperty TimerInfo = new StringProperty();

        /// <summary>
        /// Время в таймере
        /// </summary>
        public readonly StringProperty Time = new StringProperty();

        /// <summary>
        /// Цена воскрешения
        /// </summary>
        public readonly StringProperty SapphireAmount = new StringProperty();

        /// <summary>
        /// Цена воскрешения без скидок
        /// </summary>
        public readonly StringProperty SapphireAmountTotal = new StringProperty();

        /// <summary>
        ///  Текст для "нет потерь" при отсутствии бесплатных воскрешений
        /// </summary>
        public readonly StringProperty NoLossesText = new StringProperty();

        /// <summary>
        /// Скидка на воскрешение
        /// </summary>
        public readonly StringProperty Discount = new StringProperty();

        /// <summary>
        /// Типы и количество платного ресарректа
        /// </summary>
        private readonly Dictionary<int, HospitalTroopParams> _regularLosses = new Dictionary<int, HospitalTroopParams>();

        /// <summary>
        /// Типы и количество бесплатного ресарректа
        /// </summary>
        private readonly Dictionary<int, HospitalTroopParams> _freeLosses = new Dictionary<int, HospitalTroopParams>();

        /// <summary>
        /// Цена ресарректа 
        /// </summary>
        private readonly Resources _resurrectionCost = new Resources();

        /// <summary>
        /// Коэффициент скидки воскрешений
        /// </summary>
        private double _regularResurrectionDiscount;

        /// <summary>
        /// Процент бесплатных воскрешений 
        /// </summary>
        private double _freeResurrectionPercent;

        /// <summary>
        /// Показываем ли мы больницу или кладбище
        /// </summary>
        private bool _isHospital;
        #endregion

        #region ctor

        /// <summary>
        /// Конструктор вьюхи
        /// </summary>
        public HospitalTabContext()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Chooses hospital (true) or graveyard (false) mode; Refresh and LoadLosses read this
        /// flag, so call it before they run.
        /// </summary>
        public void Set(bool isHospital)
        {
            _isHospital = isHospital;
        }

        #endregion

        #region Protected methods

        protected override void Initialize(UserReadContext user)
        {
            // Both dates start at the current server time, so the timer has no target until
            // LoadLosses finds a loss older than now.
            _mostFarExripationDate = AppModel.ServerTime.UtcNow;
            _mostOldLossDate = AppModel.ServerTime.UtcNow;
        }

        protected override void Subscribe(UserReadContext user)
        {
            // The list is rebuilt when the user's losses change, and the countdown is updated on
            // each normalization tick.
            Subscriber.Enable(user.Troops.OnLossesChanged);
            Subscriber.EnableOnNormalized(user);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // For example, if the oldest loss expires 90 minutes after the normalization time, the
            // span is 1:30:00 and the timer shows it; at zero or below, the oldest loss has
            // expired and the list is reloaded instead.
            var timespan = _mostFarExripationDate - user.Normalization.Time;
            if (timespan.TotalSeconds <= 0)
            {
                // This path does not clear the selection dictionaries, so quantities picked before
                // the reload stay counted in the price.
                LoadLosses(user);
                return;
            }
            InfoText.Set(Localizer.Instance.Localize("forms-blackMarket-hospitalInfo"));
            TimerInfo.Set(Localizer.Instance.Localize("form-blackMarket-hospitalResurrectionAvailable"));
            Time.Set(DateFormatHelper.GetDateTimeString(TimeSpan.FromMilliseconds(timespan.TotalMilliseconds), DateFormatModes.Full, true, false));
        }

        protected override void Refresh(UserReadContext user)
        {
            // Picks from the previous list are dropped, so the price and the resurrection batches
            // only cover items built below.
            _regularLosses.Clear();
            _freeLosses.Clear();
            _regularResurrectionDiscount = StaticData.Current.ResurrectionData.StaticDiscount;
            _freeResurrectionPercent = user.Troops.GetFreeRessurectionPercent();
            // In hospital mode the empty-list text is filled with the free resurrection percent
            // and the static losses percent; the graveyard uses a plain localized string.
            NoLossesText.Set(_isHospital ? string.Format(Localizer.Instance.Localize("forms-hospitalForm-noLosses"), _freeResurrectionPercent, StaticData.Current.ResurrectionData.LossesResurrectionPercents) : Localizer.Instance.Localize("forms-blackMarket-hospitalEmpty"));
            Discount.Set(_regularResurrectionDiscount);
            LoadLosses(user);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Загрузка потерь из модели войск
        /// </summary>
        private void LoadLosses(UserReadContext user)
        {
            var regularLosses = new Troops();
            var freeLosses = new Troops();
            // Resetting to now means any loss dated earlier replaces it, so after both loops this
            // holds the oldest loss date and _mostFarExripationDate holds that loss's expiry; with
            // no losses the expiry keeps its previous value.
            _mostOldLossDate = AppModel.ServerTime.UtcNow;
            var _freeLossesList = user.Troops.FreeLosses;
            if (user.Troops.Losses != null)
            {
                foreach (var loss in user.Troops.Losses)
                {
                    //Сравниваем даты. Ближайший день - день самый старой потери, и дату истечения самой старой потери, если больница переполнена
                    if (loss.LossesDate < _mostOldLossDate)
                    {
                        _mostOldLossDate = loss.LossesDate;
                        _mostFarExripationDate = loss.ExpirationDate;
                    }
                    regularLosses.AddTroops(loss.Losses);
                }
            }
            // Free losses are collected only in hospital mode; the graveyard lists paid losses
            // alone.
            if (_freeLossesList != null && _isHospital) //только для госпиталя
            {
                foreach (var loss in _freeLossesList)
                {
                    //Сравниваем даты. Ближайший день - день самый старой потери, и дату истечения самой старой потери, если больница переполнена
                    if (loss.LossesDate < _mostOldLossDate)
                    {
                        _mostOldLossDate = loss.LossesDate;
                        _mostFarExripationDate = loss.ExpirationDate;
                    }
                    freeLosses.AddTroops(loss.Losses);
                }
            }
            // Only the first item of each group gets true, and only in hospital mode, because the
            // lambda clears the captured flag after the first item.
            bool first = _isHospital;
            var items = new List<HospitalListItemContext>();
            if(freeLosses.CountByType.Count > 0)
            {
                // Free items get discount 0 and the free percent. Each item's quantity change is
                // routed to SetLossesForResurrection.
                items = freeLosses.CountByType.Select(h =>
                    {
                        var c = new HospitalListItemContext();
                        c.Set(user, h, first, true, 0, _freeResurrectionPercent);
                        first = false;
                        c.SelectedQuantityChanged += SetLossesForResurrection;
                        return c;
                    }).ToList();
            }
            // The regular projection is deferred and reads the captured flag when it is
            // enumerated, so resetting it here gives the first paid item the same flag as the
            // first free item. Paid items get the static discount and a free percent of 0.
            first = _isHospital;
            var allItems = regularLosses.CountByType.Select(h =>
                {
                    var c = new HospitalListItemContext();
                    c.Set(user, h, first, false, _regularResurrectionDiscount, 0);
                    first = false;
                    c.SelectedQuantityChanged += SetLossesForResurrection;
                    return c;
                });
            // Free items come first in the combined list, followed by paid ones.
            HasFreeLosses.Set(_isHospital && items.Count > 0);
            HospitalItems.Set(items.Concat(allItems));
            HospitalEmpty.Set(HospitalItems.Count == 0);
            // The timer is shown only when there is at least one loss item to count down for.
            ShowTimer.Set(!HospitalEmpty.Value);
        }

        /// <summary>
        /// Установка потерь для воскрешения
        /// </summary>
        /// <param name="id"> типы юнита</param>
        /// <param name="param"> параметры юнита</param>
        private void SetLossesForResurrection(int id, HospitalTroopParams param)
        {
            // Free and paid picks are stored apart and keyed by troop type, so the same type can
            // be picked in both lists, and a new pick for a type replaces the old one.
            if (param.Free)
            {
                _freeLosses[id] = param;
            }
            else
            {
                _regularLosses[id] = param;
            }
            // Only paid picks add to the price; free picks never change it.
            double fullCost = 0;
            foreach (var item in _regularLosses)
            {
                fullCost += item.Value.Count*item.Value.InitialPrice;
            }
            // For example, 3 units at price 5 and 2 units at price 7 give a fullCost of 29. The
            // charged gold is Floor(14.5) = 14, shown as SapphireAmount, while 29 is shown as the
            // undiscounted total.
            _resurrectionCost.GoldMoney = Math.Floor(fullCost*0.5);
            // The price is hidden when nothing paid is picked, since fullCost then stays 0.
            ShowResurrectionPrice.Set(fullCost > Double.Epsilon);
            SapphireAmountTotal.Set(fullCost);
            SapphireAmount.Set(_resurrectionCost.GoldMoney);
        }

        public void OnRessurectLosses()
        {
            // Both dictionaries are merged and re-split by each entry's Free flag into the two
            // batches sent to the server.
            Troops regularResurrection = new Troops();
            Troops freeResurrection = new Troops();
            //сборка 2-х пакетиков
            foreach (var kvp in _regularLosses.Concat(_freeLosses))
            {
                if (kvp.Value.Free)
                {
                    freeResurrection.AddTroops(kvp.Key, kvp.Value.Count);
                }
                else
                {
                    regularResurrection.AddTroops(kvp.Key, kvp.Value.Count);
                }
            }
            // The free batch is sent only if it holds troops, and the waiting view covers the
            // command from start to finish.
            Action resurectUnits = () =>
            {
                if (freeResurrection.CountByType.Count > 0)
                {
                    new BuyFreeResurrectionCmd(freeResurrection)
                        .IfStarting(cmd => AppViewModel.MainScene.ShowWaitingView())
                        .IfFinished(cmd => AppViewModel.MainScene.HideWaitingView())
                        .Execute();
                }
            };
            // With paid troops the player must confirm the cost first; the free batch is sent only
            // inside that confirmation, right after the paid command, so nothing is sent unless OK
            // is pressed.
            if (regularResurrection.CountByType.Count > 0)
            {
                AppViewModel.Alerts.Open(PopupType.PurchaseConfirmationPopup, new PurchaseConfirmationContext.State()
                {
                    Resources = _resurrectionCost,
                    OnOkClick = () =>
                    {
                        var alert = new BuyResurrectionCmd(regularResurrection).IfStarting(cmd => AppViewModel.MainScene.ShowWaitingView()).IfFinished(cmd => AppViewModel.MainScene.HideWaitingView());
                        alert.Execute();
                        resurectUnits();
                    }
                });
            }
            else
            {
                // With no paid troops there is nothing to charge, so the free batch is sent at
                // once.
                resurectUnits();
            }
        }
        #endregion
    }
}
