#if WEB_IN_BUILD
using Assets.ViewModel;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.Views.Base.Forms;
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
