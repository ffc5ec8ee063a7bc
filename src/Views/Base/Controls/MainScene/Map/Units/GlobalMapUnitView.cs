/*
 * Draws a troop unit moving across the global map as a rotated line widget plus a unit model. Bind
 * subscribes to the context's static and dynamic state and to its ShowInfo event. Any state change
 * runs OnDynamicStateChange, which recolors the line textures and turns the origin and destination
 * cells into pixel positions with offsets that depend on the target. It then places the view at
 * their midpoint, stretches and rotates Line between them, and picks and turns the unit model
 * through a Demultiplexer. ShowInfo scrolls the map to one end of the route and opens the unit
 * menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Controls.Bindings;
using Assets.Views.Base.Controls.MainScene.Map.Controls;
using Assets.Views.Base.Controls.MainScene.Map.Towers;
using UnityEngine;
using Assets.Views.Controls;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Common;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Views.NGUI.Controls.MainScene.Map;
using Assets.Model.Gameplay.Locations.Mines;

namespace Assets.Views.Base.Controls.MainScene.Map.Units
{
    public class GlobalMapUnitView : GlobalMapItemView<GlobalMapUnitContext>
    {

        #region Public Propeties
        
        public UISprite Image;

        public List<UIWidget> LineTexture;

        public UIWidget Line;

        public GameObject UnitSprite;

        public ProgressAnimator AnimationProgress;

        public UISlider Slider;

        public ColorList ColorList;
        
        public UIWidget LeftButton;
        
        public UIWidget RightButton;
        #endregion

        #region Private Values

        /// <summary>
        /// Last computed pixel positions of the route's two ends, set in OnDynamicStateChange.
        /// </summary>
        protected MapPosStruct ModifiedFromPos;

        protected MapPosStruct ModifiedToPos;

        /// <summary>
        /// open right or left menu
        /// </summary>

        protected bool IsLeftMenuOpened;

        #endregion
        #region Properties

        public MapPosStruct TargetPosition
        {
            get
            {
                // Forward movement gives the origin with the left menu and the destination with
                // the right menu; moving back swaps them.
                return Context.CurrentDynamicState.Value.IsForwardDirection == IsLeftMenuOpened
                    ? Context.CurrentStaticState.Value.FromMapPos
                    : Context.CurrentStaticState.Value.ToMapPos;
            }
        }

        public override UIWidget MainWidget
        {
            get { return Image; }
        }

        protected override bool ChangeTitleAlfaByZoom
        {
            get { return false; }
        }

        #endregion

        #region Unit Data Binding

        protected override void Bind()
        {
            if (Context == null)
            {
                Debug.LogWarning("GlobalMapUnitBinding.Bind - context is null");
                return;
            }

            Context.CurrentStaticState.OnChange += OnChange;
            Context.CurrentDynamicState.OnChange += OnChange;
            Context.ShowInfo += ShowInfo;

            // Applies the current state at once instead of waiting for the first change event.
            OnChange();
        }

        protected override void Unbind()
        {
            if (Context == null)
            {
                return;
            }

            Context.CurrentStaticState.OnChange -= OnChange;
            Context.CurrentDynamicState.OnChange -= OnChange;
            Context.ShowInfo -= ShowInfo;
        }

        protected void OnChange()
        {
            // Both states are read during a redraw, so either event is ignored until both values
            // exist.
            if (Context == null ||
                Context.CurrentDynamicState.Value == null ||
                Context.CurrentStaticState.Value == null)
                return;

            OnDynamicStateChange();
        }

        protected virtual void OnDynamicStateChange()
        {
            var forwardDirection = Context.CurrentDynamicState.Value.IsForwardDirection;

            if (LineTexture != null && LineTexture.Count > 0)
            {
                foreach (var texture in LineTexture)
                {
                    texture.color = GetLineColor(texture.color, forwardDirection);
                }
            }

            var staticState = Context.CurrentStaticState.Value;
            var fromPos = staticState.FromMapPos;
            var toPos = staticState.ToMapPos;
            // The offsets depend on the target type and are added in pixel space after each cell
            // position is centred.
            var fromOffset = GetFromOffset(fromPos);
            var toOffset = GetToOffset(toPos);

            ModifiedFromPos = GetModifiedPosition(fromPos, fromOffset);
            ModifiedToPos = GetModifiedPosition(toPos, toOffset);

            // The route length becomes the widget width, truncated to an int.
            int width = (int)GetLineWidth(ModifiedFromPos, ModifiedToPos);
            float angle = (float)GetLineAngle(ModifiedFromPos, ModifiedToPos);

            Main.localPosition = GetMiddlePosition(ModifiedFromPos, ModifiedToPos, forwardDirection, angle); 
            (Line.transform).localEulerAngles = new Vector3(0, 0, angle + (Context.CurrentDynamicState.Value.IsForwardDirection ? 0 : 180));
            Line.width = width;
            // The angle is passed negated and later applied about the model's Y axis.
            SelectAnimation(-angle, forwardDirection);
        }

        private void SelectAnimation(float angle, bool forwardDirection)
        {
            var dem = UnitSprite.GetComponent<Demultiplexer>();
            var staticState = Context.CurrentStaticState.Value;
            // Scouting orders use model 0 and caravans model 5. Every other unit gets its model
            // from its strongest troop type, and the scouting check uses the order id while the
            // caravan check uses the unit type.
            if (staticState.TroopsOrderId == TroopsOrderId.Intelligence)
            {
                dem.Index = 0;
            }
            else if (staticState.UnitType == GlobalMapUnitContext.UnitType.Caravan)
            {
                dem.Index = 5;
            }
            else
            {
                SetAnimation(dem);
            }
            var selectedUnit = dem.Selected;
            if (selectedUnit != null)
            {
                // The model gets the same 180 degree turn as the line on return trips.
                selectedUnit.transform.localEulerAngles = new Vector3(0, angle + (Context.CurrentDynamicState.Value.IsForwardDirection ? 0 : 180), 0);

                if (AnimationProgress)
                {
                    var anim = dem.Selected.GetComponentInChildren<Animation>();
                    if (anim && anim.GetComponent<Animation>())
                    {
                        anim.Play();
                    }
                    var isDefensive = Context.CurrentStaticState.Value.IsDefensiveRaidLocation;
                    var isRobbery = Context.CurrentStaticState.Value.UnitType == GlobalMapUnitContext.UnitType.Robbery;
                    // The progress animator drives the animation only while a robbery unit, or a
                    // unit at a defensive raid location, moves forward; otherwise it gets null.
                    AnimationProgress.AnimatedObject = forwardDirection && (isRobbery || isDefensive) ? anim : null;
                }
            }
        }

        private void SetAnimation(Demultiplexer dem)
        {
            var staticState = Context.CurrentStaticState.Value;
            // Only Robbery, Occupation, Reinforcement and Return pass. Any other order throws here.
            switch (staticState.TroopsOrderId)
            {
                case TroopsOrderId.Robbery:
                {
                    break;
                }
                case TroopsOrderId.Occupation:
                {
                    break;
                }
                case TroopsOrderId.Reinforcement:
                case TroopsOrderId.Return:
                {
                    break;
                }
                default:
                    throw new InvalidOperationException(string.Format("Wrong TroopsOrderId : {0}", staticState.TroopsOrderId));
            }

            if (Context.CurrentStaticState.Value.Troops == null)
            {
                // Without troop data, model 2 is shown.
                dem.Index = 2;
                return;
            }
            var troopsDictionary = Context.CurrentStaticState.Value.Troops.CountByType;

            // The strongest troop is found by folding over the pairs of troop type id and count.
            // An empty dictionary leaves it null, so Index keeps its old value.
            KeyValuePair<int, long>? maxPowerTroops = null;
            foreach (var squad in troopsDictionary)
            {
                if (!maxPowerTroops.HasValue)
                {
                    maxPowerTroops = squad;
                    continue;
                }
                // The current maximum is passed as second and wins ties: Attack 10 with 5 troops
                // and Attack 25 with 2 troops both give 50, so the type met earlier stays.
                maxPowerTroops = SelectMaxPowerTroop(squad, maxPowerTroops.Value, staticState.TroopsOrderId);
            }

            if (!maxPowerTroops.HasValue)
            {
                return;
            }
            // The first group whose Ids contain the strongest type sets the index; if no group
            // matches, Index is left as it was.
            foreach (var animGroup in UnitAnimationsGroups.Groups)
            {
                if (!animGroup.Value.Ids.Any(i => i == maxPowerTroops.Value.Key))
                {
                    continue;
                }
                dem.Index = animGroup.Key;
                break;
            }
        }

        /// <summary>
        /// Выбор отряда с наибольшей боевой силой.
        /// </summary>
        private KeyValuePair<int, long> SelectMaxPowerTroop(KeyValuePair<int, long> first, KeyValuePair<int, long> second, TroopsOrderId order)
        {
            // Both troop types are compared by their level 1 stats.
            var typeFirst = Model.Gameplay.Static.StaticData.GetObjectType(first.Key);
            var typeTwo = Model.Gameplay.Static.StaticData.GetObjectType(second.Key);
            var typeInfoFirst = typeFirst.TroopsInfo.GetLevelInfo<TroopsLevelInfo>(1);
            var typeInfoTwo = typeTwo.TroopsInfo.GetLevelInfo<TroopsLevelInfo>(1);

            switch (order)
            {
                case TroopsOrderId.Robbery:
                case TroopsOrderId.Occupation:
                {
                    // Attacking orders weigh attack times troop count.
                    return typeInfoFirst.BattleParameters.Attack * first.Value > typeInfoTwo.BattleParameters.Attack * second.Value
                        ? first
                        : second;
                }
                case TroopsOrderId.Reinforcement:
                case TroopsOrderId.Return:
                {
                    // Reinforcement and return weigh average defense times troop count.
                    return GetAverage(typeInfoFirst) * first.Value > GetAverage(typeInfoTwo) * second.Value
                        ? first
                        : second;
                }
                default:
                {
                    return first;
                }
            }
        }

        private double GetAverage(TroopsLevelInfo info)
        {
            double averageDef = 0;
            foreach (var def in info.BattleParameters.Defense)
            {
                averageDef += def.Defense;
            }
            // An empty Defense list gives 0/0, which is NaN for a double, so any comparison with
            // it is false and the other troop is chosen.
            return averageDef / info.BattleParameters.Defense.Count;
        }

        #endregion
        #region Retrieve info for lines and positions

        protected MapPosStruct GetModifiedPosition(MapPosStruct pos, Vector2 offset)
        {                                                                                                                                        
            // Turns a cell into the pixel position of its centre plus the offset, truncated: cell
            // (3,4) with a CellSize of 100 and offset (10,-5) gives (360,445).
            return new MapPosStruct((int)((pos.X + 0.5f) * GlobalMapUtils.CellSize + offset.x), (int)((pos.Y + 0.5f) * GlobalMapUtils.CellSize + offset.y));
        }

        protected double GetLineWidth(MapPosStruct first, MapPosStruct second)
        {
            return UnitWrapperReadOnly.GetDistance(first, second);
        }

        protected double GetLineAngle(MapPosStruct first, MapPosStruct second)
        {
            var vector = new MapPosStructFloat(second.X - first.X, second.Y - first.Y);
            var radian = Math.Atan2(vector.Y, vector.X);

            // Atan2 returns radians in (-pi, pi], converted here to degrees; a route straight up,
            // with dx 0 and dy 10, gives 90.
            return radian * 180 / Math.PI;
        }

        protected Color GetLineColor(Color currentColor, bool forwardDirection)
        {
            // Every return trip uses Colors[3], the same color as the Return unit type; ColorList
            // needs at least five colors.
            if (!forwardDirection)
            {
                return ColorList.Colors[3];
            }

            switch (Context.CurrentStaticState.Value.UnitType)
            {
                case GlobalMapUnitContext.UnitType.Robbery:
                    return ColorList.Colors[0];
                case GlobalMapUnitContext.UnitType.Intelligence:
                    return ColorList.Colors[2];
                case GlobalMapUnitContext.UnitType.Reinforcement:
                    return ColorList.Colors[1];
                case GlobalMapUnitContext.UnitType.Caravan:
                    return ColorList.Colors[4];
                case GlobalMapUnitContext.UnitType.Return:
                    return ColorList.Colors[3];
                default:
                    // Unit types not listed keep the widget's current color.
                    return currentColor;
            }
        }

        protected Vector2 GetFromOffset(MapPosStruct pos)
        {
            var staticState = Context.CurrentStaticState.Value;
            // Each listed target type gives the origin a sector offset; any other type throws.
            switch (staticState.TargetType)
            {
                case GlobalMapUnitContext.MapTargetType.Location:
                case GlobalMapUnitContext.MapTargetType.RaidLocation:
                case GlobalMapUnitContext.MapTargetType.Tower:
                case GlobalMapUnitContext.MapTargetType.OtherUser:
                case GlobalMapUnitContext.MapTargetType.You:
                    return GlobalMapUtils.GetSectorOffset(pos);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected virtual Vector2 GetToOffset(MapPosStruct pos) 
        { 
            var staticState = Context.CurrentStaticState.Value;
            var dynamicState = Context.CurrentDynamicState.Value;
            // The destination offset depends on the target: towers and locations use the level
            // from the dynamic state, and raid locations also pass their destroyed, story and
            // attacking flags.
            switch (staticState.TargetType)
            {
                case GlobalMapUnitContext.MapTargetType.Tower:
                    return GlobalMapUtils.GetTowerOffset(pos, dynamicState.Level);
                case GlobalMapUnitContext.MapTargetType.Location:
                    return GlobalMapUtils.GetLocationOffset(pos, (MineKindId)staticState.MineKindId, dynamicState.Level);
                case GlobalMapUnitContext.MapTargetType.RaidLocation:
                    return GlobalMapUtils.GetRaidLocationOffset(pos, dynamicState.IsDestroyedRaidLocation, (int)staticState.RaidLocationTypeId, staticState.IsStoryMission, staticState.IsAttacking);
                case GlobalMapUnitContext.MapTargetType.OtherUser:
                case GlobalMapUnitContext.MapTargetType.You:
                    return GlobalMapUtils.GetSectorOffset(pos);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion
        #region Show Unit Info

        public Vector3 GetMiddlePosition(MapPosStruct pos1, MapPosStruct pos2, bool forwardDirection, float angle)
        {
            MapPosStruct resultPosition = (pos1 + pos2)/2f;

            // Moving back shifts the midpoint by Line.height times (sin, cos) of the angle; at
            // angle 0 with a height of 20, only Y drops by 20.
            return new Vector3(resultPosition.X - (forwardDirection? 0: (float)(Line.height * Math.Sin(angle * Math.PI / 180))),
                resultPosition.Y - (forwardDirection? 0: (float)(Line.height * Math.Cos(angle * Math.PI / 180))), 0);
        }

        public void ShowInfo(bool left)
        {
            // Stored before the scroll because TargetPosition reads it.
            IsLeftMenuOpened = left;
            Controller.MoveScrollViewToPos(TargetPosition, Vector3.zero, null);
            CallbackToggle();
        }

        protected void CallbackToggle()
        {
            Context.OpenMenu();
        }
        #endregion
    }
}
