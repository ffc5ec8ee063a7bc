using System.Collections.Generic;
using System.Linq;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Views.Base.Common.Misc.Managing;
using Assets.Views.Common;
using Assets.Views.Common.Binding.Commands;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Common.Binding.UI.Text;
using Assets.Views.Common.Utils;
using Assets.Views.Controls;
using Assets.Views.Controls.Layouts;
using Assets.Views.NGUI.Extensions.Bindings.UI;
using UnityEngine;
using Xunit;

namespace Assets.Tests
{
    /// <summary>
    /// Runs in the player's frames: the engine's objects belong to its one main thread.
    /// </summary>
    [Collection("Start")]
    public class ViewsTests
    {
        private readonly StartFixture _start;

        public ViewsTests(StartFixture start)
        {
            _start = start;
        }

        public class ItemContext : SimpleContext
        {
            public readonly StringProperty Title = new StringProperty();
            public readonly IntProperty Tab = new IntProperty();
            public int Hits;

            public void Hit()
            {
                Hits++;
            }
        }

        /// <summary>
        /// An item made as a list makes its items: a template cloned under the list with
        /// AddChildWithInit, its data context set in the init callback.
        /// </summary>
        private static GameObject MakeItem(ItemContext context)
        {
            var template = new GameObject("template");
            var label = template.AddComponent<UILabel>();
            template.AddComponent<NguiTextBinding>().Path = new BindingPath("Title");
            template.AddComponent<NguiOnClickBinding>().Path = new BindingPath("Hit");
            var list = new GameObject("list");
            return list.AddChildWithInit(template, item => item.AddComponent<NguiVariableDataContext>().SetContext(context));
        }

        [Fact]
        public void PropertyChangeReachesTheBoundLabel()
        {
            _start.OnMainThread(() =>
            {
                var context = new ItemContext();
                context.Title.Set("first");
                var item = MakeItem(context);

                Assert.Equal("first", item.GetComponent<UILabel>().text);
                context.Title.Set("second");
                Assert.Equal("second", item.GetComponent<UILabel>().text);
            });
        }

        [Fact]
        public void ClickReachesTheBoundCommand()
        {
            _start.OnMainThread(() =>
            {
                var context = new ItemContext();
                var item = MakeItem(context);

                item.SendMessage("OnClick");

                Assert.Equal(1, context.Hits);
            });
        }

        /// <summary>
        /// The first tap on an Android text field makes the native dialog's manager, which sets the
        /// dialog up without an error.
        /// </summary>
        [Fact]
        public void FirstAndroidInputOpenSetsTheDialogUpWithoutError()
        {
            var log = StartFixture.Logged(text => _start.OnMainThread(() =>
            {
                var input = new GameObject("input").AddComponent<AndroidKeyboardInput>();
                input.OnClick();
            }));

            Assert.DoesNotContain("[AndroidInputManager]", log);
        }

        /// <summary>
        /// A button on a label takes its hover colour when hovered.
        /// </summary>
        [Fact]
        public void HoverTintsAButtonWhoseWidgetIsALabel()
        {
            _start.OnMainThread(() =>
            {
                var go = new GameObject("button");
                var label = go.AddComponent<UILabel>();
                var button = go.AddComponent<ButtonHsvSimple>();
                button.duration = 0f;

                go.SendMessage("OnHover", true);

                Assert.Equal(button.hover, label.Hsv);
            });
        }

        /// <summary>
        /// A loader switched between two templates, back to the first (its instance reused) and
        /// to the second again shows only the second.
        /// </summary>
        [Fact]
        public void LoaderSwitchedBackToAReusedTemplateAndOnShowsTheLastChosen()
        {
            _start.OnMainThread(() =>
            {
                var context = new ItemContext();
                var template = new GameObject("template");
                template.SetActive(false);
                var loader = template.AddComponent<ModuleLoader>();
                loader.LoadType = ModuleLoader.LoadTypes.OnDemand;
                var binding = template.AddComponent<MultiLoaderBinding>();
                binding.Path = new BindingPath("Tab");
                binding.Values = new List<GameObject> { new GameObject("a"), new GameObject("b") };
                binding.Target = loader;
                var item = new GameObject("list").AddChildWithInit(template,
                    i => i.AddComponent<NguiVariableDataContext>().SetContext(context), true);

                foreach (var tab in new[] { 1, 0, 1 })
                    context.Tab.Set(tab);

                var shown = item.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name);
                Assert.Equal(new[] { "b(Clone)" }, shown);
            });
        }

        /// <summary>
        /// A child the layout skips resizing while the layout is disabled leaves it alone.
        /// </summary>
        [Fact]
        public void DisabledLayoutIgnoresASkippedChildsResize()
        {
            _start.OnMainThread(() =>
            {
                var go = new GameObject("layout");
                go.AddComponent<UIWidget>();
                var layout = go.AddComponent<LineLayout>();
                var skipped = new GameObject("skipped");
                skipped.transform.parent = go.transform;
                var widget = skipped.AddComponent<UIWidget>();
                skipped.AddComponent<SkipLayout>();
                layout.Execute();
                var repositions = 0;
                layout.OnRepostion += () => repositions++;

                layout.enabled = false;
                widget.width = 200;

                Assert.Equal(0, repositions);
            });
        }

        /// <summary>
        /// A scroll view hidden and shown again while its delayed reset waits still resets.
        /// </summary>
        [Fact]
        public void ScrollViewHiddenDuringADelayedResetResetsLater()
        {
            ScrollView view = null;
            var moves = 0;
            _start.OnMainThread(() =>
            {
                var go = new GameObject("scroll");
                go.SetActive(false);
                go.AddComponent<UIPanel>();
                view = go.AddComponent<ScrollView>();
                view.NeedResetOnLoad = false;
                go.SetActive(true);
                view.OnRelativeMove += offset => moves++;
                view.ResetOnNextFrame();
                go.SetActive(false);
                go.SetActive(true);
            });

            _start.WaitFor(() => { view.ResetOnNextFrame(); return moves > 0; }, "the scroll view's reset");
            _start.OnMainThread(() => Object.Destroy(view.gameObject));
        }
    }
}
