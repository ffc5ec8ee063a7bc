/*
 * Shows a sector building either as a static sprite or as an instantiated content prefab. Set
 * stores the target name and path and calls SetState, which looks for the content in a loaded
 * bundle and then in Resources. If neither has it, it falls back to the sprite and may start an
 * asynchronous bundle load, whose callback later swaps in the content. Depth, click collider and
 * animation state follow whichever of the two is shown. _loadingTargetName tracks the one pending
 * load so that stale callbacks are ignored.
 */
using Assets.Dependencies.Logging;
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.Views;
using Assets.Views.Base.Common;
using UnityEngine;
using Assets.Views.Controls.MainScene.Sector.Building;
using Assets.ViewModel.Controls.MainScene.Sector.Buildings;
using Assets.Model.Common.Logging;
using Assets.Views.Base.Common.Animations;

// ReSharper disable once CheckNamespace
namespace Assets.Views.Stormfall.MainScene.Sector.Building
{
    public class SectorBuildingImage : SectorSlotImage
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// When set, SetState always uses the static sprite and drops any pending load.
        /// </summary>
        public bool DisableContent;

        private GameObject _content;
        private UIWidget _contentWidget;
        private IDepthProperty _depthedContent;
        private IBuildingAnimationStateSetter _animStateSetter;
        /// <summary>
        /// Depth requested through the Depth setter; it is kept while the sprite is shown and
        /// applied once content appears.
        /// </summary>
        private int _contentDepth;
        /// <summary>
        /// Name of the content whose bundle load is pending; null when no load is pending.
        /// </summary>
        private string _loadingTargetName;

        private string _targetName;
        private string _targetPath;

        public bool IsContentShowing
        {
            get { return _content != null && _content.activeSelf; }
        }

        public override int Depth
        {
            get { return IsContentShowing ? _contentDepth : base.Depth; }
            set
            {
                // The check is against the stored content depth, not the getter's value, so an
                // unchanged request skips UpdateDepth.
                if (_contentDepth == value)
                {
                    return;
                }

                _contentDepth = value;
                UpdateDepth();
            }
        }

        public override void SetState(SectorBuildingInfoContext.BuildingState state)
        {
            base.SetState(state);
            // A pending load for another target, or for content that will not be shown, is dropped.
            if (_loadingTargetName != _targetName || _targetPath == null || DisableContent)
            {
                _loadingTargetName = null;
            }

            // Without a target name only the base state changes; neither sprite nor content is
            // updated.
            if (string.IsNullOrEmpty(_targetName))
            {
                return;
            }

            // TryLoadContent runs only when a path exists and content is allowed; false from it
            // means no content is available yet.
            bool isSimpleSprite = _targetPath == null || DisableContent || !TryLoadContent(_targetName, _targetPath);
            if (isSimpleSprite)
            {
                // For example, target "tower" in the Broken state uses sprite "tower_b".
                string name = state == SectorBuildingInfoContext.BuildingState.Broken
                    ? string.Format("{0}_b", _targetName)
                    : _targetName;
                SetStaticSprite(name);
            }
            else
            {
                UpdateAnimState();
            }

            UpdateContentState(!isSimpleSprite);
        }

        protected void UpdateAnimState(bool force = false)
        {
            // Content without an animation setter is left alone, and the None state is never
            // forwarded.
            if (_animStateSetter == null || State == SectorBuildingInfoContext.BuildingState.None)
            {
                return;
            }

            // Forced states apply at once, which LoadContent needs right after instantiation;
            // otherwise the setter defers them.
            if (force)
            {
                _animStateSetter.SetState(State);
            }
            else
            {
                _animStateSetter.SetStateDeferred(State);
            }
        }

        public override void Set(string targetName, string targetPath, SectorBuildingInfoContext.BuildingState state, string defaultSprName = "")
        {
            _targetName = targetName;
            _targetPath = targetPath;
            SetState(state);
        }

        public void UpdateContentState(bool contentEnabled)
        {
            // Only one of sprite and content is visible, and the click collider is sized to the
            // visible widget.
            StaticSprite.enabled = !contentEnabled;
            UIWidget widget = contentEnabled ? _contentWidget : StaticSprite;
            if (widget != null)
            {
                SetClickColliderDimensions(widget);
            }

            if (IsContentShowing != contentEnabled && _content != null)
            {
                _content.SetActive(contentEnabled);
            }
        }

        private bool TryLoadContent(string targetName, string path)
        {
            // Content already showing under this name is reused rather than instantiated again.
            if (IsContentShowing && _content.name == targetName)
            {
                return true;
            }

            GameObject contentTemplate = GetContentTemplate(targetName, path);
            if (contentTemplate == null)
            {
                // The old content is destroyed and a bundle load may start; this returns true only
                // if that load finished at once and created content.
                RemoveContent();
                TryLoadBundleForContent(targetName);
                return _content != null;
            }

            LoadContent(contentTemplate, targetName);
            return true;
        }

