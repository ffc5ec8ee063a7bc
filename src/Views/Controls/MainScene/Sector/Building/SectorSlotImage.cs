/*
 * Wraps a sector slot's sprite and forwards every input event and flag to a DragHandler, so
 * callers subscribe to this component while the handler does the hit testing. Set chooses the
 * sprite from the sector atlas and then resizes the handler's clickable area to match it. That
 * makes Set the step that keeps the visible slot and its click area the same size. Awake fills any
 * unassigned references from the same GameObject, so the handler must exist before any event or
 * flag member is used.
 */
using System;
using Assets.ViewModel.Controls.MainScene.Sector;
using UnityEngine;
using Assets.ViewModel.Base.Controls.MainScene.Sector;

namespace Assets.Views.Controls.MainScene.Sector.Building
{
    public class SectorSlotImage : MonoBehaviour, IDragHandler, IDepthProperty, IPressHandler
    {
        /// <summary>
        /// Looked up on this GameObject in Awake when not assigned in the inspector.
        /// </summary>
        [SerializeField] protected UISprite StaticSprite;
        [SerializeField] protected DragHandler ClickHandler;

        /// <summary>
        /// When true, SetStaticSprite lets the sprite take its native atlas size before the click
        /// area is resized.
        /// </summary>
        public bool MakePixelPerfect;

        /// <summary>
        /// The event accessors attach straight to the handler's events, so a subscription made here
        /// is removed from the handler by the matching remove.
        /// </summary>
        public event Action Clicked
        {
            add { ClickHandler.Clicked += value; }
            remove { ClickHandler.Clicked -= value; }
        }

        public event Action<Vector2> Draged
        {
            add { ClickHandler.Draged += value; }
            remove { ClickHandler.Draged -= value; }
        }

        public event Action LongPressed
        {
            add { ClickHandler.LongPressed += value; }
            remove { ClickHandler.LongPressed -= value; }
        }

        public UIWidget ControlArea
        {
            get { return ClickHandler.Widget; }
        }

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
            get
            {
                return ClickHandler.ClickEnabled;
            }
            set
            {
                ClickHandler.ClickEnabled = value;
            }
        }

        public AudioClip ClickSound
        {
            get { return ClickHandler.ClickSound; }
            set
            {
                if (ClickHandler != null && ClickHandler.ClickSound != null)
                {
                    ClickHandler.ClickSound = value;
                }
            }
        }

        /// <summary>
        /// Depth is the static sprite's NGUI draw depth; the click handler's own depth is left
        /// unchanged.
        /// </summary>
        public virtual int Depth { get { return StaticSprite.depth; } set { StaticSprite.depth = value; } }

        /// <summary>
        /// The getter truncates local position to whole units, so a position of (10.7, -3.2) reads
        /// back as (10, -3). The setter writes z as 0.
        /// </summary>
        public SectorSlotPos Offset
        {
            get { return new SectorSlotPos((int)transform.localPosition.x, (int)transform.localPosition.y); }
            set { transform.localPosition = new Vector3(value.X, value.Y); }
        }

        protected virtual void Awake()
        {
            if (StaticSprite == null)
            {
                StaticSprite = GetComponent<UISprite>();
            }

            if (ClickHandler == null)
            {
                ClickHandler = GetComponent<DragHandler>();
            }
        }

        /// <summary>
        /// Shortcut that passes no path; the base overload ignores the path anyway.
        /// </summary>
        public void Set(string targetName)
        {
            Set(targetName, null);
        }

        public void SetDragCamera(DragCamera dragCamera)
        {
            ClickHandler.DragCamera = dragCamera;
        }

        public void SetDragScrollView(UIDragScrollView dragScrollView)
        {
            ClickHandler.DragScrollView = dragScrollView;
        }

        /// <summary>
        /// Virtual so subclasses can use targetPath; here only the sprite name matters.
        /// </summary>
        public virtual void Set(string targetName, string targetPath)
        {
            SetStaticSprite(targetName);
        }

        /// <summary>
        /// Resolves the atlas for the name from the sector atlas holder. If none is found, the
        /// current atlas is kept.
        /// </summary>
        protected void SetStaticSprite(string spriteName)
        {
            var sources = Helpers.AtlasHolderBehavior.GetHolderByType(Helpers.AtlasHolderBehavior.AtlasTypes.Sector);
            var atlas = sources.GetAtlas(spriteName);

            if (atlas != null)
            {
                StaticSprite.atlas = atlas;
            }

            // A name that the chosen atlas lacks falls back to the default slot sprite instead of
            // rendering an empty sprite.
            if (!StaticSprite.atlas.spriteNamesList.Contains(spriteName))
            {
                spriteName = "Slot_1";
            }

            StaticSprite.spriteName = spriteName;

            if (MakePixelPerfect)
            {
                StaticSprite.MakePixelPerfect();
            }

            // Done last so the click area uses the final size, including any pixel-perfect change.
            SetClickColliderDimensions(StaticSprite);
        }

        protected void SetClickColliderDimensions(UIWidget other)
        {
            ClickHandler.SetDimensions(other.width, other.height);
        }
    }
}
