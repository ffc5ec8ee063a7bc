/*
 * Base for views that show the main scene's global map context: Awake takes that context from the
 * main scene view model and stores it both as the typed Context and the base one. Enable, disable
 * and destroy are sealed and routed to the Bind, Unbind, OnAwake and OnDestroyed hooks, so
 * subclasses override only those; Unbind runs on both disable and destroy.
 */
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Views.Common;
using MainSceneViewModel = Assets.ViewModel.AppViewModel.MainScene;

namespace Assets.Views.Controls.MainScene.Map
{
    public class GlobalMapBaseView : BaseView
    {
        public new GlobalMapContext Context { get; private set; }

        public sealed override bool HoldsContext
        {
            get { return false; }
        }

        protected sealed override void Awake()
        {
            // The context is assigned before base.Awake so the base setup already sees it.
            base.Context = Context = MainSceneViewModel.Context.GlobalMap;
            base.Awake();
            OnAwake();
        }

        protected sealed override void OnEnabled()
        {
            Bind();
        }

        protected sealed override void OnDisabled()
        {
            Unbind();
        }

        protected sealed override void OnDestroy()
        {
            Unbind();
            OnDestroyed();
        }

        protected virtual void Bind() { }
        protected virtual void Unbind() { }
        protected virtual void OnAwake() { }
        protected virtual void OnDestroyed() { }
    }
}