        private void LoadContent(GameObject contentTemplate, string targetName)
        {
            RemoveContent();

            // Unity's bool conversion also treats a destroyed template as missing.
            if (!contentTemplate)
            {
                return;
            }

            _content = NGUITools.AddChild(gameObject, contentTemplate);
            _depthedContent = _content.GetComponent(typeof (IDepthProperty)) as IDepthProperty;
            _contentWidget = _content.GetComponent<UIWidget>();
            // Naming the instance after the target lets TryLoadContent recognise it later.
            _content.name = targetName;
            _animStateSetter = _content.GetComponent(typeof (IBuildingAnimationStateSetter)) as IBuildingAnimationStateSetter;
            // New content takes the current depth and state straight away.
            UpdateDepth();
            UpdateAnimState(true);
        }

        private GameObject GetContentTemplate(string targetName, string path)
        {
            // The bundle is tried first, then Resources at path + targetName; path "Buildings/"
            // with name "tower" loads "Buildings/tower".
            return GetContentTemplateFromBundle(targetName) ?? Resources.Load<GameObject>(path + targetName);
        }

        private GameObject GetContentTemplateFromBundle(string targetName)
        {
            return AppView.Bundles.GetGameObject(targetName);
        }

        private void TryLoadBundleForContent(string contentName)
        {
            // A null name or a load already pending for the same name returns at once, so no
            // duplicate request is made.
            if (contentName == null || _loadingTargetName == contentName)
            {
                return;
            }

            if (!AppView.Bundles.CanGetBundleForGameObject(contentName))
            {
                return;
            }

            // Set before the request so the callback can tell whether it is still wanted.
            _loadingTargetName = contentName;

            Log.InfoFormat("SectorBuildingImage: Starting load content = {0}", _loadingTargetName);

            var obj = AppView.Bundles.GetOrWaitGameObject(
                contentName,
                false,
                o =>
                {
                    // The callback is ignored if SetState cleared the pending load or another load
                    // replaced it.
                    if (_loadingTargetName == contentName)
                    {
                        OnObjectLoaded(o);
                    }
                },
                null);
            // A non-null return means the object is already available, so it is applied without
            // waiting.
            if (obj)
            {
                OnObjectLoaded(obj);
            }
        }

        private void OnObjectLoaded(GameObject obj)
        {
            // A null name means SetState cancelled the load or it was already handled.
            if (_loadingTargetName == null)
            {
                return;
            }

            Log.InfoFormat("SectorBuildingImage: Content {0} has been loaded", _loadingTargetName);

            LoadContent(obj, _loadingTargetName);

            if (_content != null)
            {
                UpdateContentState(true);
            }

            // Cleared so later SetState calls no longer treat this load as pending.
            _loadingTargetName = null;
        }

        private void UpdateDepth()
        {

            // While the sprite is shown, the depth goes to the base image.
            if (!IsContentShowing)
            {
                base.Depth = _contentDepth;
                return;
            }

            // Content with IDepthProperty sets its own depths; otherwise the root widget gets the
            // depth and child widgets are numbered from depth + 1.
            if (_depthedContent != null)
            {
                _depthedContent.Depth = _contentDepth;
            }
            else
            {
                if (_contentWidget != null)
                {
                    SectorBuildingDepthManager.SetDepthToWidget(_contentWidget, _contentDepth);
                }
                SectorBuildingDepthManager.SetChildrenDepth(_content.transform, _contentDepth, 1);
            }
        }

        private void RemoveContent()
        {
            if (_content != null)
            {
                // Destroy is deferred to the end of the frame, but the references are cleared at
                // once so IsContentShowing reports false right away.
                Destroy(_content);
            }
            _depthedContent = null;
            _contentWidget = null;
            _content = null;
        }

        public override void SetHsv(Vector3 from, Vector3 to, float duration, AnimationCurve curve)
        {
            // The HSV tween goes to every active UIBasicSprite under this object, which covers the
            // sprite and the content alike.
            var comps = GetComponentsInChildren<UIBasicSprite>();
            if (comps.Length > 0)
            {
                foreach (var comp in comps)
                {
                    SetHsv(comp, from, to, curve, duration);
                }
            }
        }

        public override void ResetHsv()
        {
            // Resets the same set of active sprites that SetHsv changes.
            var comps = GetComponentsInChildren<UIBasicSprite>();
            if (comps.Length > 0)
            {
                foreach (var comp in comps)
                {
                    ResetHsv(comp);
                }
            }
        }
    }
}
