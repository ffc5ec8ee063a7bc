/*
 * Adds a drag command to the click and long-press commands of OnLongPressBinding. The inherited
 * LongPressHandler must be a DragHandler; when it is, OnAwake subscribes DoDragAction to its
 * Draged event, and OnDestroyed removes it. DoDragAction runs the command that Bind resolves from
 * DragPath.
 */
using System;
using System.Reflection;
using Assets.Model.Common.Logging;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Controls;
using UnityEngine;
using Assets.Dependencies.Logging;

namespace Assets.Views.Common.Binding.UI
{
    [AddComponentMenu("Braredex/Bindings/On Drag Binding")]
    public class OnDragBinding : OnLongPressBinding
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public BindingPath DragPath;

        protected Delegate DragCommand;

        private DragHandler _dragHandler;

        protected override void RegisterPaths()
        {
            // The base call comes first, so the click and long-press paths stay registered along
            // with DragPath.
            base.RegisterPaths();
            RegisterPath(ref DragPath);
        }

        protected override void OnAwake()
        {
            base.OnAwake();

            // A missing handler, or one of another type, gives null here. Only drag is then
            // skipped; any click and long-press subscriptions made by base.OnAwake remain.
            _dragHandler = LongPressHandler as DragHandler;

            if (_dragHandler == null)
            {
                Log.Warn("DragHandler not found");
                return;
            }

            _dragHandler.Draged += DoDragAction;
        }

        protected override void OnDestroyed()
        {
            base.OnDestroyed();
            
            if (_dragHandler != null)
            {
                _dragHandler.Draged -= DoDragAction;
            }
        }

        protected override void Bind()
        {
            base.Bind();

            if (!DragPath.Empty)
            {
                DragCommand = FindCommand(DragPath);
            }
        }

        protected override void Unbind()
        {
            base.Unbind();

            DragCommand = null;
        }


        /// <summary>
        /// The drag vector is not passed on: the command is invoked with no arguments. Nothing
        /// happens while unbound, because Unbind clears DragCommand.
        /// </summary>
        public void DoDragAction(Vector2 vector2)
        {
            if (DragCommand != null)
            {
                DragCommand.DynamicInvoke();
            }
        }
    }
}
