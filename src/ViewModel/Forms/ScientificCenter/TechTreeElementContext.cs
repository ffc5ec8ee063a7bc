/*
 * Holds the display state of one tech tree cell: connector pieces taken from the tree data, the
 * technology's id and name, a level or drawing-progress label, a colour index, availability and,
 * while building, a countdown. Set stores the data element and type and marks the context dirty.
 * Refresh then finds the user's scene object for the cell, first among owned technologies and then
 * among buying objects, and keeps it through a user reference that later reads use. When the
 * in-progress flag flips, the context resubscribes so timer refreshes start or stop with it.
 */
using System;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using UnityEngine;
using Assets.Model.Common.Localization;

namespace Assets.ViewModel.Forms.ScientificCenter
{
    public class TechTreeElementContext : RefreshableContext
    {
        private TreeElement _dataElement;
        private SceneObjectType _type;

        public readonly IntProperty TechId = new IntProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Level = new StringProperty();
        public readonly BoolProperty IsDataExists = new BoolProperty();
        public readonly BoolProperty IsDeveloped = new BoolProperty();
        public readonly IntProperty TextColorIndex = new IntProperty();
        public readonly BoolProperty IsAvailable = new BoolProperty();
        public readonly StringProperty Time = new StringProperty();
        public readonly BoolProperty ShowTime = new BoolProperty();
        public readonly BoolProperty IsInProgress = new BoolProperty(); 
        public readonly BoolProperty Left = new BoolProperty();
        public readonly BoolProperty Right = new BoolProperty();
        public readonly BoolProperty Top = new BoolProperty();
        public readonly BoolProperty Bottom = new BoolProperty();
        public readonly BoolProperty Square = new BoolProperty();
        public readonly BoolProperty ShortSimple = new BoolProperty();
        public readonly BoolProperty ShortExtended = new BoolProperty();
        public readonly BoolProperty Long = new BoolProperty();
        public readonly BoolProperty IsLongExtended = new BoolProperty();
        public readonly Property<Vector2> Coords = new Property<Vector2>();
        public readonly Property<Vector2> ShiftedCoords = new Property<Vector2>();

        /// <summary>
        /// Filled by Refresh once a scene object is found and read back by SetLevelParams and
        /// RefreshOnNormalized; until then both return early.
        /// </summary>
        private UserRef<SceneObject> _soRef = new UserRef<SceneObject>(); 

        public SceneObjectType Type
        {
            get { return _type; }
            // Null or the same type is ignored, so the previous type stays and SetTypeParams runs
            // only on a real change.
            set
            {
                if (_type != value && value != null)
                {
                    _type = value;

                    SetTypeParams();
                }
            }
        }

        protected override void Subscribe(UserReadContext user)
        {
            if (Type != null)
            {
                // The filter limits notifications to changes of this cell's own technology; a cell
                // with no type gets no change subscription.
                Subscriber.Enable(user.Technologies.OnChanged, skill => skill.TypeId == Type.Id);
            }
            // Timer-driven refreshes are wanted only while building; SetLevelParams triggers a
            // resubscribe whenever this flag changes.
            if (IsInProgress)
            {
                Subscriber.EnableOnNormalized(user);
            }
        }

        public TechTreeElementContext Set(TreeElement dataElement)
        {
            _dataElement = dataElement;
            // If TypeId matches no type, the setter ignores the null and the cell keeps whatever
            // Type it had before.
            Type = StaticData.GetObjectType(_dataElement.TypeId);
            MarkAsDirty();
            return this;
        }

