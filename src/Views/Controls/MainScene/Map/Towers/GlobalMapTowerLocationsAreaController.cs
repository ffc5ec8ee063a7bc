/*
 * Draws coloured influence areas for occupied tower locations on the global map. Bind attaches to
 * an observable set and builds an area for each entry already in it; later Changed events add and
 * destroy areas. A dictionary keyed by location id tracks the areas, so each location has at most
 * one. The colour depends on the occupant: the user's own alliance gets a fixed colour, allies and
 * enemies get hues from fixed bands, and every other alliance gets a neutral hue. Every hue is
 * seeded by the alliance id, so an alliance gets the same colour each time it is drawn.
 */
using System;
using System.Collections.Generic;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Map;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.MainScene.Map;
using UnityEngine;

namespace Assets.Views.Controls.MainScene.Map.Towers
{
	public class GlobalMapTowerLocationsAreaController : MonoBehaviour
	{
		public GlobalMapScrollViewController ScrollViewController;
		public GameObject TowerAreaTemplate;
		public List<Mesh> TowerAreaMeshes;
		 
		/// <summary>
		/// Alpha applied to every colour that ToRgb returns, including the black it returns for
		/// near-zero brightness.
		/// </summary>
		private const float AreaOpacity = 0.4f;
		/// <summary>
		/// Map units per grid cell: MapPos (3, 5) is placed at local position (30, 50).
		/// </summary>
		private const int GridStep = 10;

		public ColorHsb MyAllianceHsbColor = new ColorHsb() {H = 120, S = 100, B = 50};
		 
		/// <summary>
		/// Keeps its previous value, initially 0, when OnEnable finds no alliance id for the user.
		/// </summary>
		private long _myAllianceId;

		private ObservableSetBase<GlobalMapTowerLocationAreaContext> _collection;
		
		private readonly Dictionary<long, GameObject> _listViewGo = new Dictionary<long, GameObject>();

		public void Bind(ObservableSetBase<GlobalMapTowerLocationAreaContext> collection)
		{
			Clear();
			_collection = collection;

			if (_collection == null)
			{
				return;
			}

			_collection.Changed += OnItemsChanged;
			// Passing the current contents as the added items builds areas for entries that
			// existed before binding; nothing is removed.
			OnItemsChanged(_collection.Contexts, null);
		}

		public void Unbind()
		{
			Clear();
 		 
			if (_collection == null)
			{
				return;
			}

			_collection.Changed -= OnItemsChanged;
			_collection = null;
		}

		protected void OnEnable()
		{
            using (var userContext = AppModel.ReadUser())
            {
                if (userContext.Alliance != null)
                {
                    if (userContext.Alliance.UserAllianceId != null)
                        _myAllianceId = userContext.Alliance.UserAllianceId.Value;
                }
            }
		}

		private void OnItemsChanged(IEnumerable<GlobalMapTowerLocationAreaContext> added, IEnumerable<GlobalMapTowerLocationAreaContext> removed)
		{
			if (added != null) {
				// Within one event, additions are handled before removals.
				foreach (var item in added) {
					CreateTowerArea(item.LocationNote.MapPos, item.LocationNote);
				}
			}
			if (removed == null) {
				return;
			}
			foreach (var item in removed)
			{
				var locationId = item.LocationNote.Id;
				GameObject itemGo;

				if (_listViewGo.TryGetValue(locationId, out itemGo))
				{
					Destroy(itemGo);
					_listViewGo.Remove(locationId);
				}
			}
		}

		private void Clear()
		{
			foreach (var item in _listViewGo)
			{
				Destroy(item.Value);
			}

			_listViewGo.Clear();
		}

