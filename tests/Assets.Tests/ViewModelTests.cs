using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Assets.Model;
using Assets.ViewModel;
using Assets.ViewModel.Base;
using Assets.ViewModel.Common.Navigation;
using Assets.Views;
using UnityEngine;
using Xunit;

namespace Assets.Tests
{
    /// <summary>
    /// The navigation rules the screens rest on, through AppViewModel's own managers. The model
    /// binds one main thread, so every test body runs on the same thread.
    /// </summary>
    public class ViewModelTests
    {
        private static readonly BlockingCollection<Action> MainThread = StartMainThread();

        private static BlockingCollection<Action> StartMainThread()
        {
            var queue = new BlockingCollection<Action>();
            new Thread(() => { foreach (var a in queue.GetConsumingEnumerable()) a(); }) { IsBackground = true }.Start();
            queue.Add(() =>
            {
                AppModel.MainThread.InitOnMainThread();
                var dir = Path.Combine(AppContext.BaseDirectory, "Resources", "Prefabs");
                WritePrefab(dir, "Forms/AllianceInfoForm", typeof(RootForm));
                WritePrefab(dir, "Forms/AllianceDescriptionForm", typeof(PageForm));
                WritePrefab(dir, "Popups/AlertPopup", typeof(ModalPopup));
                WritePrefab(dir, "Popups/ChooseLanguagePopup", typeof(PlainPopup));
                new GameObject("UI Root").AddComponent<UIRoot>();
                AppViewModel.Init(new TestAppView(), new AppConfig());
            });
            return queue;
        }

        private static void WritePrefab(string dir, string name, Type component)
        {
            var file = Path.Combine(dir, name + ".prefab");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, component.FullName + "\n");
        }

        private static void OnMainThread(Action body)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                MainThread.Add(() =>
                {
                    try { body(); } catch (Exception e) { error = e; }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null) throw new Exception(error.Message, error);
        }

        [Fact]
        public void PageOpensOverFormAndBackReturnsToIt()
        {
            OnMainThread(() =>
            {
                var forms = AppViewModel.Forms;
                forms.OpenSync(FormType.AllianceInfoForm, "root state");
                forms.OpenSync(FormType.AllianceDescriptionForm);

                Assert.Equal(FormType.AllianceDescriptionForm, forms.CurrentForm.Type);
                Assert.Equal(FormType.AllianceInfoForm, forms.PreviousForm.Type);
                Assert.False(forms.PreviousForm.IsOpened);

                forms.OpenPreviousSync();
                var root = (TestForm)forms.CurrentForm;
                Assert.Equal(FormType.AllianceInfoForm, root.Type);
                Assert.True(root.IsOpened);
                Assert.Equal(FormOpenMethod.PrevPage, root.LastOpen);
                Assert.Equal("root state", root.State);

                forms.CloseSync();
                Assert.Null(forms.CurrentForm);
                Assert.False(forms.FormsChainOpened.Value);
            });
        }

        [Fact]
        public void PopupWaitsBehindModalPopupUntilItCloses()
        {
            OnMainThread(() =>
            {
                var popups = AppViewModel.Popups;
                popups.OpenSync(PopupType.AlertPopup, "alert");
                popups.OpenSync(PopupType.ChooseLanguagePopup, "language");

                Assert.True(ModalPopup.Last.IsOpened);
                Assert.True(PlainPopup.Last == null || !PlainPopup.Last.IsOpened);

                ModalPopup.Last.CloseCallback(PopupType.AlertPopup, true);

                Assert.False(ModalPopup.Last.IsOpened);
                Assert.True(PlainPopup.Last.IsOpened);
                Assert.Equal("language", PlainPopup.Last.State);
                popups.CloseAllPopups();
            });
        }

        [Fact]
        public void RefreshQueueRunsEachQueuedRefreshOnceAndSkipsRemovedOnes()
        {
            OnMainThread(() =>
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

                Assert.Equal(new[] { "first without user", "late" }, runs);
            });
        }
    }

    public class TestAppView : IAppView
    {
        public bool IsHdModeSupported { get { return false; } }
        public bool IsHdModeSwitchable { get { return false; } }
        public bool IsHdModeEnabled { get { return false; } }

        public void SwitchToScene(int delaySeconds, SceneId sceneId, Action onLoaded)
        {
            onLoaded();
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
        public override FormType Type { get { return FormType.AllianceInfoForm; } }
    }

    public class PageForm : TestForm
    {
        public override FormType Type { get { return FormType.AllianceDescriptionForm; } }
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
        public override PopupType Type { get { return PopupType.AlertPopup; } }
        public override bool IsModal { get { return true; } }
    }

    public class PlainPopup : TestPopup
    {
        public static PlainPopup Last;
        public PlainPopup() { Last = this; }
        public override PopupType Type { get { return PopupType.ChooseLanguagePopup; } }
        public override bool IsModal { get { return false; } }
    }
}
