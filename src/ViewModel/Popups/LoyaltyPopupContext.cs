/*
 * Shows the five-day loyalty program rewards and claims the current prize. Set reads the user and
 * closes the popup at once if the program is disabled. Otherwise each cell gets a reached flag and
 * a gold amount from static data. OnClick runs the prize command, ignores clicks while one is
 * running, and then closes the popup and calls the optional callback.
 */
using System;
using System.Linq;

using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.LoyalityProgram.Commands;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.BlackMarket;

namespace Assets.ViewModel.Popups
{
    public class LoyaltyPopupContext : PopupContext<LoyaltyPopupContext.State>
    {
        public class State
        {
            public Action Action;
        }

        public class LoyaltyCell : SimpleContext
        {
            public readonly IntProperty Count = new IntProperty();
            public readonly BoolProperty Reached = new BoolProperty();
        }

        /// <summary>
        /// Index i of this array stands for program day i + 1.
        /// </summary>
        private LoyaltyCell[] _cells;
        private int _currentDay;

        public readonly LoyaltyCell First = new LoyaltyCell();
        public readonly LoyaltyCell Second = new LoyaltyCell();
        public readonly LoyaltyCell Third = new LoyaltyCell();
        public readonly LoyaltyCell Fourth = new LoyaltyCell();
        public readonly LoyaltyCell Fifth = new LoyaltyCell();

        /// <summary>
        /// Set when the prize command starts and cleared after it finishes, so repeated clicks in
        /// between start no second command.
        /// </summary>
        private bool _isCommandInProgress;

        protected override void Set()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                Set(user);
            }
        }

        protected void Set(UserReadContext user)
        {
            if (!user.LoyalityProgram.Enabled)
            {
                Close();
                return;
            }

            _cells = new[] {First, Second, Third, Fourth, Fifth};

            var days = StaticData.Current.LoyaltyProgramData.LoyalityProgramDays;
            _currentDay = user.LoyalityProgram.CurrentDay;

            // Подсчитывается количество золота на каждый день
            for (var i = 0; i < _cells.Length; i++)
            {
                // Days before the current day are marked reached: CurrentDay 3 marks cells 0 to 2.
                // Reached is never set back to false here.
                if (i < _currentDay)
                {
                    _cells[i].Reached.Set(true);
                }

                // The gold amount is the GoldMoney of the black market type named by the first
                // item key of that day's prize, cast to int. Days 1 to 5 must each have an entry
                // with at least one item.
                _cells[i].Count.Set((int) StaticData.Current.BlackMarketData.GetType(
                    days.Find(day => day.Day == i + 1).Prize.BlackMarketItems.Keys.First()).ResourcesData.Resources
                    .GoldMoney);
            }
        }

        public void OnClick()
        {
            if (_isCommandInProgress)
            {
                return;
            }

            // Close runs before the callback, and the busy flag is cleared last.
            new GiveLoyaltyProgramPrizeCmd().IfStarting(cmd => { _isCommandInProgress = true; })
                .IfFinished(cmd =>
                {
                    Close();

                    if (CurrentState.Action != null)
                    {
                        CurrentState.Action();
                    }

                    _isCommandInProgress = false;
                }).Execute();
        }
    }
}
