using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Logging;
using Assets.Views.Common.Binding.Core;
using UnityEngine;
using Assets.Views.NGUI.Controls.Bindings;

namespace Assets.Views.Controls.SideMissions
{
    /// <summary>
    /// Builds and sizes the pieces of the scrolling story map and hands each item its global index
    /// and drag camera.
    /// </summary>
    public class StoryMapHelper
    {
        /// <summary>
        /// Prefab template index for each map part, in load order. Its count (15) is the number of
        /// parts the slider creates.
        /// </summary>
        public static readonly List<int> PrefabIndexesUsage = new List<int>
        {
            0,1,1,1,1,1,1,1,1,1,2,3,4,4,5
        };

        /// <summary>
        /// First level-up item index of each part. For example, part 2 starts at 17, so its third
        /// item gets index 19.
        /// </summary>
        public static readonly List<int> LevelUpLabelRangeValue = new List<int>
        {
            0,9,17,25,33,41,49,57,65,73,81,91,101,111,121
        };

        /// <summary>
        /// First story item index of each part. It has only 13 entries, so parts 13 and 14 get no
        /// story range.
        /// </summary>
        public static readonly List<int> StoryLabelRangeValues = new List<int>
        {
            0,2,4,6,8,10,12,14,16,18,20,22,24
        };
        public GameObject MapBackground;
        public List<GameObject> LoadedmapItems = new List<GameObject>();

        /// <summary>
        /// The first piece goes at the origin. Each later piece goes just below the container's
        /// current height, which works because the container grows by each piece's height after
        /// placement.
        /// </summary>
        public static Vector2 GetObjectPosition(IEnumerable<UIWidget> objectsList, UIWidget container)
        {
            if (objectsList == null || !objectsList.Any())
            {
                return new Vector2(0, 0);
            }
            return new Vector2(0 ,-container.localSize.y);
        }

        /// <summary>
        /// Returns true while the camera's vertical offset is within half the widget's height. A
        /// null widget counts as fitting, so nothing is added for it.
        /// </summary>
        public static bool CheckWiggetFitsCamera(UIWidget widget, UIDraggableCamera camera)
        {
            if (widget == null)
            {
                return true;
            }
            var widgetHeight = widget.localSize.y;
            var cameraVerticalPosition = camera.transform.localPosition.y;

            return Math.Abs(cameraVerticalPosition) < widgetHeight / 2;
        }

        /// <summary>
        /// Stretches the widget horizontally to the parent's edges with no margin. The anchors must
        /// be reset and updated for the new targets to apply at once.
        /// </summary>
        public static void SetBackgroundAnchors(UIWidget widget , Transform parent)
        {
            widget.leftAnchor.target = parent;
            widget.rightAnchor.target = parent;
            widget.rightAnchor.absolute = 0;
            widget.leftAnchor.absolute = 0;
            widget.ResetAnchors();
            widget.UpdateAnchors();
        }

        /// <summary>
        /// Gives each level-up item the index indexOffset + i.
        /// </summary>
        public static void SetLevelUpItemsInfo(StoryMapView storyMapView
            , IList<StoryMapLevelUpItemDataContext> levelUpItems, int indexOffset, DragCamera camera)
        {
            if (levelUpItems == null || levelUpItems.Count == 0)
            {
                return;
            }
            for (int i = 0; i < levelUpItems.Count; i++)
            {
                var item = levelUpItems[i];
                // A null entry stops the loop, so items after it are never set up.
                if (item == null)
                {
                    return;
                }
                item.SetView(storyMapView, i + indexOffset);
                if (item.Handler == null)
                {
                    continue;
                }
                item.Handler.DragCamera = camera;
            }
        }

        /// <summary>
        /// Story items take their indices from StoryLabelRangeValues by part.
        /// </summary>
        public static void SetStoryItemsInfo(StoryMapView storyMapView
            , IList<StoryMapStoryItemDataContext> storyItems, int partIndex, DragCamera camera)
        {
            if (storyItems == null || storyItems.Count == 0)
            {
                return;
            }
            // Null when the part has no entry in StoryLabelRangeValues.
            var range = StoryLabelRangeValues.Count > partIndex ?
                (int?)StoryLabelRangeValues[partIndex]:null;

            for (int i = 0; i < storyItems.Count; i++)
            {
                var item = storyItems[i];
                if (item == null)
                {
                    return;
                }
                // With no range, every item of the part is hidden instead of indexed.
                if (range == null)
                {
                    item.gameObject.SetActive(false);
                    continue;
                }
                item.SetView(storyMapView, i + (int)range);
                if (item.Handler == null)
                {
                    continue;
                }
                item.Handler.DragCamera = camera;
            }
        }
    }
}
