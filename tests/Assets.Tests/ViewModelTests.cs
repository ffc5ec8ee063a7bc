#if WEB_IN_BUILD
using System;
using System.Collections.Generic;
using System.IO;
using Assets.ViewModel;
using Assets.ViewModel.Base;
using Assets.ViewModel.Common.Navigation;
using UnityEngine;
using Xunit;

namespace Assets.Tests
{
    /// <summary>
    /// The navigation rules the screens rest on, through AppViewModel's own managers, in the
    /// running start (the model binds one main thread). The test screens stand under form and popup
    /// types that no view and no shipped prefab has, so the program's own screens are untouched.
    /// </summary>
    [Collection("Start")]
    public class ViewModelTests
    {
        private readonly StartFixture _start;

        public ViewModelTests(StartFixture start)
        {
            _start = start;
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", "Prefabs");
            WritePrefab(dir, "Forms/AuthorizationForm", typeof(RootForm));
            WritePrefab(dir, "Forms/AnotherUserInfoForm", typeof(PageForm));
            WritePrefab(dir, "Popups/ServerSwitchingPopup", typeof(ModalPopup));
            WritePrefab(dir, "Popups/SelectAvatarPopup", typeof(PlainPopup));
        }

        private static void WritePrefab(string dir, string name, Type component)
        {
            var file = Path.Combine(dir, name + ".prefab");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, component.FullName + "\n");
        }

        [Fact]
        public void PageOpensOverFormAndBackReturnsToIt()
        {
            _start.OnMainThread(() =>
            {
                var forms = AppViewModel.Forms;
                forms.OpenSync(FormType.AuthorizationForm, "root state");
                forms.OpenSync(FormType.AnotherUserInfoForm);

                Assert.Equal(FormType.AnotherUserInfoForm, forms.CurrentForm.Type);
                Assert.Equal(FormType.AuthorizationForm, forms.PreviousForm.Type);
                Assert.False(forms.PreviousForm.IsOpened);

                forms.OpenPreviousSync();
                var root = (TestForm)forms.CurrentForm;
                Assert.Equal(FormType.AuthorizationForm, root.Type);
                Assert.True(root.IsOpened);
                Assert.Equal(FormOpenMethod.PrevPage, root.LastOpen);
                Assert.Equal("root state", root.State);

                forms.CloseSync();
                Assert.Null(forms.CurrentForm);
                Assert.False(forms.FormsChainOpened.Value);
            });
        }

        [Fact]
        public void FormOpenedOverAnOpenChainKeepsTheChainOpened()
        {
            _start.OnMainThread(() =>
            {
                var forms = AppViewModel.Forms;
                forms.OpenSync(FormType.AnotherUserInfoForm);
                forms.OpenSync(FormType.AuthorizationForm);
                Assert.True(forms.FormsChainOpened.Value);
                forms.CloseSync();
            });
        }

        /// <summary>
        /// With the cache on, a memory warning destroys the closed forms; opening one again makes
        /// a new one.
        /// </summary>
        [Fact]
        public void FormOpenedAfterAMemoryWarningIsALiveOne()
        {
            try
            {
                _start.OnMainThread(() =>
                {
                    FormManager.DisableCache = false;
                    AppViewModel.Forms.OpenSync(FormType.AuthorizationForm);
                    AppViewModel.Forms.CloseSync();
                    AppViewModel.HandleMemoryWarning();
                });
                _start.OnMainThread(() =>
                {
                    AppViewModel.Forms.OpenSync(FormType.AuthorizationForm);
                    Assert.True((RootForm)AppViewModel.Forms.CurrentForm);
                });
            }
            finally
            {
                _start.OnMainThread(() =>
                {
                    FormManager.DisableCache = true;
                    AppViewModel.Forms.CloseSync();
                });
            }
        }

        [Fact]
        public void PopupWaitsBehindModalPopupUntilItCloses()
        {
            _start.OnMainThread(() =>
            {
                var popups = AppViewModel.Popups;
                popups.OpenSync(PopupType.ServerSwitchingPopup, "alert");
                popups.OpenSync(PopupType.SelectAvatarPopup, "language");

                Assert.True(ModalPopup.Last.IsOpened);
                Assert.True(PlainPopup.Last == null || !PlainPopup.Last.IsOpened);

                ModalPopup.Last.CloseCallback(PopupType.ServerSwitchingPopup, true);

                Assert.False(ModalPopup.Last.IsOpened);
                Assert.True(PlainPopup.Last.IsOpened);
                Assert.Equal("language", PlainPopup.Last.State);
                Assert.Equal(PopupType.SelectAvatarPopup, popups.OpenedPopupType);
                popups.CloseAllPopups();
            });
        }

        [Fact]
        public void RefreshQueueRunsEachQueuedRefreshOnceAndSkipsRemovedOnes()
        {
            _start.OnMainThread(() =>
            {
                var runs = new List<string>();
                Action<Model.Gameplay.UserReadContext> removed = u => runs.Add("removed");
                Action<Model.Gameplay.UserReadContext> late = u => runs.Add("late");
                Action<Model.Gameplay.UserReadContext> first = u =>
                {
                    runs.Add(u == null ? "first without user" : "first");
                    AppViewModel.RefreshQueue.Enqueue(late);
                };
                var queue = AppViewModel.RefreshQueue;
                queue.Enqueue(removed);
                queue.Enqueue(first);
                queue.Dequeue(removed);

                queue.Refresh();
                queue.Refresh();

                Assert.Equal(new[] { "first", "late" }, runs);
            });
        }
    }

    public abstract class TestForm : MonoBehaviour, IForm
    {
        public abstract FormType Type { get; }
        public virtual bool IsPage { get { return false; } }
        public bool IsOpened { get; private set; }
        public object State { get; private set; }
        public FormOpenMethod LastOpen { get; private set; }

        public object GetRootContextState() { return State; }

        public void Open(FormOpenMethod method, object state)
        {
            IsOpened = true;
            LastOpen = method;
            State = state;
        }

        public void Close(FormOpenMethod method) { IsOpened = false; }
    }

    public class RootForm : TestForm
    {
        public override FormType Type { get { return FormType.AuthorizationForm; } }
    }

    public class PageForm : TestForm
    {
        public override FormType Type { get { return FormType.AnotherUserInfoForm; } }
        public override bool IsPage { get { return true; } }
    }

    public abstract class TestPopup : MonoBehaviour, IPopup
    {
        public abstract PopupType Type { get; }
        public abstract bool IsModal { get; }
        public bool IsOpened { get; private set; }
        public object State { get; private set; }
        public Action<PopupType, bool> CloseCallback { get; private set; }

        public void Open(object state, Action<PopupType, bool> closeCallback)
        {
            IsOpened = true;
            State = state;
            CloseCallback = closeCallback;
        }

        public void Close() { IsOpened = false; }

        public void TryCancel() { CloseCallback(Type, true); }
    }

    public class ModalPopup : TestPopup
    {
        public static ModalPopup Last;
        public ModalPopup() { Last = this; }
        public override PopupType Type { get { return PopupType.ServerSwitchingPopup; } }
        public override bool IsModal { get { return true; } }
    }

    public class PlainPopup : TestPopup
    {
        public static PlainPopup Last;
        public PlainPopup() { Last = this; }
        public override PopupType Type { get { return PopupType.SelectAvatarPopup; } }
        public override bool IsModal { get { return false; } }
    }
}
#endif