        protected override void Refresh(UserReadContext user)
        {
            if (_dataElement == null)
                return;

            Left.Set(_dataElement.Elements.IsExists(Part.Left));
            Right.Set(_dataElement.Elements.IsExists(Part.Right));
            Top.Set(_dataElement.Elements.IsExists(Part.Top));
            Bottom.Set(_dataElement.Elements.IsExists(Part.Bottom));
            Square.Set(_dataElement.Elements.IsExists(Part.Square));
            ShortSimple.Set(_dataElement.Elements.IsExists(Part.ShortSimple));
            ShortExtended.Set(_dataElement.Elements.IsExists(Part.ShortExtended));
            Long.Set(_dataElement.Elements.IsExists(Part.Long));
            IsLongExtended.Set(_dataElement.Elements.IsExists(Part.IsLongExtended));

            IsDataExists.Set(Type != null);
            // This second Set replaces the first, so IsDataExists ends up depending only on
            // whether TypeId differs from -1.
            IsDataExists.Set(_dataElement.TypeId != -1);
            if (IsDataExists)
            {
                SceneObject so = user.Technologies[_dataElement.TypeId];
                if (so == null)
                {
                    // A technology the user doesn't own yet is looked up among the buying objects
                    // for the same type, so an unowned cell can still show level data.
                    so = user.Buying.GetBuyingObject(StaticData.GetObjectType(_dataElement.TypeId));
                }
                if (so != null)
                {
                    _soRef.Set(user, so);
                    SetLevelParams(user);
                }

            }
            if (IsInProgress)
            {
                RefreshOnNormalized(user);
            }
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            SceneObject so = _soRef.Get(user);
            if (so == null)
                return;

            //так же возможно отображать время технологии
            if (so.ConstructionInfo.LeftTime.HasValue)
            {
                var time = so.ConstructionInfo.LeftTime.Value;
                // Each part is padded to two digits: a remaining span of 1 h 5 min 9 s shows as
                // 01:05:09.
                Time.Set(string.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds));
            }
        }

        private void SetTypeParams()
        {
            // Without an active model the id and name stay unset, even though _type has already
            // been stored.
            if (!AppModel.IsActive)
                return;

            TechId.Set(_type.Id);
            Name.Set(_type.Name);
        }

        public void SetLevelParams(UserReadContext user)
        {
            SceneObject so = _soRef.Get(user);
            if (so == null)
                return;

            SceneObject drawing = user.Drawings.GetDrawingForTechnology(so.TypeId);
            int drawingPartsCount = 0;
            int drawingPartsCollected = 0;
            SceneObjectType drawingtype = StaticData.GetDrawingForTechnology(so.TypeId);
            if (drawingtype != null)
            {
                drawingPartsCount = drawingtype.DrawingInfo.PartsCount;
                drawingPartsCollected = drawing == null ? 0 : drawing.DrawingInfo.PartsCollected;
            }

            // A cell is locked when its level is 0, its technology has a drawing with parts, and
            // the user's drawing isn't collected. The label then shows parts collected out of the
            // total, for example 2 of 5, instead of level out of max level.
            bool isLocked = so.Level == 0 &&
                            drawingPartsCount > 0 &&
                            (drawing == null || !drawing.DrawingInfo.IsCollected);
            Level.Set(isLocked ? Localizer.Instance.Localize("forms-techInfo-drawingsCount", drawingPartsCollected, drawingPartsCount) : Localizer.Instance.Localize("forms-techInfo-level", so.Level, so.MaxLevel));
            IsDeveloped.Set(so.Level > 0);

            // The order of checks matters: when MaxLevel and Level are both 0, the maxed colour 1
            // wins over the level-0 colour 2.
            if (so.MaxLevel == so.Level)
            {
                TextColorIndex.Set(1);  
            }
            else if (so.Level == 0)
            {
                TextColorIndex.Set(2);
            }
            else
            {
                TextColorIndex.Set(0);
            }

            // The IsInProgress read here is its value from before the update below.
            IsAvailable.Set(so.Buyable.MissingObjects == null && (so.Level == 0 || IsInProgress));

            // The old value is kept so that a flip can trigger a resubscribe; without it, the
            // timer subscription would not follow the new state.
            bool oldState = IsInProgress.Value;
            IsInProgress.Set(so.ConstructionInfo.IsInProgress);
            ShowTime.Set(IsInProgress.Value);
            if (oldState != IsInProgress.Value)
                MarkAsDirtyAndResubscribe(); 
        }

        public void OnOpenCallback()
        {
            // Does nothing for an empty cell, whose TypeId is -1 or an unknown type.
            if (_dataElement != null && _dataElement.TypeId != -1 && StaticData.GetObjectType(_dataElement.TypeId) != null)
                AppViewModel.Forms.Open(FormType.TechInfoForm, new Assets.ViewModel.Forms.TechInfo.TechInfoContext.State(Type) { FromTechTree = true });
        }
    }
}
