/*
 * Runs the bound command whenever the collider handler reports a click. The handler is attached in
 * OnAwake and detached in OnDestroyed, and without a handler no click is ever forwarded.
 */
using CommandBinding = Assets.Views.Common.Binding.Commands.NguiCommandBinding;
using Assets.Views.Controls;

// ReSharper disable once CheckNamespace
namespace Assets.Views.Stormfall.MainScene.Sector.Building
{
    public class SectorBuildingSimpleBinding : CommandBinding
    {
        public DragHandler ColliderHandler;

        protected override void OnAwake()
        {
            if (ColliderHandler != null)
            {
                ColliderHandler.Clicked += InvokeCommand;
            }
        }

        protected override void OnDestroyed()
        {
            if (ColliderHandler != null)
            {
                ColliderHandler.Clicked -= InvokeCommand;
            }
        }
    }
}