		private void CreateTowerArea(MapPos mapPos, LocationNote locationNote)
		{
			// Skips locations that are already drawn and those with no occupant alliance, so
			// unoccupied towers get no area.
			if (_listViewGo.ContainsKey(locationNote.Id))
			{
				return;
			}

			if (locationNote.OccupantAllianceId.HasValue == false)
			{
				return;
			}

			var go = NGUITools.AddChild(gameObject, TowerAreaTemplate);
			if (go == null)
			{
				return;
			}
			go.name = "Area#" + locationNote.Id;
			go.transform.localPosition = new Vector3(mapPos.X * GridStep, mapPos.Y * GridStep);
			go.transform.localEulerAngles = new Vector3(0, 180, 0);
			go.transform.localScale = new Vector3(1500, 1500, 1500);
			var meshFilter = go.GetComponent<MeshFilter>();
			meshFilter.mesh = null;
			// The tower level picks the mesh by a 1-based index: level 1 uses TowerAreaMeshes[0],
			// so the list needs at least as many meshes as the highest level.
			meshFilter.mesh = TowerAreaMeshes[locationNote.TowerInfo.Level - 1];
			var color = GetTowerAreaColor(locationNote.OccupantAllianceId);
			go.renderer.material.color = color;
			_listViewGo[locationNote.Id] = go;
		}

		private Color GetTowerAreaColor(long? occupantAllianceIdLong)
		{
			if (occupantAllianceIdLong.HasValue == false)
			{
				return new Color(0, 0, 0, 0);
			}

			var occupantAllianceId = (int)occupantAllianceIdLong;

			// The user's own alliance is checked before diplomacy, so it always gets
			// MyAllianceHsbColor.
			if (occupantAllianceId == _myAllianceId)
			{
				return ColorHsb.ToRgb(MyAllianceHsbColor);
			}

			using (var userContext = AppModel.ReadUserOrUseCurrent())
			{
				// A user who is not in an alliance has no diplomacy to check, so every other
				// occupant falls through to a neutral colour.
				if (userContext.Alliance.UserInAlliance)
				{
					foreach (DiplomaticStatus diplomaticStatus in userContext.Alliance.Diplomacy.DiplomaticStatuses)
					{
						// Only the status entry whose AllianceId equals the occupant's alliance
						// decides ally or enemy; any other type falls through to neutral.
						if (diplomaticStatus.AllianceId != occupantAllianceIdLong.Value) continue;

						if (diplomaticStatus.TypeId == DiplomaticStatusTypeId.Ally)
						{
						    return ColorHsb.ToRgb(GetAllyRandomHue(occupantAllianceId));
						}

						if (diplomaticStatus.TypeId == DiplomaticStatusTypeId.Enemy)
						{
                            return ColorHsb.ToRgb(GetEnemyRandomHue(occupantAllianceId));
						}
						break;
					}
				}
			}

		    return ColorHsb.ToRgb(GetNeutralRandomHue(occupantAllianceId));
		}

        private ColorHsb GetNeutralRandomHue(int allianceId)
        {
            int hue;
            // Yields hues in [20, 320). When the outer loop repeats, the inner loop runs again, so
            // the final hue lies outside both 95–135 (the band enemy hues come from) and 215–255.
            var hueRandomizer = new Randomizer(allianceId, 20, 320, 360);
            
            do
            {
                do
                {
                    hue = hueRandomizer.Next();
                } while (hue >= 95 && hue <= 135);
            } while (hue >= 215 && hue <= 255);

            // Saturation falls in 65–84 and brightness in 40–59. The brightness generator is
            // seeded with id + 1, so it does not reuse the saturation sequence.
            int sat = 65 + new Randomizer(allianceId, 0, 20, 10).Next();
            int bri = 40 + new Randomizer(allianceId + 1, 0, 20, 10).Next();
            
            return new ColorHsb(hue, sat, bri);
        }

        private ColorHsb GetEnemyRandomHue(int allianceId)
        {
		    // System.Random seeded with the id returns the same hue in [95, 135) for an alliance
		    // every time; allies get hues in [320, 360) the same way.
		    return new ColorHsb() {H = new System.Random(allianceId).Next(95, 135), S = 75, B = 65};
		}

        private ColorHsb GetAllyRandomHue(int allianceId)
        {
            return new ColorHsb() {H = new System.Random(allianceId).Next(320, 360), S = 80, B = 80};
        }

