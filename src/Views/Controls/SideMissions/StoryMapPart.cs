using System.Collections.Generic;
using System.Reflection;
using Assets.Model.Common.Logging;
using Assets.Views.Common.Binding.Core;
using UnityEngine;
using Assets.Views.NGUI.Controls.Bindings;
using Assets.Dependencies.Logging;

namespace Assets.Views.Controls.SideMissions
{
    /// <summary>
    /// One instantiated map section. It assigns global indices to its level-up and story items once
    /// Start runs.
    /// </summary>
    public class StoryMapPart : MonoBehaviour
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public int IndexOffset { get; private set; }
        public List<StoryMapLevelUpItemDataContext> LevelUpItems;
        public List<StoryMapStoryItemDataContext> StoryUpItems;

        private int _partIndex;
        private StoryMapView _view;
        private DragCamera _dragCamera;

        /// <summary>
        /// Must be called before Start, because Start skips all setup while the view is unset.
        /// Parts beyond the range table get offset 0.
        /// </summary>
        public void Set(StoryMapView view, int partIndex, DragCamera dragCamera)
        {
            _view = view;
            _partIndex = partIndex;
            IndexOffset = StoryMapHelper.LevelUpLabelRangeValue.Count > partIndex ?
                StoryMapHelper.LevelUpLabelRangeValue[partIndex] :0;
            _dragCamera = dragCamera;
        }

        protected void Start()
        {
            if (_view == null)
            {
                Log.Debug("StoryMapView is not set Index:" );
                return;
            }
            StoryMapHelper.SetLevelUpItemsInfo(_view, LevelUpItems ,IndexOffset, _dragCamera);
            StoryMapHelper.SetStoryItemsInfo(_view, StoryUpItems, _partIndex , _dragCamera);
        }

        /// <summary>
        /// Maps a global level-up index back to this part's item. Returns null if the index falls
        /// outside this part or the item is null.
        /// </summary>
        public GameObject GetLevelUpItem(int index)
        {
            for (int i = 0; i < LevelUpItems.Count; i++)
            {
                var itemIndex = i + IndexOffset;
                if (itemIndex != index)
                {
                    continue;
                }
                var item = LevelUpItems[i];
                return item != null ?
                    item.gameObject : null;
            }
            return null;
        }
    }
}
