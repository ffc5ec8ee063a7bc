/*
 * Shows a sector building either as a static atlas sprite or as an animation prefab instance,
 * choosing between them each time the state is set. Set stores the name and prefab path and calls
 * SetState, which tries the bundle and then Resources. If neither has the prefab, it starts a
 * bundle download whose callback, OnObjectLoaded, installs the content only if it still matches
 * the current target. While content is showing, Depth uses the cached _contentDepth and pushes it
 * to the content; otherwise it uses the static sprite. The click collider is resized to whichever
 * of the two is visible.
 */
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Managers.UiPoolManager;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.Views.Base.Common.Animations.Tweens;
using Assets.Views.Controls.Helpers;
using Assets.Views.Controls.MainScene.Sector.Building;
using SpriteWithAnimations;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Sector.Building
{
    /// <summary>
    /// Лэйаут строения (просто картинка)
    /// </summary>
    public class SectorBuildingImage : SectorSlotImage
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// When true, SetState always shows the static sprite, and a finished bundle download is
        /// discarded instead of shown.
        /// </summary>
        public bool DisableContent;

        /// <summary>
        /// Объект для отображения анимации строения
        /// </summary>
        private GameObject _content;

        /// <summary>
        /// Components found on the instantiated content in LoadContent; each may be null if the
        /// prefab lacks it.
        /// </summary>
        private UIWidget _contentWidget;
        private IDepthProperty _depthedContent;
        private IBuildingAnimationStateSetter _animStateSetter;

        /// <summary>
        /// Кешированная позиция по Z (actual depth) контента (если есть)
        /// </summary>
        private int _contentDepth;

        /// <summary>
        /// Name of the bundle download in flight, or null; it blocks a second request for the same
        /// name and lets a late callback be ignored once the target has changed.
        /// </summary>
        private string _loadingTargetName;
        private string _targetName;
        private string _targetPath;

        public bool IsContentShowing { get { return _content != null && _content.activeSelf; } }

        /// <summary>
        /// The getter returns the cached value only while content is active. The setter ignores an
        /// unchanged value, so setting 10 twice runs UpdateDepth once.
        /// </summary>
        public override int Depth
        {
            get { return IsContentShowing ? _contentDepth : base.Depth; }
            set
            {
                if (_contentDepth == value) return;
                _contentDepth = value;
                UpdateDepth();
            }
        }

        public override void SetState(SectorBuildingInfoContext.BuildingState state)
        {
            base.SetState(state);

            // With no target name nothing is loaded, the static sprite keeps its previous image,
            // and only the base state is recorded.
            if (string.IsNullOrEmpty(_targetName)) return;

            // The static sprite is used when there is no prefab path (the parent view passes null
            // when animation is off), when content is disabled, or when the prefab cannot be
            // installed now; short-circuiting means TryLoadContent runs only when the first two
            // are false.
            var showStatic = _targetPath == null || DisableContent || !TryLoadContent(_targetName, _targetPath);
            if (showStatic)
            {
                // A broken building uses the target name with _b appended, so target "b1" shows
                // sprite "b1_b".
                var stateName = (state == SectorBuildingInfoContext.BuildingState.Broken)
                                 ? _targetName + "" + "_b"
                                 : _targetName;
                SetStaticSprite(stateName);
            }
            else
            {
                UpdateAnimState(); // узнаем состояние строения для анимации
            }
            // Runs in both branches so the sprite, collider and content activity always match the
            // choice just made.
            UpdateContentState(!showStatic); //включаем или выключаем анимацию
        }

        /// <summary>
        /// Forwards State to the content's animation setter, immediately when force is set (as
        /// right after instantiation) and deferred otherwise; skipped without a setter or when the
        /// state is None.
        /// </summary>
        protected void UpdateAnimState(bool force = false)
        {
            if (_animStateSetter == null || State == SectorBuildingInfoContext.BuildingState.None)
                return;

            if (force)
                _animStateSetter.SetState(State);
            else
                _animStateSetter.SetStateDeferred(State);
        }

        public override void Set(string targetName, string targetPath, SectorBuildingInfoContext.BuildingState state)
        {
            _targetName = targetName;
            _targetPath = targetPath;
            SetState(state);
        }

        /// <summary>
        /// Enabling content hides the static sprite and sizes the click collider to the content
        /// widget; content without a widget leaves the collider size unchanged. SetActive is called
        /// only when the active flag differs.
        /// </summary>
        public void UpdateContentState(bool contentEnabled)
        {
            StaticSprite.enabled = !contentEnabled;
            var colliderSource = contentEnabled ? _contentWidget : StaticSprite;
            if (colliderSource != null)
            {
                SetClickColliderDimensions(colliderSource);
            }
            if (IsContentShowing != contentEnabled && _content != null)
            {
                _content.SetActive(contentEnabled);
            }
        }

        /// <summary>
        /// Попытаться загрузить контент анимации.
        /// При успехе будет показана.
        /// При неудаче - запускается загрузка из бандла.
        /// </summary>
        private bool TryLoadContent(string targetName, string path)
        {
            // Active content with the same name is reused, so repeated state changes do not
            // instantiate the prefab again.
            if (IsContentShowing && _content.name == targetName)
            {
                //просто включаем / анимация уже была
                return true;
            }

            var contentTemplate = GetContentTemplate(targetName, path);
            if (contentTemplate == null)
            {
                // The old content is removed before the download starts, so the result is true
                // only if TryLoadBundleForContent installed the content synchronously.
                RemoveContent();
                TryLoadBundleForContent(targetName);
                return _content != null;
            }
            LoadContent(contentTemplate, targetName);
            return true;
        }

        /// <summary>
        /// Replaces any existing content with a new child instance of the template, caches its
        /// optional components and names it targetName, which TryLoadContent compares to detect
        /// reuse. Depth and animation state are applied right after instantiation.
        /// </summary>
        private void LoadContent(GameObject contentTemplate, string targetName)
        {
            RemoveContent();
            if (!contentTemplate) return;

            _content = NGUITools.AddChild(gameObject, contentTemplate);
            _depthedContent = _content.GetComponent(typeof(IDepthProperty)) as IDepthProperty;
            _contentWidget = _content.GetComponent<UIWidget>();

            _content.name = targetName;
            
            _animStateSetter = _content.GetComponent(typeof(IBuildingAnimationStateSetter)) as IBuildingAnimationStateSetter;

            UpdateDepth();
            UpdateAnimState(true);
        }

        private GameObject GetContentTemplate(string targetName, string path)
        {
            // The bundle has priority; Resources is tried only when it returns null. Path and name
            // are joined directly, so the path must end with a separator, as the parent view's
            // paths do.
            return GetContentTemplateFromBundle(targetName) ?? Resources.Load<GameObject>(path + targetName);
        }

        private GameObject GetContentTemplateFromBundle(string targetName)
        {
            return AppView.Bundles.GetGameObject(targetName);
        }

        private void TryLoadBundleForContent(string contentName)
        {
            // Skips null names, a name already being downloaded, and names no bundle can provide.
            if (contentName == null || _loadingTargetName == contentName || !AppView.Bundles.CanGetBundleForGameObject(contentName))
                return;

            _loadingTargetName = contentName;
            Log.InfoFormat("SectorBuildingImage: Starting load content = {0}", _loadingTargetName);

            // The callback may arrive later and is dropped if another download was started
            // meanwhile; an object that is already available is returned here and applied at once.
            var gameObject = AppView.Bundles.GetOrWaitGameObject(contentName, false, loaded =>
            {
                // Only the download that is still the pending one is applied.
                if (_loadingTargetName == contentName) OnObjectLoaded(loaded);
            }, null);
            if (gameObject)
            {
                OnObjectLoaded(gameObject);
            }
        }

        private void OnObjectLoaded(GameObject obj)
        {
            // A pending name is required, and every path below clears it, so each download is
            // applied at most once.
            if (_loadingTargetName == null) return;

            // Content that is no longer the current target or is switched off is not shown.
            if (_loadingTargetName != _targetName || _targetPath == null || DisableContent)
            {
                _loadingTargetName = null;
                return;
            }

            // Logs the load, then installs the content, activating it only if instantiation
            // produced one.
            Log.InfoFormat("SectorBuildingImage: Content {0} has been loaded", _loadingTargetName);

            LoadContent(obj, _loadingTargetName);
            if (_content != null)
            {
                UpdateContentState(true);
            }

            _loadingTargetName = null;
        }

        private void UpdateDepth()
        {
            //вызывается в случае необходимости установления дефолтной глубины
            if (!IsContentShowing)
            {
                //статика
                base.Depth = _contentDepth; //кешируем глубину для анимации
                return;
            }
            // Content with its own depth property takes the value whole; otherwise the root widget
            // gets the depth and the children are set through the depth manager with 1 as its last
            // argument.
            if (_depthedContent != null)
            {
                _depthedContent.Depth = _contentDepth; //биндимся к целевой модельке
                return;
            }

            if (_contentWidget != null)
            {
                SectorBuildingDepthManager.SetDepthToWidget(_contentWidget, _contentDepth);
            }
            SectorBuildingDepthManager.SetChildrenDepth(_content.transform, _contentDepth, 1);
        }

        /// <summary>
        /// Destroys the instance and clears the cached references so IsContentShowing and
        /// UpdateDepth fall back to the static sprite.
        /// </summary>
        private void RemoveContent()
        {
            if (_content != null)
            {
                Destroy(_content);
            }
            _depthedContent = null;
            _contentWidget = null;
            _content = null;
        }

        #region HSVable
        /// <summary>
        /// Overrides the base to tint every UIBasicSprite under this object, so animated content is
        /// tinted as well as the static sprite; ResetHsv below reverses all of them the same way.
        /// </summary>
        public override void SetHsv(Vector3 from, Vector3 to, AnimationCurve curve, float duration, HsvParams paramsToChange)
        {
            UIBasicSprite[] sprites = GetComponentsInChildren<UIBasicSprite>();
            if (sprites.Length > 0)
            {
                for (int i = 0; i < sprites.Length; i++)
                {
                    SetHsv(sprites[i], from, to, curve, duration, paramsToChange);
                }
            }
        }

        public override void ResetHsv()
        {
            UIBasicSprite[] sprites = GetComponentsInChildren<UIBasicSprite>();

            if (sprites.Length > 0)
            {
                for (int i = 0; i < sprites.Length; i++)
                {
                    ResetHsv(sprites[i]);
                }
            }
        }
        #endregion
    }
}
