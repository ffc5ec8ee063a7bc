/*
 * Shows one map-emptiness sprite chosen by an id. Init stores the id and looks up its sprite data,
 * and Start applies that frame from the global-map atlas to Target. If the sprite cannot be shown,
 * Start falls back to loading a bundle named by the id through Loader. Init and Start may arrive
 * in either order, and the two flags let whichever comes second trigger the display.
 */
using Assets.ViewModel.Controls.MainScene.Map;
using System.Collections.Generic;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Controls.Helpers;
using Assets.Views.Base.Common.Misc.Managing;

namespace Assets.Views.Controls.MainScene.Map.Controls
{
    /// <summary>
    /// Враждебная территория
    /// </summary>
    public class GlobalMapEmptySpaceView : UnityEngine.MonoBehaviour
    {
        public UISprite Target;
        /// <summary>Загрузчик - вдруг такой вражды не было</summary>
        public ModuleLoader Loader;

        public List<string> BundleNames;

        /// <summary>Данные спрайта</summary>
        private GlobalSpritesList.SpriteData _data;

        private bool _inited = false;
        private bool _started = false;

        public MapPosStruct CurrentPosition { get; private set; }

        public int EmptinessId { get; private set; }

        public void Init(int emptinessId)
        {
            EmptinessId = emptinessId;
            _inited = true;
            if (Target != null)
            {
                // Sprite data is looked up only when a Target exists to show it.
                var spritesList = GlobalSpritesList.GetsSprites(GlobalSpritesList.SpritesType.GlobalMapEmptiness);
                if (spritesList != null)
                    _data = spritesList[EmptinessId];
            }

            // Unity may have already run Start before Init supplied an id, so Start is repeated
            // here.
            if (_started)
                Start();
        }

        public void SetActive(bool value)
        {
            gameObject.SetActive(value);
        }

        protected void Start()
        {
            _started = true;
            // A Start before Init does nothing yet and waits for Init to call it again.
            if (!_inited)
                return;
            if (Target != null && _data != null)
            {
                var atlasHolder = AtlasHolderBehavior.GetHolderByType(AtlasHolderBehavior.AtlasTypes.GlobalMap);
                if (atlasHolder != null)
                {
                    var atlas = atlasHolder.GetAtlas(_data.FrameName);
                    if (atlas != null)
                    {
                        Target.atlas = atlas;
                        Target.spriteName = _data.FrameName;
                        Target.width = _data.Width;
                        Target.height = _data.Height;
                        _data = null;
                        return;
                    }
                }
            }
            // Reached when Target, the sprite data, the atlas holder or the atlas is missing.
            TryLoadFromBundle();
        }

        private void TryLoadFromBundle()
        {
            // A negative id, a missing list or an id past its end means there is no bundle to
            // load.
            if (EmptinessId < 0 || BundleNames == null || EmptinessId >= BundleNames.Count)
                return;
            var bundle = BundleNames[EmptinessId];
            if (bundle == null)
                return;
            Loader.BundleObjectName = bundle;
            Loader.LoadOnDemand();
        }

        /// <summary>
        /// Установить позицию на глобалке
        /// </summary>
        public void SetPosition(MapPosStruct pos)
        {
            CurrentPosition = pos;
            // Grid cells are 300 units apart with a 450 offset, so position (1, 2) becomes (750,
            // 1050).
            transform.localPosition = new UnityEngine.Vector3((pos.X) * 300 + 450f, (pos.Y) * 300 + 450f);
        }
    }
}
