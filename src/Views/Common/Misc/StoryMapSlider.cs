using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Model.Common.Logging;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Common.Utils;
using Assets.Views.Controls;
using Assets.Views.Controls.SideMissions;

namespace Assets.Views.Common.Misc
{
    using UnityEngine;
    using Assets.Dependencies.Logging;

    /// <summary>
    /// Lazily fills the story map with parts and background tiles as the camera scrolls, then
    /// glides the camera to the last unlocked level.
    /// </summary>
    public class StoryMapSlider : NguiItemDataContext
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
       
        /// <summary>
        /// The nominal top offset of the map.
        /// </summary>
        public int TopOffset = 260;
        public StoryMapView View;
        public UIDraggableCamera SliderCamera;
        public DragCamera DragCamera;
        public UIWidget BackgroundContainer;
        public UIWidget ItemsContainer;
        public UIWidget Map;
        public UIWidget MainContainer;
        public List<GameObject> ItemsPartsPrefabs;
        public GameObject BackgroundPrefab;
        public TweenPosition Tweener;
        public UIWidget ConstraintWidget;
        public UIWidget CameraWidget;

        private float _cameraYposition;
        private float _mainHeight;

        private List<GameObject> _loadedObjects = new List<GameObject>();
        private int _partsAmount;
        private readonly List<UIWidget> _loadedBackgrounds = new List<UIWidget>();
        private readonly List<UIWidget> _loadedItemsParts = new List<UIWidget>();

        [ContextMenu("test")]
        protected void Start()
        {
            if (View == null)
            {
                Log.Debug("View is null");
                return;
            }
            if (ItemsContainer == null || BackgroundContainer == null)
            {
                Log.Debug("Container is null");
                return;
            }

            if (MainContainer == null)
            {
                Log.Debug("MainContainer is null");
                return;
            }
            if (DragCamera == null)
            {
                Log.Debug("DragCamera is null");
                return;
            }

            if (Map == null)
            {
                Log.Debug("Map is null");
                return;
            }
            if (SliderCamera == null)
            {
                Log.Debug("SliderCamera is null");
                return;
            }
            // The starting camera height, so Update reacts only to actual movement.
            _cameraYposition = SliderCamera.transform.localPosition.y;
            _mainHeight = MainContainer.localSize.y;
            StartCoroutine(FocusOnItem());
        }

        /// <summary>
        /// Builds the map if it is empty, then tweens the camera to the part holding the last
        /// unlocked level-up item.
        /// </summary>
        private IEnumerator FocusOnItem()
        {
            _partsAmount = StoryMapHelper.PrefabIndexesUsage.Count;
            var itemIndex = View.Context.LastUnlockedItem;
            // Indices 17 to 24 map to part 2, and anything at 121 or above maps to part 14.
            var partIndex = GetStartPrefabIndex(itemIndex);
            if (!_loadedItemsParts.Any() &&
                !_loadedBackgrounds.Any())
            {
                CreateItemsAndBackground();
            }

            // Waits a frame so the new parts run Start and set their items' indices before the
            // lookup.
            yield return null;

            if (_loadedItemsParts == null || !_loadedItemsParts.Any() || partIndex >= _loadedItemsParts.Count)
            {
                yield break;
            }

            var part = _loadedItemsParts[partIndex];
            if (part == null)
            {
                yield break;
            }
            var storymapPartScript = part.GetComponent<StoryMapPart>();
            if (storymapPartScript == null)
            {
                yield break;
            }
            var focusItem = storymapPartScript.GetLevelUpItem(itemIndex);

            if (focusItem == null)
            {
                yield break;
            }

            // Two more frames let NGUI anchors and layout settle before world positions are read.
            yield return null;
            yield return null;
            var verticalPosition = focusItem.transform.position.y;

            // NGUI worldCorners order is bottom-left, top-left, top-right, bottom-right, so index
            // 1 is the top and index 0 the bottom.
            var containerTop = ConstraintWidget.worldCorners[1].y;
            var containerBottom = ConstraintWidget.worldCorners[0].y;
            if (!CameraWidget)
            {
                yield break;
            }
            float cameraHeightInWorld = Math.Abs(CameraWidget.worldCorners[0].y - CameraWidget.worldCorners[1].y);
            // The target is clamped so the camera's half-height never shows past the constraint
            // widget. With a bottom of -5 and a camera 4 high, the lowest centre is -3.
            var bottomEdge = containerBottom + cameraHeightInWorld / 2f;
            var topEdge = containerTop - cameraHeightInWorld / 2f;

            if (bottomEdge > verticalPosition)
            {
                verticalPosition = bottomEdge;
            }
            else if (topEdge < verticalPosition)
            {
                verticalPosition = topEdge;
            }
            MoveCameraToItem(SliderCamera.transform,
                new Vector3(SliderCamera.transform.position.x, verticalPosition, SliderCamera.transform.position.z));
        }

