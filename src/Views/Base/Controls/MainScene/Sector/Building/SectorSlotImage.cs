/*
 * A clickable sector picture: a static UISprite plus a DragHandler whose flags, sound and events
 * are exposed directly, so the view can use the picture as its drag handler. Set changes only the
 * static sprite here, while SetState and SetStateDeferred just record the state. Depth maps to the
 * sprite depth and Offset to the local position. Press effects run through a TweenHsv added on
 * demand.
 */
using System;
using System.Linq;
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.Views.Base.Common.Animations.Tweens;
using Assets.Views.Controls.Helpers;
using UnityEngine;
using Assets.Views.Controls;
using Assets.Views.Controls.MainScene.Sector.Building;

namespace Assets.Views.Base.Controls.MainScene.Sector.Building
{
    /// <summary>
    /// Picture of the sector object
    /// </summary>
    public class SectorSlotImage : MonoBehaviour, IDragHandler, IPressHandler, IDepthProperty, IBuildingAnimationStateSetter, IHsvChangeable
    {
        [SerializeField]
        protected UISprite StaticSprite;

        [SerializeField]
        protected DragHandler ClickHandler;

        public bool MakePixelPerfect = false;

        public TweenHsv TweenHsv;
        public Vector3 From;
        public Vector3 To;

        /// <summary>
        /// These members assume ClickHandler is set, either in the inspector or found in Awake on
        /// the same object.
        /// </summary>
        public UIWidget ControlArea { get { return ClickHandler.Widget;} }

        public SectorBuildingInfoContext.BuildingState State { get; private set; }

        public bool DragEnabled { get { return ClickHandler.DragEnabled; } set { ClickHandler.DragEnabled = value; } }

        public void SetSoundClip(AudioClip clip)
        {
            
        }

        public bool LongPressEnabled { get { return ClickHandler.LongPressEnabled; } set { ClickHandler.LongPressEnabled = value; } }

        public AudioClip LongPressSound { get; set; }

        public bool ClickEnabled { get { return ClickHandler.ClickEnabled; } set { ClickHandler.ClickEnabled = value; } }

        public AudioClip ClickSound
        {
            get { return ClickHandler.ClickSound; }
            set
            {
                // The new clip is stored only when the handler exists and already has a clip, so a
                // handler without one stays silent.
                if (ClickHandler != null && ClickHandler.ClickSound != null)
                {
                    ClickHandler.ClickSound = value;
                }
            }
        }

        public event Action Clicked { add { ClickHandler.Clicked += value; } remove { ClickHandler.Clicked -= value; } } //клик
        public event Action<Vector2> Draged { add { ClickHandler.Draged += value; } remove { ClickHandler.Draged -= value; } } //драг
        public event Action LongPressed { add { ClickHandler.LongPressed += value; } remove { ClickHandler.LongPressed -= value; } }
        public event Action Pressed { add { ClickHandler.Pressed += value; } remove { ClickHandler.Pressed -= value; } }
        public event Action Released { add { ClickHandler.Released += value; } remove { ClickHandler.Released -= value; } }

        public virtual int Depth { get { return StaticSprite.depth; } set { StaticSprite.depth = value; } }

        public SectorSlotPos Offset
        {
            // The getter truncates to integers, e.g. (12.7, -3.2) becomes (12, -3); the setter
            // sets z to zero.
            get { var localPosiiton = transform.localPosition; return new SectorSlotPos((int)localPosiiton.x, (int)localPosiiton.y); }
            set { transform.localPosition = new Vector3(value.X, value.Y); }
        }

        #region lifecycle
        /// <summary>
        /// Falls back to components on the same GameObject when the serialized references are
        /// empty.
        /// </summary>
        protected virtual void Awake()
        {
            if (StaticSprite == null)
            {
                StaticSprite = gameObject.GetComponent<UISprite>();
            }
            if (ClickHandler == null)
            {
                ClickHandler = gameObject.GetComponent<DragHandler>();
            }
        }
        #endregion

        #region IBuildingView implementation
        public void Set(string targetName)
        {
            // Static sprite only: no prefab path and state None.
            Set(targetName, null, SectorBuildingInfoContext.BuildingState.None);
        }

        public void SetDragCamera(DragCamera dragCamera)
        {
            ClickHandler.DragCamera = dragCamera;
        }

        public void SetDragScrollView(UIDragScrollView dragScrollView)
        {
            ClickHandler.DragScrollView = dragScrollView;
        }

        public virtual void SetState(SectorBuildingInfoContext.BuildingState state)
        {
            State = state;
        }

        public void SetStateDeferred(SectorBuildingInfoContext.BuildingState state)
        {
            State = state;
        }

        public virtual void Set(string targetName, string targetPath, SectorBuildingInfoContext.BuildingState state)
        {
            // Path and state are ignored here and are used by subclasses.
            SetStaticSprite(targetName);
        }
        #endregion

        #region extension
        protected void SetStaticSprite(string spriteName)
        {
            // An unchanged name returns early, so the collider is not resized again.
            if (spriteName == StaticSprite.spriteName) return;
            // The sector atlas holder picks the atlas containing the sprite; if none is found the
            // current atlas stays, and a name missing from it is replaced by Slot_1.
            var validAtlas = AtlasHolderBehavior.GetHolderByType(AtlasHolderBehavior.AtlasTypes.Sector).GetAtlas(spriteName);
            if (validAtlas != null) StaticSprite.atlas = validAtlas;

            if (!StaticSprite.atlas.spriteNamesList.Contains(spriteName))
            {
                spriteName = "Slot_1";
            }

            StaticSprite.spriteName = spriteName;

            if (MakePixelPerfect)
            {
                StaticSprite.MakePixelPerfect();
            }

            // The click area is sized after the sprite may have been made pixel-perfect.
            SetClickColliderDimensions(StaticSprite);
        }

        protected void SetClickColliderDimensions(UIWidget other)
        {
            ClickHandler.SetDimensions(other.width, other.height);
        }
        #endregion

        #region IHsvChangeable
        public virtual void SetHsv(Vector3 from, Vector3 to, AnimationCurve curve, float duration, HsvParams paramsToChange)
        {
            SetHsv(StaticSprite, from, to, curve, duration, paramsToChange);
        }

        public virtual void ResetHsv()
        {
            ResetHsv(StaticSprite);
        }

        /// <summary>
        /// Reuses the sprite's TweenHsv or adds one, sets the new endpoints, curve and duration,
        /// and plays forward; ResetHsv plays the same tween in reverse and does nothing if none was
        /// added.
        /// </summary>
        public static void SetHsv(UIBasicSprite sprite, Vector3 from, Vector3 to, AnimationCurve curve, float duration, HsvParams paramsToChange)
        {
            var component = sprite.GetComponent<TweenHsv>();

            if (!component)
            {
                component = sprite.gameObject.AddComponent<TweenHsv>();
            }

            component.from = from;
            component.to = to;
            component.animationCurve = curve;
            component.duration = duration;
            component.PlayForward();
        }

        public static void ResetHsv(UIBasicSprite sprite)
        {
            var component = sprite.GetComponent<TweenHsv>();
            if (component)
            {
                component.PlayReverse();
            }
        }
        #endregion
    }
}
