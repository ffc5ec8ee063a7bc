/*
 * Builds the main scene with the Stormfall sector context and a VIP context, passing null as the
 * base constructor's third argument.
 */
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Controls.MainScene;
using Assets.ViewModel.Stormfall.Controls.MainScene.Sector;

namespace Assets.ViewModel.Stormfall.Controls.MainScene
{
    public class StormfallMainSceneContext : MainSceneContext
    {
        public StormfallMainSceneContext()
            : base(new StormfallSectorContext(), new MainSceneVipContext(), null)
        {
        }
    }
}
