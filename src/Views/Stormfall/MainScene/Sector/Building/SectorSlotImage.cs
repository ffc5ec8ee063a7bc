/*
 * Wraps an NGUI sprite and a DragHandler so they act as one sector slot or building image. Input
 * events and flags are passed through to the DragHandler, so ClickHandler must be set, in the
 * inspector or by Awake from the same GameObject, before any of them is used. Set swaps the sprite
 * from the sector atlas and resizes the click area to match, while SetHsv and ResetHsv play a
 * TweenHsv forward and back for highlighting. Subclasses override Set, Depth and the HSV methods
 * to show other content.
 */
using System;
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;

#region

using Assets.Views.Base.Common.Misc.Managing;
using Assets.Views.Base.Common.Misc;
using UnityEngine;
using Assets.Views.Controls;
using Assets.Views.Controls.MainScene.Sector.Building;
using Assets.ViewModel.Controls.MainScene.Sector.Buildings;
using Assets.Views.Controls.Helpers;
using Assets.Views.Base.Common.Animations;
using Assets.Views.Common.Utils;

#endregion

namespace Assets.Views.Stormfall.MainScene.Sector.Building
{
    public class SectorSlotImage : MonoBehaviour, IHsvChangeable, IDepthProperty, IBuildingAnimationStateSetter, IDragHandler, IPressHandler
    {
        #region FIELDS

        [SerializeField]
        protected UISprite StaticSprite;

        [SerializeField]
        protected DragHandler ClickHandler;

        public bool MakePixelPerfect;

        public TweenHsv TweenHsv;

        public Vector3 From;

        public Vector3 To;

        #endregion FIELDS

        /// <summary>
        ///     Calls the specified action when pointer click event happens.
        /// </summary>
        public event Action Clicked
        {
            // Subscriptions go straight to the DragHandler; nothing is stored here.
            add { ClickHandler.Clicked += value; }
            remove { ClickHandler.Clicked -= value; }
        }

        /// <summary>
        ///     Calls the specified action when drag event happens (drag event contain press state).
        /// </summary>
        public event Action<Vector2> Draged
        {
            add { ClickHandler.Draged += value; }
            remove { ClickHandler.Draged -= value; }
        }

        /// <summary>
        ///     Calls the specified action when long press event happens (long press contains press state).
        /// </summary>
        public event Action LongPressed
        {
            add { ClickHandler.LongPressed += value; }
            remove { ClickHandler.LongPressed -= value; }
        }

        /// <summary>
        ///     Calls the specified action when press event happens.
        /// </summary>
        public event Action<bool> Pressed
        {
            add { ClickHandler.Pressed += value; }
            remove { ClickHandler.Pressed -= value; }
        }

        void IHsvChangeable.SetHsv(Vector3 value)
        {
            // Tweens from the sprite's current HSV to the given value with zero duration.
            SetHsv(StaticSprite.Hsv, value, 0f, new AnimationCurve());
        }

        public UIWidget ControlArea
        {
            get { return ClickHandler.Widget; }
        }

        public SectorBuildingInfoContext.BuildingState State { get; private set; }

        public bool DragEnabled
        {
            get { return ClickHandler.DragEnabled; }
            set { ClickHandler.DragEnabled = value; }
        }

        public void SetSoundClip(AudioClip clip)
        {
        }

        public bool LongPressEnabled
        {
            get { return ClickHandler.LongPressEnabled; }
            set { ClickHandler.LongPressEnabled = value; }
        }

        public AudioClip LongPressSound { get; set; }

        public bool ClickEnabled
        {
            get { return ClickHandler.ClickEnabled; }
            set
            {
                ClickHandler.ClickEnabled = value;
            }
        }

        public Views.Base.Sound.SoundAsset ClickSound
        {
            get { return ClickHandler.ClickSound; }
            set
            {
                // The setter replaces the sound only when the handler already holds a non-null
                // one; otherwise the value is dropped and the getter keeps returning the old
                // sound.
                if (ClickHandler != null && ClickHandler.ClickSound != null)
                {
                    ClickHandler.ClickSound = value;
                }
            }
        }

        public virtual int Depth
        {
            get
            {
                // NGUI depth of the static sprite; higher depths draw above lower ones.
                return StaticSprite.depth;
            }
            set
            {
                StaticSprite.depth = value;
            }
        }

