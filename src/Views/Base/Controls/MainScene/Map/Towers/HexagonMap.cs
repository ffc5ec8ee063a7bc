/*
 * Builds the mesh for a grid of flat hexagons coloured by owner id. Hexagon describes one template
 * cell. HexagonMap copies it per cell into a Geometry buffer, either fully or colours only, and
 * then uploads that buffer to its dynamic mesh. The colour-only path only works on a Geometry
 * whose stored Width and Height came from an earlier full build.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Map.Towers
{
	public class Geometry
	{
		public readonly BetterList<Vector3> Verts = new BetterList<Vector3>();
		public readonly BetterList<Vector2> Uvs = new BetterList<Vector2>();
		public readonly BetterList<Color> Colors = new BetterList<Color>();
		public readonly BetterList<int> Indices = new BetterList<int>();
		// The grid size the buffers were last built for (0 until built).
		public int Width, Height;

		public void Clear()
		{
			Verts.Clear();
			Uvs.Clear();
			Colors.Clear();
			Indices.Clear();
		}
	}

	[Serializable]
	public class Hexagon
	{
		public const int CornersAmount = 6;

		public Vector2 Center;
		public Vector2 Size;
		public Color Color;

		/// <summary>
		/// Horizontal spacing between centres: sqrt(3) * Size.x.
		/// </summary>
		public float Width
		{
			get { return Mathf.Sqrt(3f) / 2f * (Size.x * 2); }
		}

		public float Height
		{
			// Vertical row spacing, three quarters of the full hex height (1.5 * Size.y).
			get { return Size.y * 2 * 0.75F; }
		}

		/// <summary>
		/// Adds six corners with one colour each and four triangles: (2,1,0), (5,4,3), (0,3,2) and
		/// (3,0,5), which together cover the hexagon.
		/// </summary>
		public void FillGeometry(List<Vector3> verts, List<Color> cols, List<int> indices)
		{
			for (var i = 0; i < CornersAmount; i++)
			{
				var toAdd = Corner(Center, Size, i);
				verts.Add(toAdd);

				if (i % 3 == 0)
				{
					indices.Add(i + 2);
					indices.Add(i + 1);
					indices.Add(i + 0);
				}
				cols.Add(Color);
			}

			indices.Add(0);
			indices.Add(3);
			indices.Add(2);

			indices.Add(3);
			indices.Add(0);
			indices.Add(5);
		}

		public Vector2 Corner(int i)
		{
			return Corner(Center, Size, i % CornersAmount);
		}

		public static Vector2 Corner(Vector2 center, Vector2 size, int i)
		{
			// Corners start at 30 degrees and step by 60, so the hexagon has pointed tops.
			var angleDeg = 60 * i + 30;
			var angleRad = Mathf.Deg2Rad * angleDeg;
			return new Vector2(center.x + size.x * Mathf.Cos(angleRad), center.y + size.y * Mathf.Sin(angleRad));
		}
	}

	[RequireComponent(typeof(MeshFilter))]
	public class HexagonMap : MonoBehaviour
	{
		public delegate Color IdToColorDelegate(long id);

		public Hexagon Template;
		public BorderRender BorderRender;

		private static readonly Color EmptyHexColor = new Color(0, 0, 0, 0);

		private readonly List<Vector3> _hexVerts = new List<Vector3>();
		private readonly List<Color> _hexCols = new List<Color>();
		private readonly List<int> _hexIndices = new List<int>();

		private MeshFilter _meshFilter;
		private Mesh _mesh;

		private float _hexWidth, _hexHeight;
		private IdToColorDelegate _idToColorFunc;

		private void Awake()
		{
			_meshFilter = GetComponent<MeshFilter>();

			_mesh = new Mesh();
			_mesh.MarkDynamic();
			_meshFilter.mesh = _mesh;

			Template.FillGeometry(_hexVerts, _hexCols, _hexIndices);

			_hexWidth = Template.Width;
			_hexHeight = Template.Height;

			// The border renderer is initialised from the same template, so its cells line up with
			// the hex cells.
			BorderRender.Init(Template);
		}

		public void SetColorConvertFunc(IdToColorDelegate func)
		{
			_idToColorFunc = func;
		}

		private Color IdToColor(long id)
		{
			return _idToColorFunc != null ? _idToColorFunc(id) : EmptyHexColor;
		}

		/// <summary>
		/// Loops over the grid size stored in the Geometry, not over the new size. Cells outside
		/// the new width and height become transparent, so an unchanged vertex layout can be
		/// reused.
		/// </summary>
		public void UpdateGeometryColors(Geometry geomToFill, BetterList<long> data, int width, int height)
		{
			var colorsPerHex = _hexCols.Count;
			for (var i = 0; i < geomToFill.Width; i++)
				for (var j = 0; j < geomToFill.Height; j++)
				{
					// Each hex owns `colorsPerHex` consecutive colours, laid out column-major like
					// the vertices.
					var offset = (i * geomToFill.Height + j) * colorsPerHex;
					var hexColor = i < width && j < height ? IdToColor(data[i * height + j]) : EmptyHexColor;
					for (var k = 0; k < colorsPerHex; k++)
						geomToFill.Colors.buffer[offset + k] = hexColor;
				}
		}

		public void FlushUpdatedColors(Geometry geometry)
		{
			_mesh.colors = geometry.Colors.buffer;
			// Passing false keeps the mesh data readable on the CPU, so later colour-only updates
			// can still be applied.
			_mesh.UploadMeshData(false);
		}

		public void CalculateGeometry(Geometry geomToFill, BetterList<long> data, int width, int height)
		{
			geomToFill.Clear();
			var currIndexOffset = 0;
			var hexPosition = Vector3.zero;
			var vertsCount = width * height * _hexVerts.Count;
			geomToFill.Verts.ResizeTrimmed(vertsCount);
			geomToFill.Colors.ResizeTrimmed(vertsCount);
			geomToFill.Indices.ResizeTrimmed(width * height * _hexIndices.Count);
			var vertsOffset = 0;
			var indicesOffset = 0;
			for (var i = 0; i < width; i++)
			{
				for (var j = 0; j < height; j++)
				{
					//set hex position
					hexPosition.Set(i * _hexWidth + (j % 2 == 0 ? _hexWidth * 0.5f : 0),
									j * _hexHeight, 0);

					//add verts
					for (var k = 0; k < _hexVerts.Count; k++)
					{
						var hexVert = _hexVerts[k];
						geomToFill.Verts.buffer[vertsOffset + k].Set(hexVert.x + hexPosition.x, hexVert.y + hexPosition.y, hexVert.z + hexPosition.z);
					}

					//set color
					var color = IdToColor(data[i * height + j]);
					for (var k = 0; k < _hexCols.Count; k++)
						geomToFill.Colors.buffer[vertsOffset + k] = color;

					//add triangles
					for (var k = 0; k < _hexIndices.Count; k++)
					{
						var toAdd = _hexIndices[k];
						// Template indices are shifted by the number of vertices already written,
						// so each hex points at its own corners.
						geomToFill.Indices.buffer[indicesOffset + k] = toAdd + currIndexOffset;
					}
					currIndexOffset += _hexVerts.Count;
					vertsOffset += _hexVerts.Count;
					indicesOffset += _hexIndices.Count;
				}
			}
			// Storing the size lets the next call choose a colour-only update.
			geomToFill.Width = width;
			geomToFill.Height = height;
		}

		public void FlushGeometry(Geometry geometry)
		{
			//set all on mesh
			_mesh.Clear();
			_mesh.vertices = geometry.Verts.buffer;
			_mesh.colors = geometry.Colors.buffer;
			_mesh.triangles = geometry.Indices.ToArray();
			_mesh.RecalculateBounds();

			_mesh.UploadMeshData(false);
		}

	}
}
