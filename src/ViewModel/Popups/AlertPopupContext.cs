/*
 * Drives an alert popup from its State. Set copies the texts and options into bound properties and
 * turns the Buttons flags into an ordered button array, of which the first three get labels. Each
 * click callback closes the popup and passes the matching DialogResult to OnDialogResult. With a
 * positive TimeoutMs, Retry and Relogin buttons are blocked and labelled with a countdown until
 * the timeout passes, driven by a timer that re-arms itself. The static helpers let other code get
 * button labels or map a label back to its result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Navigation;
using ButtonColor = Assets.ViewModel.Base.Popups.ButtonColor;

namespace Assets.ViewModel.Popups
{        
    public class AlertPopupContext : PopupContext<AlertPopupContext.State>
    {
        /// <summary>
        /// Options for one alert. Buttons is a flag set, FirstButtonText and SecondButtonText
        /// override the default labels, and TimeoutMs above 0 holds Retry and Relogin back for that
        /// long.
        /// </summary>
        public class State
        {
            public string Message;
            public string ErrorData;
            public string FirstButtonText;
            public string SecondButtonText;
            public string Steps;
            public DialogResult Buttons;
            public int TimeoutMs;
            public bool IsCancellable;
            public Action<DialogResult> OnDialogResult;
            public ButtonColor ButtonColor;
        }

        /// <summary>
        /// Label table shared by all instances and keyed by result. It is refilled from the
        /// localizer on each FetchButtons and FetchResultByButtonText call.
        /// </summary>
        private static readonly Dictionary<DialogResult, string> ButtonsText = new Dictionary<DialogResult, string>();
        private static readonly DialogResult[] ButtonsWithTimer = {DialogResult.Retry, DialogResult.Relogin};

        /// <summary>
        /// UTC moment until which Retry and Relogin stay blocked; null when the alert has no
        /// timeout.
        /// </summary>
        private DateTime? _allowTime;
        private System.Threading.Timer _timer;

        public readonly BoolProperty IsCancellable = new BoolProperty();
        public readonly BoolProperty FirstButtonEnabled = new BoolProperty();
        public readonly StringProperty Message = new StringProperty();
        public readonly StringProperty Steps = new StringProperty();
        public readonly StringProperty Caption = new StringProperty();
        public readonly StringProperty FirstButtonText = new StringProperty();
        public readonly StringProperty SecondButtonText = new StringProperty();
        public readonly StringProperty ThirdButtonText = new StringProperty();
        public readonly StringProperty ErrorData = new StringProperty();
        public readonly IntProperty ButtonColorIndex = new IntProperty();

        private DialogResult[] _currentButtons;

        protected override void Set()
        {
            IsCancellable.Set(CurrentState.IsCancellable);
            Caption.Set(string.Empty);
            Message.Set(CurrentState.Message);
            ErrorData.Set(CurrentState.ErrorData);
            Steps.Set(CurrentState.Steps);
            ButtonColorIndex.Set((int)CurrentState.ButtonColor);
            if (CurrentState.TimeoutMs > 0)
            {
                _allowTime = DateTime.UtcNow.AddMilliseconds(CurrentState.TimeoutMs);
                // A due time of 1000 ms with period -1 fires once. The callback runs off the main
                // thread, so it queues SetupButtons there and re-arms itself each second until
                // _allowTime passes, then disposes the timer. The tick after expiry queues one
                // more SetupButtons, which re-enables the button and drops the countdown.
                _timer = new System.Threading.Timer(o =>
                {
                    AppModel.MainThread.EventQueue.Enqueue("AlertPopupContext.Timer", () => {
                        SetupButtons(CurrentState.Buttons);
                    });
                    if (DateTime.UtcNow <= _allowTime.Value)
                    {
                        _timer.Change(1000, -1);	
                    }
                    else
                    {
                        _timer.Dispose();
                        _timer = null;
                    }
                }, null, 1000, -1);
            }
            SetupButtons(CurrentState.Buttons);
        }

        private void SetupButtons(DialogResult buttons)
        {
            _currentButtons = FetchButtons(buttons);
            if (_currentButtons.Length > 0)
            {
                // Only the first button's enabled state is tracked; other timed buttons are
                // blocked at click time by NeedTimer.
                FirstButtonEnabled.Set(!NeedTimer(0));
            }
            SetButtonText(FirstButtonText, 0, CurrentState.FirstButtonText);
            SetButtonText(SecondButtonText, 1, CurrentState.SecondButtonText);
            // The third button never takes a custom label.
            SetButtonText(ThirdButtonText, 2, null);
        }
        
        private void SetButtonText(StringProperty property, int buttonNum, string text = null)
        {
            if (_currentButtons.Length <= buttonNum)
            {
                property.Set(string.Empty);
                return;
            }

            var buttonText = FetchButtonTextByResult(_currentButtons[buttonNum]);
            // Custom text is used only for untimed buttons. A timed one shows its default label
            // plus a countdown; e.g. 4.7 s left gives " (4s)", since Seconds truncates.
            if (!NeedTimer(buttonNum))
            {
                property.Set(text ?? buttonText);
            }
            else
            {
                string secondsSuffix = null;
                if (_allowTime != null && _allowTime > DateTime.UtcNow)
                {
                    secondsSuffix = string.Format(" ({0}s)", (_allowTime.Value - DateTime.UtcNow).Seconds);
                }
                property.Set(buttonText + secondsSuffix);
            }
        }

        /// <summary>
        /// True only for Retry or Relogin while _allowTime is still ahead. buttonNum must be below
        /// _currentButtons.Length.
        /// </summary>
        private bool NeedTimer(int buttonNum)
        {
            var result = _currentButtons[buttonNum];
            if (!ButtonsWithTimer.Contains(result))
                return false;

            if (_allowTime != null && _allowTime > DateTime.UtcNow) {
                return true;
            }
            return false;
        }

        public void FirstButtonClickCallback()
        {
            PerfomDialogResult(0);
        }

        public void SecondButtonClickCallback()
        {
            PerfomDialogResult(1);
        }

        public void ThirdButtonClickCallback()
        {
            PerfomDialogResult(2);
        }

        public void CancelAlert()
        {
            if (CurrentState.IsCancellable)
            {
                RaiseDialogResultEvent(DialogResult.None);
                Close();
                // Raises None before closing, unlike button clicks, which close first. An active
                // wizard then gets its popup refreshed.
                if (AppViewModel.MainScene.Context.Wizard.HasAnActiveWizard)
                {
                    AppViewModel.MainScene.Context.Wizard.RefreshPopup();
                }
            }
        }

        /// <summary>
        /// Clicks on a button still counting down are ignored, so the popup stays open.
        /// </summary>
        private void PerfomDialogResult(int buttonNum)
        {
            if (NeedTimer(buttonNum))
                return;
            
            Close(); 
            
            RaiseDialogResultEvent(_currentButtons[buttonNum]);
        }

        private void RaiseDialogResultEvent(DialogResult result)
        {
            if (CurrentState.OnDialogResult != null)
                CurrentState.OnDialogResult(result);

        }

        private static void FillButtonsTextDictionary()
        {
            AddButtonText(DialogResult.Ok, "global-app_ok");
            AddButtonText(DialogResult.Cancel, "global-app_cancel");
            AddButtonText(DialogResult.Yes, "global-app_yes");
            AddButtonText(DialogResult.No, "global-app_no");
            AddButtonText(DialogResult.Retry, "global-app_retry");
            AddButtonText(DialogResult.Abort, "global-app_abort");
            AddButtonText(DialogResult.Relogin, "global-app_relogin");
            AddButtonText(DialogResult.Support, "forms-login-support");
            AddButtonText(DialogResult.Logoff, "global-app_logoff");
        }

        /// <summary>
        /// Falls back to the enum name when localization returns nothing. The indexer overwrites,
        /// so refilling on every call does not throw on existing keys.
        /// </summary>
        private static void AddButtonText(DialogResult target, string key)
        {
            var text = Localizer.SafeLocalize(key);
            if (string.IsNullOrEmpty(text))
            {
                text = target.ToString();
            }

            ButtonsText[target] = text;
        }

        private static string FetchButtonTextByResult(DialogResult result)
        {
            string res;
            return ButtonsText.TryGetValue(result, out res) ? res : result.ToString();
        }
        
        /// <summary>
        /// Walks every DialogResult except None in Enum.GetValues order, which is ascending by
        /// value, and keeps each one that shares a bit with the flags. The resulting index is the
        /// button number, so button order follows the enum values, not the order the flags were
        /// combined.
        /// </summary>
        private static DialogResult[] FetchButtons(DialogResult buttons)
        {
            FillButtonsTextDictionary();
            var res = new List<DialogResult>();
            var values = (DialogResult[])Enum.GetValues(typeof(DialogResult));
            foreach (var value in values)
            {
                if(value == DialogResult.None)
                    continue;
                if ((((int)buttons) & (int)value) > 0)
                {
                    res.Add(value);
                }
            }
            return res.ToArray();
        }

        /// <summary>
        /// Reverse lookup from a label to its result; returns None when no label matches.
        /// </summary>
        public static DialogResult FetchResultByButtonText(string buttonText)
        {
            FillButtonsTextDictionary();
            return ButtonsText.ContainsValue(buttonText)
                ? ButtonsText.First(x => x.Value == buttonText).Key
                : DialogResult.None;
        }

        /// <summary>
        /// Labels in the same order as FetchButtons, always the default labels without any state
        /// overrides.
        /// </summary>
        public static string[] FetchButtonsName(DialogResult buttons)
        {
            var res = FetchButtons(buttons);
            var newRes = new string[res.Length];
            for (int i = 0; i < newRes.Length; i++)
            {
                newRes[i] = FetchButtonTextByResult(res[i]);
            }
            
            return newRes;
        }
    }
}