        public SectorSlotPos Offset
        {
            get
            {
                var pos = transform.localPosition;
                // The getter truncates to whole units, e.g. (12.7, -3.2) becomes (12, -3); the
                // setter sets z to 0.
                return new SectorSlotPos((int)pos.x, (int)transform.localPosition.y);
            }
            set { transform.localPosition = new Vector3(value.X, value.Y); }
        }

        public Vector3 CurrentHsv
        {
            get
            {
                return StaticSprite != null ? StaticSprite.Hsv : Vector3.zero;
            }
        }

        #region MONO

        protected virtual void Awake()
        {
            // Falls back to components on the same GameObject when none was assigned in the
            // inspector.
            if (StaticSprite == null)
            {
                StaticSprite = GetComponent<UISprite>();
            }
            if (ClickHandler == null)
            {
                ClickHandler = GetComponent<DragHandler>();
            }
        }

        #endregion MONO

        public void Set(string targetName)
        {
            // Goes through the virtual Set with no path, state None and an empty default name, so
            // subclasses handle it too.
            Set(targetName, null, SectorBuildingInfoContext.BuildingState.None, string.Empty);
        }

        #region NGUI event Callbacks

        public void SetDragCamera(DragCamera dragCamera)
        {
            ClickHandler.DragCamera = dragCamera;
        }

        public void SetDragScrollView(UIDragScrollView dragScrollView)
        {
            ClickHandler.DragScrollView = dragScrollView;
        }

        public void SetStaticImageOffset(Vector2 offset)
        {
            if (StaticSprite)
            {
                StaticSprite.transform.localPosition = offset;
            }
        }

        public virtual void SetState(SectorBuildingInfoContext.BuildingState state)
        {
            // Only records the state here; subclasses may override to react. SetStateDeferred
            // records it the same way but cannot be overridden.
            State = state;
        }

        public void SetStateDeferred(SectorBuildingInfoContext.BuildingState state)
        {
            State = state;
        }

        public virtual void Set(string targetName, string targetPath, SectorBuildingInfoContext.BuildingState state, string defaultSprName = "")
        {
            SetStaticSprite(targetName);
        }

        protected void SetStaticSprite(string spriteName)
        {
            // An unchanged name returns early, so atlas, size and collider are left alone.
            if (spriteName == StaticSprite.spriteName)
            {
                return;
            }
            var sectorAtlasHolder = AtlasHolderBehavior.GetHolderByType(AtlasHolderBehavior.AtlasTypes.Sector);
            // The atlas is found by sprite name; if none is found the current atlas is kept, and a
            // name missing from that atlas is replaced by "Slot_1".
            var atlas = sectorAtlasHolder.GetAtlas(spriteName);
            if (atlas != null)
            {
                StaticSprite.atlas = atlas;
            }
            if (!StaticSprite.atlas.spriteNamesList.Contains(spriteName))
            {
                spriteName = "Slot_1";
            }
            StaticSprite.spriteName = spriteName;
            if (MakePixelPerfect)
            {
                // Pixel-perfect sizing runs before the collider is sized, so the click area
                // matches the final sprite size.
                StaticSprite.MakePixelPerfect();
            }
            SetClickColliderDimensions(StaticSprite);
        }

        protected void SetClickColliderDimensions(UIWidget other)
        {
            ClickHandler.SetDimensions(other.width, other.height);
        }


        public virtual void SetHsv(Vector3 from, Vector3 to, float duration, AnimationCurve curve)
        {
            SetHsv(StaticSprite, from, to, curve, duration);
        }

        public virtual void ResetHsv()
        {
            ResetHsv(StaticSprite);
        }

        public static void SetHsv(UIBasicSprite sprite, Vector3 from, Vector3 to, AnimationCurve curve, float duration)
        {
            // The tween component is added on first use and reused after that.
            var tw = sprite.gameObject.GetOrAddComponent<TweenHsv>();
            tw.from = from;
            tw.to = to;
            tw.animationCurve = curve;
            tw.duration = duration;
            tw.PlayForward();
        }

        public static void ResetHsv(UIBasicSprite sprite)
        {
            // Does nothing if SetHsv never ran on this sprite; otherwise plays the tween back
            // toward its from value.
            var tw = sprite.GetComponent<TweenHsv>();
            if (tw)
            {
                tw.PlayReverse();
            }
        }
        #endregion NGUI event Callbacks
    }
}
