/*
 * Keeps a swipe strip in step with the selected chat tab. Each item reads its tab from the bound
 * BottomChatItemContext. When the current tab changes, or the item is enabled again, the item
 * whose tab matches tells the parent MultiSwipeMoveController to scroll to it. The item's index
 * comes from parsing its widget's GameObject name as an integer.
 */
using System;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.Views.Common.Binding.Core;
using UnityEngine;
using Assets.ViewModel;

namespace Assets.Views.NGUI.Extensions.Swipe
{
    [RequireComponent(typeof(UIWidget))]
    public class MiniChatSwipeItem : SwipeDragHandler
    {
        private ChatTab _currentTab;
        private UIWidget _currentWidget;
        private MultiSwipeMoveController _controller;

        protected override void Start()
        {
            base.Start();
            // This handler is added before the controller and context lookups, which can throw.
            // OnDestroy removes it through TryGetContext and skips that step when TryGetContext
            // returns null.
            AppViewModel.MainScene.Context.Chat.CurrentTab.OnChange += RefreshCurrentChatTab;
            _currentWidget = GetComponent<UIWidget>();

            _controller = GetComponentInParent<MultiSwipeMoveController>();
            if (_controller == null)
            {
                throw new Exception("MultiSwipeMoveController not found");
            }

            var bind = GetComponent<NguiDataContext>().Context as BottomChatItemContext;
            if (bind != null)
            {
                _currentTab = bind.Tab;
            }
            else
            {
                throw new Exception("Context not found");
            }

            RefreshCurrentChatTab();
        }

        protected void OnEnable()
        {
            // OnEnable can run before Start, when these fields are still unset, so the refresh is
            // skipped then.
            if (_controller == null || _currentWidget == null)
            {
                return;
            }

            RefreshCurrentChatTab();
        }

        protected void OnDestroy()
        {
            var context = AppViewModel.MainScene.TryGetContext();
            if (context != null)
            {
                context.Chat.CurrentTab.OnChange -= RefreshCurrentChatTab;
            }
        }

        private void RefreshCurrentChatTab()
        {
            if (_currentTab != (ChatTab)AppViewModel.MainScene.Context.Chat.CurrentTab)
            {
                return;
            }

            var itemIndex = 0;
            // A name that is not an integer, such as "Item", is ignored and the strip stays where
            // it is; a name of "2" selects index 2.
            if (int.TryParse(_currentWidget.name, out itemIndex))
            {
                _controller.SetActiveElement(itemIndex);
            }
        }
    }
}
