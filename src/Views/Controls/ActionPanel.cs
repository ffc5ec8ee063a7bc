/*
 * Drives a panel of tabs that opens and closes, with each tab chosen by a clickable button and the
 * whole panel toggled by an optional open button. Init wires the buttons, hides every tab, and
 * subscribes ClosePanel to several main-scene view-model changes and to camera presses; it also
 * lets the wizard request a state. Open and close requests end in UpdateState. UpdateState plays
 * or snaps the panel's UITweener components, shows or hides the tab, updates the open button and
 * raises OnStateChanged. When tweens exist, the tab appears only after the first tween finishes,
 * through TweenFix.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Assets.ViewModel;
using Assets.ViewModel.Common.Navigation;
using Assets.Views.Common;
using Assets.Views.Controls.MainScene.Navigation;

using UnityEngine;
using Assets.ViewModel.Base.Controls.ActionPanel;


namespace Assets.Views.Controls
{
    [AddComponentMenu("Braredex/UI/Controls/Action Panel Script")]
    public class ActionPanel<TContext> : BaseView<TContext>, IGentlyDisabler
        where TContext : ActionPanelContext, new()
    {
        public ActionPanelOpenButton OpenButton;

        public List<GameObject> Buttons;

        public List<GameObject> Tabs;


        private bool _isInited;

        private bool _isOpened;
        /// <summary>
        /// Index of the tab to show on the next open; it is kept while the panel is closed.
        /// </summary>
        private int _lastSelectedIntex;

        private UITweener[] _contentTweens;

        private GameObject _selectedTab;
        private TabButton _selectedButton;

        /// <summary>
        /// Index of the tab now shown, or -1 when none is.
        /// </summary>
        private int _selectedIndex = -1;

        /// <summary>
        /// Before Init, only the flag is stored and nothing changes on screen. Afterwards, a real
        /// change runs an animated UpdateState, and setting the current value does nothing.
        /// </summary>
        public bool IsOpened
        {
            get
            {
                return _isOpened;
            }

            set
            {
                if (_isInited == false)
                {
                    _isOpened = value;
                    return;
                }

                if (_isOpened != value)
                {
                    UpdateState(value, false);
                }
            }
        }
        
        public bool GentlyDisabled { get; private set; }

        /// <summary>
        /// Raised with the new state each time the panel opens or closes.
        /// </summary>
        public event Action<bool> OnStateChanged;

        protected virtual void Start()
        {
            if (!_isInited)
            {
                Init();
            }
        }

        /// <summary>
        /// Closes without animation, so the panel is shut when the component is enabled again.
        /// </summary>
        protected override void OnDisabled()
        {
            base.OnDisabled();

            UpdateState(false, true);
        }

        /// <summary>
        /// Only clears the flag; the panel stays closed until it is opened again.
        /// </summary>
        public void EnableGently()
        {
            GentlyDisabled = false;
        }
        
        public void DisableGently()
        {
            GentlyDisabled = true;
            UpdateState(false, true);
        }

        private void Init()
        {
            if ( _isInited )
            {
                return;
            }

            InitButtons();
            InitPanels();
            InitOpenButton();

            _contentTweens = GetComponents<UITweener>();

            if(_contentTweens != null && _contentTweens.Length > 0)
            {
                // Only the first tween is watched. When an opening animation finishes, the last
                // selected tab is shown; when a closing one finishes, the state is already false
                // and nothing happens.
                _contentTweens[0].AddOnFinished(() =>
                { 
                    
                    if (_isOpened)
                    {
                        StartCoroutine("TweenFix");
                    }
                });
            }

            AppViewModel.MainScene.Context.SectorActive.OnChange += ClosePanel;
            AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.OnChange += ClosePanel;
            AppViewModel.MainScene.Context.GlobalMap.MapPosInputContext.IsShowMapPosInput.OnChange += ClosePanel;

            AppViewModel.MainScene.Context.Wizard.ActionPanelStateRequested += OnWizardRequestedState;

            // The sector module or its camera may be absent, so camera presses close the panel
            // only when both exist.
            if (MainSceneView.Modules.Sector != null && MainSceneView.Modules.Sector.DragCamera != null)
            {
                MainSceneView.Modules.Sector.DragCamera.OnCameraPressed += ClosePanel;
            }

            _isInited = true;
        }

        /// <summary>
        /// The open button is detached before the context check, so it is released even when the
        /// scene context is gone and the remaining unsubscriptions are skipped.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (OpenButton != null)
            {
                OpenButton.OnButtonClick -= OnActionPanelButtonClick;
            }

            if (AppViewModel.MainScene.Context == null)
            {
                return;
            }
            
            if (MainSceneView.Modules.Sector != null && MainSceneView.Modules.Sector.DragCamera != null)
            {
                MainSceneView.Modules.Sector.DragCamera.OnCameraPressed -= ClosePanel;
            }
            
            AppViewModel.MainScene.Context.SectorActive.OnChange -= ClosePanel;
            AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.OnChange -= ClosePanel;
            AppViewModel.MainScene.Context.GlobalMap.MapPosInputContext.IsShowMapPosInput.OnChange -= ClosePanel;

            AppViewModel.MainScene.Context.Wizard.ActionPanelStateRequested -= OnWizardRequestedState;
        }
        
        private IEnumerator TweenFix()
        {
            yield return new WaitForEndOfFrame();

            SelectTabWithIndex(_lastSelectedIntex);
        }

        private void InitOpenButton()
        {
            if (OpenButton != null)
            {
                OpenButton.OnButtonClick += OnActionPanelButtonClick;
            }
        }

        private void InitButtons()
        {
            for (var i = 0; i < Buttons.Count; i++)
            {
                var button = Buttons[i];

                // Each tab button needs a BoxCollider to receive clicks; a missing one fails Init
                // with an ArgumentException.
                if (button.GetComponent<BoxCollider>() == null)
                {
                    throw new ArgumentException("GameObjects in ActionPanel::Buttons must contain BoxColider");
                }

                var behaviour = button.AddComponent<TabButtonBehaviour>();
                // Copies the loop variable so each click handler keeps its own index instead of
                // the final value of i.
                var index = i;

                // On a closed panel, the click remembers this tab and opens. On an open panel, the
                // same tab closes it and another tab switches to it at once.
                behaviour.Click += () =>
                {
                    if (!IsOpened)
                    {
                        HideGlobalMapCalc();
                        _lastSelectedIntex = index;
                        IsOpened = !IsOpened;
                    }
                    else if (_selectedIndex == index)
                    {
                        IsOpened = false;
                    }
                    else
                    {
                        SelectTabWithIndex(index);
                    }
                };
            }
        }

        private void InitPanels()
        {
            foreach (GameObject panel in Tabs)
            {
                panel.SetActive(false);
            }
        }

        /// <summary>
        /// Hides the current tab and unselects its button, then shows the tab and selects the
        /// button at index where each list has one. An index of -1, or one beyond both lists, just
        /// clears the selection; only an in-range index is remembered for the next open. Repeating
        /// the current index does nothing.
        /// </summary>
        private void SelectTabWithIndex( int index )
        {
            if (_selectedIndex == index)
            {
                return;
            }

            if (_selectedTab != null)
            {
                _selectedTab.SetActive(false);
            }

            if (_selectedButton != null)
            {
                _selectedButton.IsSelected = false;
            }

            if (index > -1)
            {
                if (index < Tabs.Count || index < Buttons.Count)
                {
                    if (Tabs.Count > index)
                    {
                        _selectedTab = Tabs[index];
                        _selectedTab.SetActive(true);
                    }

                    if (Buttons.Count > index)
                    {
                        _selectedButton = Buttons[index].GetComponent<TabButton>();

                        if (_selectedButton != null)
                        {
                            _selectedButton.IsSelected = true;
                        }
                    }

                    _lastSelectedIntex = index;
                }
            }

            _selectedIndex = index;
        }

        /// <summary>
        /// Runs Init first, because OnDisabled and DisableGently may call here before Start.
        /// Immediate mode jumps each tween to its end sample. Otherwise the factor is reset to the
        /// start of that direction, and the tween plays forward to open or in reverse to close.
        /// </summary>
        private void UpdateState(bool open, bool immediate)
        {
            if (!_isInited)
            {
                Init();
            }

            _isOpened = open;

            if (_contentTweens != null)
            {
                foreach (UITweener tween in _contentTweens)
                {
                    if (immediate)
                    {
                        tween.Sample(open ? 1.0f : 0.0f, false);
                    }
                    else
                    {
                        tween.tweenFactor = (open ? 0 : 1);
                        tween.Play(open);
                    }
                }
            }
            else
            {
                // Without tweens, the tab is switched directly: the remembered one on open, none
                // on close.
                SelectTabWithIndex(open ? _lastSelectedIntex : -1);
            }

            // Closing always clears the tab, also while the close tween is playing.
            if (!open)
            {
                SelectTabWithIndex(-1);
            }

            if (OpenButton != null)
            {
                OpenButton.SetIsOpened(open, false);
            }

            if (OnStateChanged != null)
            {
                OnStateChanged(open);
            }
        }

        private void HideGlobalMapCalc()
        {
            AppViewModel.MainScene.Context.GlobalMap.MapPosInputContext.IsShowMapPosInput.Set(false);
        }

        private void OnWizardRequestedState(bool opened)
        {
            IsOpened = opened;
        }

        /// <summary>
        /// Opening from this button also hides the map position input and shows the last remembered
        /// tab.
        /// </summary>
        private void OnActionPanelButtonClick()
        {
            if (!IsOpened)
            {
                HideGlobalMapCalc();
            }

            IsOpened = !IsOpened;
        }

        private void ClosePanel()
        {
            IsOpened = false;
        }
    }
}
