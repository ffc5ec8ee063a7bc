/*
 * Runs the scrolling global map: it turns the scroll view's local position into a map cell
 * position through CellSize, derives cell rectangles for the visible area, and keeps background
 * tile views and emptiness decoration views placed over them, reusing inactive ones from caches.
 * Scroll moves go through RefreshPosition then RefreshMap, while UpdateMap goes the other way and
 * moves the scroll view to CurrentPosition. MapRectChanged is raised at once on forced refreshes,
 * or from LateUpdate once DelayTime seconds pass after a zoom changes the rect. Scroll view
 * handlers are subscribed only while enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Views.Controls.MainScene.Map.Controls;
using UnityEngine;
using Assets.Views.Base.Controls.MainScene.Map.Controls;
using Assets.Views.NGUI.Controls.MainScene.Map;

namespace Assets.Views.Controls.MainScene.Map
{
    public class GlobalMapScrollViewController : MonoBehaviour
    {
        /// <summary>
        /// Seconds of summed frame time ProcessDelayedRaise waits before raising a scheduled
        /// MapRectChanged.
        /// </summary>
        private const float DelayTime = 0.3f;

        public event Action DragStarted;
        public event Action DragFinished;
        public event Action MapRectChanged;
        public event Action PositionChanged;
        /// <summary>
        /// Raised when the virtual block origin moves; the block stays at cell 0, 0 here.
        /// </summary>
        public event Action VirtualPositionChanged;

        public ScrollView View;
        public UIWidget Container;
        /// <summary>
        /// Template is cloned for tiles and EmptinessTemplate for emptiness views; with no
        /// EmptinessTemplate the emptiness layer is never filled.
        /// </summary>
        public GameObject Template;
        public GameObject EmptinessTemplate;
        public UIPanel Panel;

        /// <summary>
        /// Pixel size of one background tile; the tile rect is counted in these units, separate
        /// from the CellSize units of the map rects.
        /// </summary>
        public Vector2 TileSize;
        [HideInInspector]
        public List<Sprite> TileSprites;

        public int TopMenusHeight;
        public int BottomMenusHeight;
        
        /// <summary>
        /// Fraction of the visible rect's width and height added on each side of CurrentRect; 10
        /// cells wide with 0.5 adds 5 cells per side.
        /// </summary>
        public float AdditionalRectSpace = 0.5f;
        /// <summary>
        /// Extra tiles on each side of the tile rect, so its edges are already covered during
        /// scrolling.
        /// </summary>
        public int AdditionalTileCount = 1;

        public CellSizeType CellType = CellSizeType.Normal;

        /// <summary>
        /// Tiles on screen; _cache holds disabled tiles, looked up by TileIndex because a tile's
        /// sprite is set once in Init.
        /// </summary>
        private readonly List<GlobalMapTileView> _showingObjects = new List<GlobalMapTileView>();
        private readonly List<GlobalMapTileView> _cache = new List<GlobalMapTileView>();

        /// <summary>
        /// Emptiness views on screen; the cache is looked up by EmptinessId, which is fixed when a
        /// view is created.
        /// </summary>
        private readonly List<GlobalMapEmptySpaceView> _showingEmpties = new List<GlobalMapEmptySpaceView>();
        private readonly List<GlobalMapEmptySpaceView> _emptiesCache = new List<GlobalMapEmptySpaceView>(); 

        private MapPosStruct _currentPos;
        private MapRectStruct _currentRect;
        /// <summary>
        /// Kept in tile units so RefreshMap can skip refilling when the tile rect is unchanged.
        /// </summary>
        private MapRectStruct _currentTileRect;
        /// <summary>
        /// Cells under the view with no extra space added, unlike _currentRect.
        /// </summary>
        private MapRectStruct _visibleRect;

        public MapRectStruct CurrentRect
        {
            get { return _currentRect; }
        }

        public MapRectStruct VisibleRect
        {
            get { return _visibleRect; }
        }

        public float CurrentScale { get; private set; }

        public MapPosStruct CurrentPosition
        {
            get { return _currentPos; }
            set
            {
                // An equal position does nothing; while the view is inactive the value is only
                // stored and applied by UpdateMap in the next OnEnable.
                if (_currentPos.Equals(value))
                    return;
                _currentPos = value;
                if (View.gameObject.activeSelf && View.gameObject.activeInHierarchy)
                {
                    UpdateMap();
                }
            }
        }

        public Vector3 CurrentOffset { get; set; }

        /// <summary>
        /// True from a drag's start to its end.
        /// </summary>
        public bool isViewDragMove { get; private set; }

        /// <summary>
        /// Map cell at which this controller's content coordinates start. Tiles and items are laid
        /// out from the map origin (see MapPosToScrollViewPosition), so the block is cell 0, 0.
        /// </summary>
        public int VirtualCoordBlockX { get { return 0; } }
        public int VirtualCoordBlockY { get { return 0; } }

        private int CellSize
        {
            // Pixels per map cell, 300 for Normal and 10 for Towers; used both ways between cell
            // positions and scroll view pixels.
            get { return CellType == CellSizeType.Normal ? 300 : 10; }
        }

        /// <summary>
        /// Null when no delayed MapRectChanged is pending, otherwise the seconds summed since it
        /// was scheduled.
        /// </summary>
        private float? _delayStartTime;

        private Transform _viewTransform;

        private Transform ViewTransform
        {
            get { return _viewTransform ?? (_viewTransform = View.transform); }
        }

        protected void Awake()
        {
            // Fails early because GetTileIndex needs at least one sprite.
            if (TileSprites == null || TileSprites.Count == 0)
                throw new InvalidOperationException("Tile Textures list not inited");
        }

        protected void OnEnable()
        {
            View.OnRelativeMove += ScrollViewOnRelativeMove;
            View.onDragStarted += ScrollViewOnDragStarted;
            View.onDragFinished += ScrollViewOnDragFinished;
            // Applies any CurrentPosition set while the controller was disabled.
            UpdateMap();
        }

        protected void OnDisable()
        {
            View.OnRelativeMove -= ScrollViewOnRelativeMove;
            View.onDragStarted -= ScrollViewOnDragStarted;
            View.onDragFinished -= ScrollViewOnDragFinished;
        }

        protected void LateUpdate()
        {
            ProcessDelayedRaise();
        }

        [ContextMenu("UpdateMap")]
        public void UpdateMap()
        {
            // Inverse of RefreshPosition: cell (2, 3) with CellSize 300 places the view at (-600,
            // -900) minus ExtraOffset, and RefreshPosition reads back (2, 3).
            ViewTransform.localPosition = new Vector3(
                -_currentPos.X, -_currentPos.Y) 
                * CellSize - View.ExtraOffset;
            RefreshPosition();
            // Forced, so MapRectChanged is raised at once and any pending delayed raise is
            // dropped.
            RefreshMapRect(true);
            RefreshMap();
        }

        private void RefreshMap()
        {
            var viewRect = GetViewRect();
            var oldTileRect = _currentTileRect;
            // Padding by AdditionalTileCount comes after the conversion, and FillTileRect runs
            // only when the result differs from the previous tile rect, so scrolling within a tile
            // does no placement work.
            FillRect(ref _currentTileRect, viewRect, TileSize);
            _currentTileRect.X1 -= AdditionalTileCount;
            _currentTileRect.X2 += AdditionalTileCount;
            _currentTileRect.Y1 -= AdditionalTileCount;
            _currentTileRect.Y2 += AdditionalTileCount;
            if (oldTileRect.Equals(_currentTileRect))
                return;
            FillTileRect(_currentTileRect);
        }

        protected void OnCameraZoomed(CameraZoom zoom)
        {
            // Not forced: if the rect changed, MapRectChanged is delayed by DelayTime.
            CurrentScale = zoom.Zoom;
            RefreshMapRect(false);
            RefreshMap();            
        }

        private void ScrollViewOnDragStarted()
        {
            isViewDragMove = true;
            if (DragStarted != null)
                DragStarted();
        }

        private void ScrollViewOnDragFinished()
        {
            isViewDragMove = false;
            // Forced refresh when a drag ends, raising MapRectChanged immediately.
            RefreshMapRect(true);
            if (DragFinished != null)
                DragFinished();
        }

        private void ScrollViewOnRelativeMove(Vector3 offset)
        {
            if (offset == Vector3.zero)
                return;
            RefreshPosition();
            RefreshMap();
        }

        private void RefreshPosition()
        {
            var localPos = ViewTransform.localPosition + View.ExtraOffset;
            var newPos = new MapPosStruct();
            // The cast truncates toward zero: with CellSize 300, localPos (-450, 150) gives X = 1
            // from 1.5 and Y = 0 from -0.5.
            newPos.X = (int) (-localPos.x/CellSize);
            newPos.Y = (int) (-localPos.y/CellSize);
            // PositionChanged is raised only when the cell changes, not on every pixel of
            // movement.
            if (newPos.Equals(_currentPos))
                return;
            _currentPos = newPos;
            if (PositionChanged != null)
                PositionChanged();
        }

        private void RefreshMapRect(bool force)
        {
            // The changed flag compares CurrentRect with its previous value; the emptiness area is
            // built from _visibleRect through MapRectStruct.AddArea with 3, not from the padded
            // CurrentRect.
            var changed = FillRect(ref _currentRect, GetViewRect(), 
                new Vector2(CellSize, CellSize), AdditionalRectSpace);
            FillRect(ref _visibleRect, GetViewRect(),
                new Vector2(CellSize, CellSize));
            
            if (changed && EmptinessTemplate != null)
            {
                FillEmptinessRect(MapRectStruct.AddArea(_visibleRect, 3));
            }
            
            if (force)
            {
                _delayStartTime = null;
                var handler = MapRectChanged;
                if (handler != null) handler();
            }
            else if (changed)
            {
                // Resetting to 0 restarts the wait, so a series of zoom steps that alter the rect
                // raises one MapRectChanged, DelayTime after the last of them.
                _delayStartTime = 0;
            }
        }

        private IEnumerator RefreshMapRectCoroutine()
        {
            while (true)
            {
                yield return new WaitForSeconds(1);
                RefreshMapRect(true);
            }
        }

        private void FillTileRect(MapRectStruct rect)
        {
            // Tiles outside the new rect are parked first, so the cache can supply the cells that
            // are missing.
            ClearOutside(rect);

            var x = 0;
            var y = 0;
            var count = 0;
            var width = rect.Width;
            var height = rect.Height;
            var area = width*height;

            // Visits each cell row by row: x runs from 0 to width - 1, then wraps to 0 and y
            // advances; a rect 3 wide and 2 high visits (X1..X1+2, Y1) then the same columns at
            // Y1+1. Cells that already have a tile are skipped.
            while (count < area)
            {
                var pos = new MapPosStruct() {X = x + rect.X1, Y = y + rect.Y1};
                if (FindTileAtPos(pos) == null)
                {
                    PositionObj(pos);
                }
                if (x == width - 1) 
                {
                    x = 0;
                    y++;
                } 
                else 
                {
                    x++;
                }
                count++;
            }
        }

        private void ClearOutside(MapRectStruct rect)
        {
            // The index advances only when a tile is kept, because RemoveAt shifts the next tile
            // into the same slot.
            var index = 0;
            while (index < _showingObjects.Count)
            {
                var obj = _showingObjects[index];
                var pos = obj.CurrentMapPos;
                var objArea = new MapRectStruct
                    {
                        X1 = pos.X, Y1 = pos.Y,
                        X2 = pos.X + 1, Y2 = pos.Y + 1
                    };
                // A tile stays only while rect.Contains reports its one-cell area.
                if (!rect.Contains(objArea))
                {
                    _cache.Add(obj);
                    obj.gameObject.SetActive(false);
                    _showingObjects.RemoveAt(index);
                }
                else
                {
                    index++;
                }
            }
        }

        /// <summary>
        /// The emptiness layout repeats every 30 cells. X1 and Y1 are reduced modulo 30 into 0..29;
        /// C# % keeps the sign, so -7 gives -7 and the correction makes it 23. xIteration, here
        /// -30, is a multiple of 30 that maps pattern coordinates back to map cells. The loops
        /// split the rect into pieces ending at multiples of 30, so each piece lies inside one
        /// period; each entry of EmptinessPositions inside that piece is placed at its map cell
        /// unless a view already shows there.
        /// </summary>
        private void FillEmptinessRect(MapRectStruct tileRect)
        {
            ClearEmptiesOutside(tileRect);
            var emptinessRect = new MapRectStruct();
            var xOffset = tileRect.X1%30;
            var yOffset = tileRect.Y1%30;
            emptinessRect.X1 = xOffset >= 0 ? xOffset : 30 + xOffset;
            emptinessRect.Y1 = yOffset >= 0 ? yOffset : 30 + yOffset;
            emptinessRect.X2 = emptinessRect.X1 + tileRect.Width;
            emptinessRect.Y2 = emptinessRect.Y1 + tileRect.Height;
            var xIteration = tileRect.X1 - emptinessRect.X1;
            var yIteration = tileRect.Y1 - emptinessRect.Y1;

            int curX, curY;
            GlobalMapEmptySpaceView foundView;
            // The step is computed again in the increment; the xStep check breaks out instead of
            // looping without advancing.
            for (curX = emptinessRect.X1; curX < emptinessRect.X2; curX += GetEmptinessStep(curX, emptinessRect.X2))
            {
                var xStep = GetEmptinessStep(curX, emptinessRect.X2);
                if (xStep <= 0)
                    break;
                for (curY = emptinessRect.Y1; curY < emptinessRect.Y2; curY += GetEmptinessStep(curY, emptinessRect.Y2))
                {
                    var yStep = GetEmptinessStep(curY, emptinessRect.Y2);
                    if (yStep <= 0)
                        break;
                    
                    var targetRect = new MapRectStruct();
                    // The piece in 0..29 coordinates; truePos adds back the period start (curX -
                    // targetRect.X1) and xIteration.
                    targetRect.X1 = curX%30;
                    targetRect.Y1 = curY%30;
                    targetRect.X2 = targetRect.X1 + xStep;
                    targetRect.Y2 = targetRect.Y1 + yStep;
                    
                    for (var i = 0; i < GlobalMapUtils.EmptinessPositions.Length; i++)
                    {
                        var pos = GlobalMapUtils.EmptinessPositions[i];
                        if (!targetRect.Contains(pos))
                            continue;
                        var truePos = new MapPosStruct
                            {
                                X = xIteration + curX - targetRect.X1 + pos.X,
                                Y = yIteration + curY - targetRect.Y1 + pos.Y
                            };
                        foundView =
                            _showingEmpties.Find(v => truePos.Equals(v.CurrentPosition));
                        if (foundView == null)
                            AddEmptiness(truePos, GlobalMapUtils.GetEmptinessId(i));
                    }
                }
            }
        }

        private int GetEmptinessStep(int x, int maxX)
        {
            // Distance from x to the next multiple of 30, capped at maxX: x 23 and maxX 40 give 30
            // - 23 = 7; x 30 and maxX 40 give 40 - 30 = 10.
            return Mathf.Min(30*(1 + x/30), maxX) - x;
        }

        private void AddEmptiness(MapPosStruct pos, int id)
        {
            GlobalMapEmptySpaceView view;
            // The last cached view with the same id is reused; otherwise a new one is cloned under
            // Container and given the id once through Init.
            var cacheElementIndex = _emptiesCache.FindLastIndex(v => v.EmptinessId == id);
            if (cacheElementIndex == -1)
            {
                var newObj = NGUITools.AddChild(Container.gameObject, EmptinessTemplate);
                view = newObj.GetComponent<GlobalMapEmptySpaceView>();
                view.Init(id);
            }
            else
            {
                view = _emptiesCache[cacheElementIndex];
                _emptiesCache.RemoveAt(cacheElementIndex);
            } 
            view.gameObject.SetActive(true);
            view.SetPosition(pos);
            _showingEmpties.Add(view);
        }

        private void ClearEmptiesOutside(MapRectStruct rect)
        {
            var index = 0;
            while (index < _showingEmpties.Count)
            {
                var obj = _showingEmpties[index];
                var pos = obj.CurrentPosition;
                // Unlike tiles, an emptiness view stays while the 3 by 3 area centred on its cell
                // intersects the rect, not only when contained in it.
                var objArea = new MapRectStruct
                    {
                        X1 = pos.X - 1, X2 = pos.X + 2,
                        Y1 = pos.Y - 1, Y2 = pos.Y + 2
                    } ;
                if (!rect.Intersects(objArea))
                {
                    _emptiesCache.Add(obj);
                    obj.gameObject.SetActive(false);
                    _showingEmpties.RemoveAt(index);
                }
                else
                {
                    index++;
                }
            }
        }

        private GlobalMapTileView FindTileAtPos(MapPosStruct pos)
        {
            // Linear scan of the tiles on screen, run once per cell by FillTileRect.
            return _showingObjects.FirstOrDefault(tile => tile.CurrentMapPos.Equals(pos));
        }

        private int GetTileIndex(MapPosStruct pos)
        {
            if (TileSprites == null || TileSprites.Count == 0)
                throw new InvalidOperationException("Tile Textures are not inited!");
            var textureCount = TileSprites.Count;
            // With a single sprite every cell uses index 0; otherwise
            // GlobalMapUtils.GetRandomTileIndex picks from the cell position and sprite count.
            if (textureCount <= 1)
                return 0;
            return GlobalMapUtils.GetRandomTileIndex(pos, textureCount);
        }

        private void PositionObj(MapPosStruct pos)
        {
            var posObj = GetFreeeGameObject(GetTileIndex(pos));
            posObj.Set(pos);
        }

        private GlobalMapTileView GetFreeeGameObject(int tileIndex)
        {
            if (tileIndex < 0 || tileIndex >= TileSprites.Count)
                throw new InvalidOperationException("Wrong tile index counted");
            // A cached tile is reused only with the same sprite index; a new one is given the
            // Container parent, the sprite, the index and TileSize through Init.
            var view = GetFreeFromCache(tileIndex);
            if (view == null)
            {
                var obj = Instantiate(Template) as GameObject;
                if (obj == null)
                    return null;
                view = obj.GetComponent<GlobalMapTileView>();
                if (view == null)
                    return null;
                view.Init(Container.transform, TileSprites[tileIndex], tileIndex, TileSize);
            }
            else
            {
                view.gameObject.SetActive(true);
            }
            _showingObjects.Add(view);
            return view;
        }

        private GlobalMapTileView GetFreeFromCache(int tileIndex)
        {
            var ind = _cache.FindIndex(tile => tile.TileIndex == tileIndex);
            if (ind == -1)
                return null;
            var obj = _cache[ind];
            _cache.RemoveAt(ind);
            return obj;
        }

        public Rect GetViewRect()
        {
            // A panel-sized rect centred on the negated view position, trimmed by both menu
            // heights: panel 800 by 600 at the origin with Top 100 and Bottom 50 gives x -400, y
            // -200, width 800, height 450.
            var offset = ViewTransform.localPosition;
            var size = new Vector3(Panel.width, Panel.height);
            return new Rect(
                -offset.x - size.x/2,
                -offset.y - size.y/2 + TopMenusHeight,
                size.x,
                size.y - TopMenusHeight - BottomMenusHeight);
        }

        /// <summary>
        /// Padding is taken from the unpadded size and truncated, so a width of 4 with 0.5 adds 2
        /// cells per side; returns true when any edge differs from the previous rect.
        /// </summary>
        private static bool FillRect(ref MapRectStruct rect, Rect pixelRect, Vector2 cellSize, float additionalScreenMultiplier)
        {
            var oldX1 = rect.X1;
            var oldX2 = rect.X2;
            var oldY1 = rect.Y1;
            var oldY2 = rect.Y2;
            FillRect(ref rect, pixelRect, cellSize);
            if (additionalScreenMultiplier > 0)
            {
                var wMul = (int) (rect.Width*additionalScreenMultiplier);
                var hMul = (int) (rect.Height*additionalScreenMultiplier);
                rect.X1 -= wMul;
                rect.Y1 -= hMul;
                rect.X2 += wMul;
                rect.Y2 += hMul;
            }
            return rect.X1 != oldX1 || rect.X2 != oldX2
                || rect.Y1 != oldY1 || rect.Y2 != oldY2;
        }

        private static void FillRect(ref MapRectStruct rect, Rect pixelRect, Vector2 cellSize)
        {
            // Floor on the lower edges and Ceiling on the upper ones count any partly covered
            // cell: with cell 300, xMin -450 gives -2 and xMax 350 gives 2.
            rect.X1 = (int) Math.Floor(pixelRect.xMin/cellSize.x);
            rect.Y1 = (int) Math.Floor(pixelRect.yMin/cellSize.y);
            rect.X2 = (int) Math.Ceiling(pixelRect.xMax/cellSize.x);
            rect.Y2 = (int) Math.Ceiling(pixelRect.yMax/cellSize.y);
        }

        private void ProcessDelayedRaise()
        {
            if (_delayStartTime == null)
                return;
            // Summed frame time; once past DelayTime the event is raised once and the pending
            // state cleared.
            _delayStartTime += Time.deltaTime;
            if (_delayStartTime.Value > DelayTime)
            {
                var handler = MapRectChanged;
                if (handler != null) handler();
                _delayStartTime = null;
            }
        }

        public void RefreshVisibleRectForced()
        {
            RefreshMapRect(true);
        }

        /// <summary>
        /// The view centre in the same content coordinates as MapPosToRealPosVirtual.
        /// </summary>
        public Vector3 GetViewPosition()
        {
            return -(ViewTransform.localPosition + View.ExtraOffset);
        }

        public Vector3 MapPosToRealPosVirtual(MapPosStruct pos)
        {
            // Subtracts the virtual block origin, 0 in this controller, then scales by CellSize.
            return MapPosToScrollViewPosition(new MapPosStruct(pos.X - VirtualCoordBlockX, pos.Y - VirtualCoordBlockY), CellSize);
        }

        public static Vector3 MapPosToScrollViewPosition(MapPosStruct position, int pCellSize)
        {
            // Cell to content pixels: (2, -1) with cell size 300 gives (600, -300, 0).
            return new Vector3(position.X*pCellSize, position.Y*pCellSize);
        }
        
        public enum CellSizeType
        {
            Normal,
            Towers
        }
    }
}