        public struct ColorHsb
        {
            public int H;
            public int S;   // Saturation
            public int B;   // Brightness

            public ColorHsb(int h, int s, int b)
            {
                H = h;
                S = s;
                B = b;
            }

            /// <summary>
            /// Standard HSV-to-RGB conversion: h/60 picks one of six sectors, and f is the position
            /// inside that sector. Example: MyAllianceHsbColor (120, 100, 50) gives s = 1, v = 0.5,
            /// h = 2 and f = 0, so p = 0 and t = 0, and sector 2 yields (0, 0.5, 0, 0.4).
            /// </summary>
            public static Color ToRgb(ColorHsb hsb)
            {
                float r = 0, g = 0, b = 0;
                // Wrapping H keeps h below 6 for non-negative input. A negative H stays negative
                // after %, so i is below 0, no case matches, and r, g and b stay 0.
                hsb.H %= 360;

                // Brightness strictly between -1 and 1 returns transparent black before any
                // conversion.
                if (Math.Abs(hsb.B) < 1)
                {
                    return new Color(0, 0, 0, AreaOpacity);
                }

                float s = hsb.S / 100f;
                float v = hsb.B / 100f;
                float h = hsb.H / 60f;
                float i = (float)Math.Floor(h);
                float f = h - i; 

                float p = v * (1 - s);
                float q = v * (1 - s * f);
                float t = v * (1 - s * (1 - f));

                switch ((int)i) {
                    case 0:
                        r = v; g = t; b = p;
                        break;
                    case 1:
                        r = q; g = v; b = p;
                        break;
                    case 2:
                        r = p; g = v; b = t;
                        break;
                    case 3:
                        r = p; g = q; b = v;
                        break;
                    case 4:
                        r = t; g = p; b = v;
                        break;
                    case 5:
                        r = v; g = p; b = q;
                        break;
                }

                return new Color(r, g, b, AreaOpacity);
            }
        }

        public class Randomizer
        {
            private readonly RandomCustom _random;
            private readonly int _minParam;
            private readonly int _min;
            private readonly int _max;
            private readonly int _minEx;
            private int _missesCount;

            /// <summary>
            /// _minParam shifts a negative min up to 0, and _minEx offsets the accepted range.
            /// Example (min 20, max 320, exRange 360): _minParam = 0, _min = 20, _max = 320, _minEx
            /// = 340, and RandomCustom gets the modulus 680 + 340 = 1020.
            /// </summary>
            public Randomizer(int seed, int min, int max, float exRange)
            {
                _minParam = Math.Abs(min < 0 ? min : 0);
                _min = min >= 0 ? min : 0;
                _max = max + _minParam;
                _minEx = (int)Math.Abs(_min - exRange);
                var seedMaxEx = (int)(_max + exRange);
                _random = new RandomCustom(seed, seedMaxEx + _minEx);
            }

            /// <summary>
            /// Draws until the raw value falls in [_min + _minEx, _max + _minEx), then subtracts
            /// the offsets. In the example above, raw values 360–659 map to 20–319. Negative raw
            /// values are always rejected because that lower bound is never negative.
            /// </summary>
            public int Next()
            {
                int value;

                do
                {
                    // After 100 draws since the last reset, hits included, the seed is shifted
                    // left by one and the count restarts.
                    if (_missesCount == 100)
                    {
                        _random.SeedSet(_random.SeedGet() << 1);
                        _missesCount = 0;
                    }

                    value = _random.Next();
                    _missesCount++;

                } while (value < _min + _minEx || value >= _max + _minEx);

                return value - _minEx - _minParam;
            }
        }

        public class RandomCustom
        {
            private int _next;
            private int _max;

            public RandomCustom(int seed = 1, int max = 32768)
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
                // Linear congruential step. The multiplication overflows and wraps under C#'s
                // default unchecked arithmetic, so both _next and the returned value can be
                // negative.
                _next = (_next * 1103515245) + 12345;
                return (_next / 65536) % _max;
            }
        }
    }
}