        /// <summary>
        /// Tweens in world space from the current position. ResetToBeginning restarts the tween
        /// even if it already ran.
        /// </summary>
        private void MoveCameraToItem(Transform cameraTransfrom, Vector3 targetPosition)
        {
            Tweener.worldSpace = true;
            Tweener.from = cameraTransfrom.position;
            Tweener.enabled = true;
            Tweener.to = targetPosition;
            Tweener.ResetToBeginning();
            Tweener.PlayForward();                
        }

        private void CreateItemsAndBackground()
        {
            // Creates every part up front. If a template or prefab is missing, AddMapItemPrefab
            // adds nothing and this loop never ends.
            do
            { 
                AddMapItemPrefab();
            }
            while (_loadedItemsParts.Count < _partsAmount);

            // Adds background tiles until they cover both the main container and the items, or
            // until the loop condition ends it.
            do
            {
                AddNewBackgroundPrefab();
                if (BackgroundContainer.localSize.y >= _mainHeight &&
                    BackgroundContainer.localSize.y >= ItemsContainer.localSize.y)
                {
                    break;
                }
            }
            while (_loadedItemsParts.Count <= _partsAmount);
        }

        /// <summary>
        /// Returns the last part whose starting index is at most the item index. A negative index
        /// yields part 0.
        /// </summary>
        public static int GetStartPrefabIndex(int startItemIndex)
        {
            var currentIndex = 0;
            for (int i = 0; i < StoryMapHelper.LevelUpLabelRangeValue.Count; i++)
            {
                if (StoryMapHelper.LevelUpLabelRangeValue[i] <= startItemIndex)
                {
                    currentIndex = i;
                }
            }
            return currentIndex;
        }

        /// <summary>
        /// Caches templates by order of first request, not by prefab index. So index in the cache
        /// lookup refers to cache order.
        /// </summary>
        private GameObject GetItemGameObject(int index)
        {
            if (_loadedObjects == null)
            {
                _loadedObjects = new List<GameObject>();
            }
            if (_loadedObjects.Count > index)
            {
                return _loadedObjects[index];
            }
            if (ItemsPartsPrefabs == null || !ItemsPartsPrefabs.Any()
                || index >= ItemsPartsPrefabs.Count)
            {
                Log.Debug("Suitable ItemsPartsPrefabs wasn't found StoryMapSlider" );
                return null;
            }
            var prefab = ItemsPartsPrefabs [index];


            if (prefab != null)
            {
				_loadedObjects.Add(prefab);
                return prefab;
            }
            Log.Debug("Prefab is null");
            return null;
        }

        private GameObject GetBackgroundObject()
        {
            if (BackgroundPrefab != null)
            {
                return BackgroundPrefab;
            }
            Log.Debug("Background Prefab is null");
            return null;
        }

