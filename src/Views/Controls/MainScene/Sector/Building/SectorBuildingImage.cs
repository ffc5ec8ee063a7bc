/*
 * Building image that prefers a prefab content object over the static sprite of SectorSlotImage.
 * Set tries to load content from an asset bundle, or else from Resources at path plus name. When
 * neither has it, the image falls back to the base sprite. If a bundle can supply the object, it
 * is loaded asynchronously and the image switches to it on arrival. UpdateContentState toggles
 * between sprite and content and sizes the click collider to whichever is shown. Depth is kept in
 * _contentDepth and pushed to the sprite or the content by UpdateDepth.
 */
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using System.Reflection;
using UnityEngine;
using Assets.Views.Stormfall.MainScene.Sector.Building;

namespace Assets.Views.Controls.MainScene.Sector.Building
{
	public class SectorBuildingImage : SectorSlotImage
	{
		public bool DisableContent;

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private GameObject _content;
		private UIWidget _contentWidget;
		private IDepthProperty _depthedContent;
		private int _contentDepth;

		private string _loadingTargetName;

		public bool IsContentShowing { get { return _content != null && _content.activeSelf; } }
		public override int Depth
		{
			get { return IsContentShowing ? _contentDepth : base.Depth; }
			set
			{
				// Setting the same value again does nothing; LoadContent reapplies the stored
				// depth to new content itself.
				if (_contentDepth == value)
				{
					return;
				}
				_contentDepth = value;
				UpdateDepth();
			}
		}

		public override void Set(string targetName, string targetPath)
		{
			// Clearing the pending name makes any earlier asynchronous load ignore its result. A
			// null path or DisableContent always uses the sprite.
			_loadingTargetName = null;
			var contentEnabled = targetPath != null && !DisableContent && TryLoadContent(targetName, targetPath);
			if (!contentEnabled)
			{
				base.Set(targetName, targetPath);
			}
			UpdateContentState(contentEnabled);
		}

		public void UpdateContentState(bool contentEnabled)
		{
			StaticSprite.enabled = !contentEnabled;

			var activeWidget = contentEnabled ? _contentWidget : StaticSprite;
			if (activeWidget != null)
			{
				SetClickColliderDimensions(activeWidget);
			}

			if (IsContentShowing != contentEnabled && _content != null)
			{
				_content.SetActive(contentEnabled);
			}
		}

		private bool TryLoadContent(string targetName, string path)
		{
			if (IsContentShowing && _content.name == targetName)
			{
				return true;
			}
			var template = GetContentTemplate(targetName, path);
			if (template == null)
			{
				RemoveContent();
				TryLoadBundleForContent(targetName);
				// RemoveContent has cleared _content, so this is true only when the bundle
				// delivered the object synchronously and OnObjectLoaded already built the content.
				return _content != null;
			}
			LoadContent(template, targetName);			
			return true;
		}

		private void LoadContent(GameObject contentTemplate, string targetName)
		{
			RemoveContent();
			if (!contentTemplate)
			{
				return;
			}
			_content = NGUITools.AddChild(gameObject, contentTemplate);
			_depthedContent = _content.GetComponent(typeof(IDepthProperty)) as IDepthProperty;
			_contentWidget = _content.GetComponent<UIWidget>();
			_content.name = targetName;
			UpdateDepth();
		}

		private GameObject GetContentTemplate(string targetName, string path)
		{
			return GetContentTemplateFromBundle(targetName) ?? Resources.Load<GameObject>(path + targetName);
		}

		private GameObject GetContentTemplateFromBundle(string targetName)
		{
			return AppView.Bundles.GetGameObject(targetName);
		}

		private void TryLoadBundleForContent(string contentName)
		{
			if (contentName == null || !AppView.Bundles.CanGetBundleForGameObject(contentName))
			{
				return;
			}
			_loadingTargetName = contentName;
			Log.InfoFormat("SectorBuildingImage: Starting load content = {0}", _loadingTargetName);
			var obj = AppView.Bundles.GetOrWaitGameObject(contentName, false, o =>
			{
				// Only the latest request is applied; a callback for a name that has since been
				// replaced or cancelled is dropped.
				if (_loadingTargetName == contentName)
				{
					OnObjectLoaded(o);
				}
			});			
			if (obj)
			{
				OnObjectLoaded(obj);
			}
		}

		private void OnObjectLoaded(GameObject obj)
		{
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

			_loadingTargetName = null;
		}

		private void UpdateDepth()
		{
			// Without visible content the depth goes to the base sprite. Content implementing
			// IDepthProperty handles depth itself; otherwise the root widget and all children are
			// set through SectorBuildingDepthManager.
			if (!IsContentShowing)
			{
				base.Depth = _contentDepth;
			}
			else if (_depthedContent != null)
			{
				_depthedContent.Depth = _contentDepth;
			}
			else
			{
				if (_contentWidget != null)
				{
					SectorBuildingDepthManager.SetDepthToWidget(_contentWidget, _contentDepth);
				}
				SectorBuildingDepthManager.SetChildrenDepth(_content.transform, _contentDepth);
			}
		}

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
	}
}
