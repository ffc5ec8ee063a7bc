/*
 * Colours the global map by tower ownership: each hex cell goes to the alliance with the strongest
 * summed tower signal at its centre. When the map context reports new tower data, a thread-pool
 * job takes `_lock` and fills `_ownerList`, one alliance id per cell (-1 for none), then builds
 * hex and border geometry from it. The job sets `_resultReady`, and the next `Update` on the main
 * thread pushes the geometry to the meshes and clears the flag. Cell colours are derived from
 * alliance ids and diplomacy and cached per alliance, so a given alliance keeps the same colour.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Map.Commands;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using UnityEngine;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel;
using Assets.Model;

namespace Assets.Views.Base.Controls.MainScene.Map.Towers
{
	public class GlobalMapTowerLocationsAreaController : MonoBehaviour
	{
		private const float AreaOpacity = 1f;

		public HexagonMap HexMap;
		public BorderRender BorderRender;

		private readonly object _lock = new object();
		/// <summary>
		/// Owner id per cell in column-major order (index = mapHeight * column + row), shared with
		/// HexagonMap and BorderRender.
		/// </summary>
		private readonly BetterList<long> _ownerList = new BetterList<long>();
		/// <summary>
		/// Scratch table of summed signal per alliance for the cell being evaluated; it is cleared
		/// for every cell.
		/// </summary>
		private readonly Dictionary<long, double> _allianceSignals = new Dictionary<long, double>();
		private readonly Dictionary<int, Color> _colorLookUptable = new Dictionary<int, Color>();
		private readonly Randomizer _randomizer = new Randomizer();

		private volatile bool _resultReady;
		/// <summary>
		/// True when the pending result needs a full mesh upload instead of a colour-only upload.
		/// </summary>
		private volatile bool _hexMapRegenerate;
		private volatile int _hexMapPosX;
		private volatile int _hexMapPosY;

		/// <summary>
		/// Two slots per geometry kind; a thread claims a slot through SetGeometryRef and must
		/// store it back afterwards.
		/// </summary>
		private Geometry _hexMapGeometry0 = new Geometry();
		private Geometry _hexMapGeometry1 = new Geometry();
		private Geometry _bordersGeometry0 = new Geometry();
		private Geometry _bordersGeometry1 = new Geometry();

		public int CellWidthKm = 20;
		public int CellHeightKm = 15;
		public int RowHeightKm = 10;
		public float SignalPerLevel = 28;
		public int MaxLevel = 5;
		public float LevelBonus = .25f;
		public ColorHsb MyAllianceHsbColor = new ColorHsb { H = 120, S = 100, B = 50 };

		public struct ColorHsb
		{
			public int H;
			public int S;
			public int B;

			public ColorHsb(int h, int s, int b)
			{
				H = h;
				S = s;
				B = b;
			}

			/// <summary>
			/// H is in degrees, S and B in percent; the hue's 60-degree sector picks the channel
			/// order. Example: H=120, S=100, B=50 gives i=2, f=0, p=0.5, q=0, t=0, so case 2
			/// returns (0, 0.5, 0).
			/// </summary>
			public static Color ToRgb(ColorHsb hsb)
			{
				float H = hsb.H, S = hsb.S / 100f, B = hsb.B / 100f;

				int i = Convert.ToInt32(Mathf.Floor(H / 60.0f)) % 6;
				float f = H / 60.0f - Mathf.Floor(H / 60.0f);

				float p = B;
				float q = B * (1 - S);
				float r = B * (1 - f * S);
				float t = B * (1 - (1 - f) * S);

				switch (i)
				{
					case 0:
						return new Color(p, t, q, 1);
					case 1:
						return new Color(r, p, q, 1);
					case 2:
						return new Color(q, p, t, 1);
					case 3:
						return new Color(q, r, p, 1);
					case 4:
						return new Color(t, q, p, 1);
					default:
						return new Color(p, q, r, 1);
				}
			}
		}

		public void Bind(GlobalMapContext mapContext)
		{
			mapContext.TowersLocationUpdated += TowersLocationUpdated;
			HexMap.SetColorConvertFunc(GetTowerAreaColor);
			// ReSharper disable once AccessToStaticMemberViaDerivedType
			BorderRender.SetColorConvertFunc(id =>
			{
				// Borders use the inverse of the area colour with alpha forced to 1, so an unowned
				// cell (transparent black) gets a white border.
				var color = Color.white - GetTowerAreaColor(id);
				color.a = 1;
				return color;
			});
		}

		public void Unbind(GlobalMapContext mapContext)
		{
			mapContext.TowersLocationUpdated -= TowersLocationUpdated;
			HexMap.SetColorConvertFunc(null);
			// ReSharper disable once AccessToStaticMemberViaDerivedType
			BorderRender.SetColorConvertFunc(null);
		}

		private void TowersLocationUpdated(GetTowersMapCmd cmd)
		{
			// Map generation runs off the main thread; the command is passed as the work item
			// state.
			ThreadPool.QueueUserWorkItem(GenerateMap, cmd);
		}

		private void GenerateMap(object state)
		{
			var cmd = state as GetTowersMapCmd;
			if (cmd == null)
				return;

			var rect = cmd.Rect;
			var locationList = cmd.Dto.LocationNotes;
			// The lock makes overlapping jobs run one at a time, since they share `_ownerList`,
			// `_allianceSignals` and the geometry slots.
			lock (_lock)
			{
				int w, h, mapPosX, mapPosY;
				CalculateTowerMap(locationList, rect, out w, out h, out mapPosX, out mapPosY);

				GenerateMap(mapPosX, mapPosY, w, h);
			}
		}

		/// <summary>
		/// Converts the km rectangle into grid units and fills `_ownerList`. Example: X1=100,
		/// Y1=50, X2=500, Y2=250 gives posX=5 and posY=5, which is bumped to 6, with a 20 by 20
		/// grid. The origin row is kept even, so the even-row half-cell shift stays in step.
		/// </summary>
		public void CalculateTowerMap(List<LocationNote> locationList, MapRect rect,
			out int mapWidth, out int mapHeight, out int posX, out int posY)
		{
			var width = rect.X2 - rect.X1;
			var height = rect.Y2 - rect.Y1;

			posX = rect.X1 / CellWidthKm;
			posY = rect.Y1 / RowHeightKm;
			mapWidth = width / CellWidthKm;
			mapHeight = height / RowHeightKm;
			if (posY % 2 != 0)
				posY++;

			// The list only ever grows, so after a smaller grid it holds more entries than are
			// used.
			if (_ownerList.size < mapWidth * mapHeight)
				_ownerList.ResizeTrimmed(mapWidth * mapHeight);

			// The radius is squared here because GetTowerOwner compares it with a squared
			// distance. With defaults it is (5 * 28)^2 = 19600.
			var maxSignal = (int)(MaxLevel * SignalPerLevel);
			maxSignal *= maxSignal;
			for (var i = 0; i < mapWidth; i++)
				for (var j = 0; j < mapHeight; j++)
					_ownerList[mapHeight * i + j] = GetTowerOwner(i + posX, j + posY, locationList, maxSignal);
		}

		/// <summary>
		/// Returns at once the alliance of a tower standing inside the cell. Otherwise each tower
		/// gives level * SignalPerLevel divided by its distance, scaled by a level bonus, and
		/// signals are summed per alliance. Example: level 3 at distance 42 gives 84 / 42 = 2,
		/// times 1.5, which is 3. The alliance whose running total reaches the current maximum
		/// wins, and ties go to the later tower. Returns -1 when no tower reaches the cell.
		/// </summary>
		private long GetTowerOwner(int x, int y, IEnumerable<LocationNote> towers, int maxSignalRadius)
		{
			var posX = x * CellWidthKm;
			var posY = y * RowHeightKm;
			// Even rows are shifted half a cell right, matching HexagonMap's layout.
			if (y % 2 == 0)
				posX += CellWidthKm / 2;

			var maxSignal = 0d;
			long maxSignalResult = -1;
			_allianceSignals.Clear();
			foreach (var tower in towers)
			{
				var towerInfo = tower.TowerInfo;
				if (towerInfo == null)
					continue;

				var allianceId = tower.OccupantAllianceId;
				var towerLevel = towerInfo.Level;
				if (allianceId == null)
					continue;

				var allianceIdValue = allianceId.Value;
				var towerPosX = tower.MapPos.X;
				var towerPosY = tower.MapPos.Y;
				if (Math.Abs(towerPosX - posX) < CellWidthKm / 2 &&
					Math.Abs(towerPosY - posY) < CellHeightKm / 2)
					return allianceId.Value;

				var distX = posX - towerPosX;
				var distY = posY - towerPosY;
				// Vertical distance is weighted by 1.5 because the rows are closer together than
				// the cells are wide.
				var distance = (double)distX * distX + (double)distY * distY * 1.5;
				if (distance > maxSignalRadius)
					continue;

				var distToCell = Math.Sqrt(distance);
				double signal = towerLevel * SignalPerLevel;
				// Distances of 1 or less leave the signal undivided, so it does not grow without
				// bound near the tower.
				if (distToCell > 1)
					signal /= distToCell;

				if (signal < 1)
					continue;

				signal *= 1 + (towerLevel - 1) * LevelBonus;
				if (!_allianceSignals.ContainsKey(allianceIdValue))
					_allianceSignals[allianceIdValue] = signal;
				else
					signal = _allianceSignals[allianceIdValue] += signal;
				if (signal < maxSignal)
					continue;

				maxSignalResult = allianceIdValue;
				maxSignal = signal;
			}

			return maxSignalResult;
		}

		/// <summary>
		/// Returns the first non-null slot and nulls it, so any other caller gets the other slot or
		/// null. `first` tells the caller which field to restore.
		/// </summary>
		private static Geometry SetGeometryRef(ref Geometry geometry0, ref Geometry geometry1, ref bool first)
		{
			Geometry geom;
			if (geometry0 != null)
			{
				geom = geometry0;
				geometry0 = null;
				first = true;
				return geom;
			}

			if (geometry1 != null)
			{
				geom = geometry1;
				geometry1 = null;
				first = false;
				return geom;
			}

			return null;
		}

		private void GenerateMap(int mapPosX, int mapPosY, int mapWidth, int mapHeight)
		{
			var isFirst = false;
			var hexMapGeometry = SetGeometryRef(ref _hexMapGeometry0, ref _hexMapGeometry1, ref isFirst);
			if (hexMapGeometry != null)
			{
				// If this slot was built for a grid of this size, only colours are rewritten;
				// otherwise the whole mesh is rebuilt.
				if (mapWidth == hexMapGeometry.Width && mapHeight == hexMapGeometry.Height)
				{
					HexMap.UpdateGeometryColors(hexMapGeometry, _ownerList, mapWidth, mapHeight);
					// A colour-only update keeps a pending full rebuild only while the previous
					// result has not yet been flushed by Update.
					_hexMapRegenerate = _hexMapRegenerate && _resultReady;
				}
				else
				{
					HexMap.CalculateGeometry(hexMapGeometry, _ownerList, mapWidth, mapHeight);
					_hexMapRegenerate = true;
				}

				if (isFirst)
					_hexMapGeometry0 = hexMapGeometry;
				else
					_hexMapGeometry1 = hexMapGeometry;
			}

			var isBordersFirst = false;
			var bordersGeometry = SetGeometryRef(ref _bordersGeometry0, ref _bordersGeometry1, ref isBordersFirst);
			if (bordersGeometry != null)
			{
				BorderRender.CalculateGeometry(bordersGeometry, _ownerList, mapWidth, mapHeight);

				if (isBordersFirst)
					_bordersGeometry0 = bordersGeometry;
				else
					_bordersGeometry1 = bordersGeometry;
			}

			// The grid origin is published before `_resultReady`, so Update reads a matching
			// position.
			_hexMapPosX = mapPosX;
			_hexMapPosY = mapPosY;

			_resultReady = true;
		}

		protected void Update()
		{
			if (!_resultReady)
				return;

			var hexTransform = HexMap.transform;
			// The mesh is built from (0,0), so the whole object is moved to the grid origin in hex
			// units.
			hexTransform.localPosition = new Vector3(_hexMapPosX * HexMap.Template.Width, _hexMapPosY * HexMap.Template.Height, hexTransform.localPosition.z);

			var isFirst = false;
			var hexMapGeometry = SetGeometryRef(ref _hexMapGeometry0, ref _hexMapGeometry1, ref isFirst);
			if (hexMapGeometry != null)
			{
				if (!_hexMapRegenerate)
					HexMap.FlushUpdatedColors(hexMapGeometry);
				else
					HexMap.FlushGeometry(hexMapGeometry);

				if (isFirst)
					_hexMapGeometry0 = hexMapGeometry;
				else
					_hexMapGeometry1 = hexMapGeometry;
			}

			var isBordersFirst = false;
			var bordersGeometry = SetGeometryRef(ref _bordersGeometry0, ref _bordersGeometry1, ref isBordersFirst);
			if (bordersGeometry != null)
			{
				BorderRender.Flush(bordersGeometry);

				if (isBordersFirst)
					_bordersGeometry0 = bordersGeometry;
				else
					_bordersGeometry1 = bordersGeometry;
			}

			// Clearing the flag stops re-uploads until the next job finishes.
			_resultReady = false;
		}

		private Color GetTowerAreaColor(long occupantAllianceIdLong)
		{
			if (occupantAllianceIdLong == -1)
				return new Color(0, 0, 0, 0);

			Color rgbColor;
			// The id is truncated to int for the cache key and the diplomacy comparisons.
			var occupantAllianceId = (int)occupantAllianceIdLong;
			if (_colorLookUptable.TryGetValue(occupantAllianceId, out rgbColor))
				return rgbColor;

			// The player's own alliance gets the fixed MyAllianceHsbColor and is not cached.
			var myAllianceId = AppViewModel.MainScene.Context.UserAllianceId.Value;
			if (occupantAllianceId == myAllianceId)
			{
				rgbColor = ColorHsb.ToRgb(MyAllianceHsbColor);
				return rgbColor;
			}

			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				// A viewer with no alliance has no diplomacy, so every other alliance is shown as
				// neutral.
				if (!user.Alliance.HasAlliance)
				{
					rgbColor = ColorHsb.ToRgb(GetNeutralRandomHue(occupantAllianceId));
					_colorLookUptable[occupantAllianceId] = rgbColor;
					return rgbColor;
				}

				foreach (var ds in user.Alliance.Diplomacy.DiplomaticStatuses)
				{
					if (ds.AllianceId != occupantAllianceId)
						continue;

					if (ds.TypeId == Model.Gameplay.Alliances.Data.DiplomaticStatusTypeId.Ally)
					{
						rgbColor = ColorHsb.ToRgb(GetAllyRandomHue(occupantAllianceId));
						_colorLookUptable[occupantAllianceId] = rgbColor;
						return rgbColor;
					}

					if (ds.TypeId == Model.Gameplay.Alliances.Data.DiplomaticStatusTypeId.Enemy)
					{
						rgbColor = ColorHsb.ToRgb(GetEnemyRandomHue(occupantAllianceId));
						_colorLookUptable[occupantAllianceId] = rgbColor;
						return rgbColor;
					}
					// Stops at the first status for occupantAllianceId that is neither ally nor enemy;
					// the code falls back to neutral.
					break;
				}
			}

			rgbColor = ColorHsb.ToRgb(GetNeutralRandomHue(occupantAllianceId));
			_colorLookUptable[occupantAllianceId] = rgbColor;
			return rgbColor;
		}

		/// <summary>
		/// Draws integers in [min, max) from a seeded RandomCustom by rejecting values outside an
		/// offset window. Example: Set(id, 95, 135, 360) gives _minEx=265 and a generator range of
		/// 760; draws in [360, 400) are accepted and returned minus 265, which gives [95, 135).
		/// </summary>
		public class Randomizer
		{
			private readonly RandomCustom _random;
			private int _minParam, _min, _max, _minEx, _maxEx, _missesCount;

			public Randomizer()
			{
				_random = new RandomCustom(0, _maxEx + _minEx);
			}

			public Randomizer(int seed, int min, int max, float exRange)
			{
				CalculateMinMax(min, max, exRange);
				_random = new RandomCustom(seed, _maxEx + _minEx);
			}

			public void Set(int seed, int min, int max, float exRange)
			{
				CalculateMinMax(min, max, exRange);
				_random.Set(seed, _maxEx + _minEx);
			}

			private void CalculateMinMax(int min, int max, float exRange)
			{
				// A negative min shifts the whole range up by its size, and Next shifts the result
				// back down.
				_minParam = Math.Abs(min < 0 ? min : 0);
				_min = min >= 0 ? min : 0;
				_max = max + _minParam;

				_minEx = (int)Math.Abs(_min - exRange);
				_maxEx = (int)(_max + exRange);
			}

			public int Next()
			{
				int rez;

				do
				{
					// The counter is never reset on success, so the seed is doubled once every 100
					// draws counted across calls, to escape long runs of rejections.
					if (_missesCount == 100)
					{
						_random.SeedSet(_random.SeedGet() << 1);
						_missesCount = 0;
					}

					rez = _random.Next();
					_missesCount++;
				} while (rez < _min + _minEx || rez >= _max + _minEx);

				return rez - _minEx - _minParam;
			}
		}

		#region Hues

		/// <summary>
		/// Seeding by alliance id gives each alliance a stable colour. The loops redraw hues in
		/// [20, 320) that fall in 95..135 or 215..255. Saturation ends in [30, 100) and brightness
		/// in [50, 100).
		/// </summary>
		private ColorHsb GetNeutralRandomHue(int allianceId)
		{
			_randomizer.Set(allianceId, 20, 320, 360);
			int hue;
			while (true)
			{
				while (true)
				{
					hue = _randomizer.Next();
					if (hue < 95 || hue > 135)
						break;
				}
				if (hue < 215 || hue > 255)
					break;
			}

			_randomizer.Set(allianceId, 0, 70, 100);
			int sat = 30 + _randomizer.Next();
			_randomizer.Set(allianceId + 1, 0, 50, 100);
			int brig = 50 + _randomizer.Next();
			return new ColorHsb(hue, sat, brig);
		}

		private ColorHsb GetEnemyRandomHue(int allianceId)
		{
			_randomizer.Set(allianceId, 320, 360, 360);
			return new ColorHsb { H = _randomizer.Next(), S = 75, B = 65 };
		}

		private ColorHsb GetAllyRandomHue(int allianceId)
		{
			_randomizer.Set(allianceId, 95, 135, 360);
			return new ColorHsb { H = _randomizer.Next(), S = 80, B = 80 };
		}

		#endregion

		public class RandomCustom
		{
			private int _next;
			private int _max;

			public RandomCustom(int seed = 1, int max = 32768)
			{
				_next = seed;
				_max = max;
			}

			public void Set(int seed = 1, int max = 32768)
			{
				_next = seed;
				_max = max;
			}

			public int MaxGet()
			{
				return _max;
			}

			public void MaxSet(int value)
			{
				_max = value;
			}

			public int SeedGet()
			{
				return _next;
			}

			public void SeedSet(int value)
			{
				_next = value;
			}

			public int Next()
			{
				// A linear congruential step. Integer overflow wraps in C#'s default unchecked
				// context, so the result can be negative.
				_next = _next * 1103515245 + 12345;
				return _next / 65536 % _max;
			}
		}
	}
}