        private void AddMapItemPrefab()
        {
            // Stops once all parts in PrefabIndexesUsage exist.
            if (_loadedItemsParts.Count == _partsAmount)
            {
                return;
            }
            var count = _loadedItemsParts.Count;
		    var partIndex = StoryMapHelper.PrefabIndexesUsage.Count > count ?
		            StoryMapHelper.PrefabIndexesUsage[count] :0;

            var templateItem = GetItemGameObject(partIndex);
            if (templateItem == null)
            {
                return;
            }

            //create new item
            var go = ItemsContainer.gameObject.AddChildWithInit(templateItem);
            if (go == null)
            {
                return;
            }
            var uiWidget = go.GetComponent<UIWidget>();
            if (uiWidget == null)
            {
                return;
            }
            //set item position
            var position = StoryMapHelper.GetObjectPosition(_loadedItemsParts, ItemsContainer);
            go.transform.localPosition = position;
            // The parent is set again after the local position. Later position changes are
            // relative to the items container.
            go.transform.parent = ItemsContainer.transform;

            //set container size
            var containerHeight = _loadedItemsParts.Any() ?
                (int)(ItemsContainer.localSize.y + uiWidget.localSize.y) :
                (int)uiWidget.localSize.y;
            ItemsContainer.SetDimensions((int)ItemsContainer.localSize.x, containerHeight);

            //set map size
            Map.SetDimensions((int)Map.localSize.x, (int)Map.localSize.y + (int)uiWidget.localSize.y);
            
             //store added item
            _loadedItemsParts.Add(uiWidget);
            var part =go.GetComponent<StoryMapPart>();

            if (part == null)
            {
                Log.Debug("there is no StoryMapPart attached to item");
                return;
            }
            // Passes the load order as the part index, and this chooses the part's label ranges.
            part.Set(View, count ,DragCamera);
        }

        private void AddNewBackgroundPrefab()
        {
            var backgroundObject = GetBackgroundObject();
            if (backgroundObject == null)
            {
                return;
            }
            var go = BackgroundContainer.gameObject.AddChildWithInit(backgroundObject);
            if (go == null)
            {
                return;
            }
            var uiWidget = go.GetComponent<UIWidget>();
            if (uiWidget == null)
            {
                Log.Debug("background Item has no UIWidget");
                return;
            }

			var position = StoryMapHelper.GetObjectPosition(_loadedBackgrounds, BackgroundContainer);
            go.transform.localPosition = position;
            go.transform.parent = BackgroundContainer.transform;

            StoryMapHelper.SetBackgroundAnchors(uiWidget, BackgroundContainer.transform);

            // As with the parts, the first tile sets the container height and later tiles add to
            // it.
            var containerHeight = _loadedBackgrounds.Any() ?
                (int)(BackgroundContainer.localSize.y + uiWidget.localSize.y) :
                (int)uiWidget.localSize.y;

            BackgroundContainer.SetDimensions((int)BackgroundContainer.localSize.x, containerHeight);
            _loadedBackgrounds.Add(uiWidget);
        }

        /// <summary>
        /// Extends the map only when the camera has moved vertically since the last frame.
        /// </summary>
        protected void Update()
        {
            if (Math.Abs(SliderCamera.transform.localPosition.y - _cameraYposition) <= double.Epsilon)
            {
                return;
            }
            _cameraYposition = SliderCamera.transform.localPosition.y;
	        var isPartsContainerFilled =  _loadedItemsParts!=null && _loadedItemsParts.Count >= _partsAmount;
            // Adds at most one part per frame, once the camera leaves the items' half-height
            // range.
            if (!StoryMapHelper.CheckWiggetFitsCamera(ItemsContainer, SliderCamera) && !isPartsContainerFilled)
            {
                AddMapItemPrefab();
            }

            if (StoryMapHelper.CheckWiggetFitsCamera(BackgroundContainer, SliderCamera)) return;
            // Background tiles are added only while they are shorter than the items.
            if (BackgroundContainer.localSize.y < ItemsContainer.localSize.y)
            {
                AddNewBackgroundPrefab();
            }
        }
    }
}
