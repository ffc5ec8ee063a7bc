/*
 * Forwards clicks from an assigned drag handler to the bound command, subscribing on awake and
 * unsubscribing on destroy; without a handler nothing is wired.
 */
using Assets.Views.Common.Binding.Commands;
using UnityEngine;
using Assets.Views.Controls;

namespace Assets.Views.Base.Controls.MainScene.Sector.Building
{
    public class SectorBuildingSimpleBinding : NguiCommandBinding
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
