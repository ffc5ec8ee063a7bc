/*
 * Makes the main scene use the Stormfall variant of its context: the GetContext override returns a
 * new StormfallMainSceneContext on each call.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Stormfall.Controls.MainScene;
using Assets.Views.Base.Controls.MainScene;
using Assets.Views.Controls.MainScene.Navigation;
using Assets.ViewModel.Controls.MainScene;

namespace Assets.Views.Stormfall.MainScene
{
    public class StormfallMainSceneView : MainSceneView
    {
	    protected override MainSceneContext GetContext()
	    {
            return new StormfallMainSceneContext();
	    }
    }
}
