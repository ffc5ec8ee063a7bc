#if WEB_IN_BUILD
using System;
using System.Threading;
using Assets.ViewModel;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.Views.Base.Forms;
using Assets.Views.Controls.MainScene.Navigation;
using UnityEngine;
using Xunit;

namespace Assets.Tests
{
    /// <summary>
    /// The main scene's own views (the player's level 2) and the screens they open, in the player's frames.
    /// </summary>
    [Collection("Start")]
    public class SceneTests
    {
        private readonly StartFixture _start;

        public SceneTests(StartFixture start)
        {
            _start = start;
        }

        /// <summary>
        /// The bottom menu the scene holds opens the black market on its button's call, and the
        /// market switches tabs as its tab buttons' binding sets the index.
        /// </summary>
        [Fact]
        public void BottomMenuButtonOpensTheBlackMarketWhichSwitchesTabs()
        {
            BlackMarketForm form = null;
            _start.OnMainThread(() => UnityEngine.Object.FindObjectOfType<BottomMenuView>().Context.OnShowBlackMarketClick());
            try
            {
                for (var i = 0; i < 100 && form == null; i++)
                {
                    _start.OnMainThread(() => form = AppViewModel.Forms.CurrentForm as BlackMarketForm);
                    if (form == null)
                        Thread.Sleep(TimeSpan.FromMilliseconds(50));
                }
                Assert.NotNull(form);

                _start.OnMainThread(() =>
                {
                    Assert.True(((IContext)form.Context.Items).Enabled);
                    form.Context.TabIndex.Set((int)BlackMarketContext.Tab.Troops);
                    Assert.True(((IContext)form.Context.Troops).Enabled);
                    Assert.False(((IContext)form.Context.Items).Enabled);
                });
            }
            finally
            {
                _start.OnMainThread(() => AppViewModel.Forms.CloseSync());
            }
        }

        /// <summary>
        /// A form made on its layer is shown at once, but its context waits for Open: the first
        /// refresh sees the state and what OnOpened hands the context (the market's header, which
        /// its tab switch reads), and closing switches the context off again.
        /// </summary>
        [Fact]
        public void FormContextIsFirstEnabledWithItsStateOnOpen()
        {
            _start.OnMainThread(() =>
            {
                var instance = AppViewModel.Layers.AddObject(LayerId.Forms, Resources.Load<GameObject>("Prefabs/Forms/BlackMarketForm"));
                try
                {
                    var form = instance.GetComponent<BlackMarketForm>();
                    Assert.True(instance.activeInHierarchy);
                    Assert.False(((IContext)form.Context).Enabled);

                    var state = new BlackMarketContext.State();
                    form.Open(FormOpenMethod.Clean, state);
                    Assert.True(((IContext)form.Context).Enabled);
                    Assert.Same(state, form.Context.CurrentState);
                    Assert.Equal((int)BlackMarketContext.Tab.Items, form.Context.TabIndex.Value);
                    Assert.True(((IContext)form.Context.Items).Enabled);

                    form.Close(FormOpenMethod.Clean);
                    Assert.False(((IContext)form.Context).Enabled);
                }
                finally
                {
                    UnityEngine.Object.Destroy(instance);
                }
            });
        }
    }
}
#endif
